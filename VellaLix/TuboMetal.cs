using System.Windows;
using System.Windows.Media;

namespace VellaLix
{
    /// <summary>
    /// Desenha uma geometria como tubo de metal: o mesmo traço em várias camadas
    /// (contorno escuro → aro de fogo → bronze → dourado → reflexo claro), com a
    /// mesma geometria — as camadas empilham nas bordas sem emendas, dando volume
    /// de cilindro. Data é a LINHA do caminho.
    /// </summary>
    public class TuboMetal : FrameworkElement
    {
        // As cores vão para TODAS as canetas — congelar evita uma cópia por pen.
        private static readonly Brush Contorno = Congelar(new SolidColorBrush(Color.FromRgb(0x06, 0x03, 0x02)));
        private static readonly Brush Aro      = Congelar(new SolidColorBrush(Color.FromRgb(0xD8, 0x6A, 0x16)));
        private static readonly Brush Bronze   = Congelar(new SolidColorBrush(Color.FromRgb(0x33, 0x1E, 0x10)));
        private static readonly Brush Dourado  = Congelar(Reflexos(260, 0x42, 0x28, 0x12, 0x9A, 0x66, 0x30, 0xE0, 0xA8, 0x60));
        private static readonly Brush Claro    = Congelar(Reflexos(190, 0x6A, 0x44, 0x20, 0xC8, 0x92, 0x50, 0xFF, 0xE0, 0xA8));
        private static readonly Brush Reflexo  = Congelar(new SolidColorBrush(Color.FromArgb(0x90, 0xFF, 0xE6, 0xB8)));

        /// <summary>
        /// Reflexo de metal repetido em faixas diagonais: sombra → brilho → faixa
        /// clara central → brilho de novo → sombra. Por ser periódico, não bate
        /// junta ao longo do traço.
        /// </summary>
        private static Brush Reflexos(double periodo, byte r0, byte g0, byte b0, byte r1, byte g1, byte b1, byte r2, byte g2, byte b2)
        {
            var cor = Color.FromRgb(r0, g0, b0);
            var med = Color.FromRgb(r1, g1, b1);
            var cen = Color.FromRgb(r2, g2, b2);
            // The stripes are fixed in element coordinates and repeat every periodo along the
            // diagonal (1, 0.45). They do not follow the direction of the path.
            return new LinearGradientBrush
            {
                MappingMode = BrushMappingMode.Absolute,
                SpreadMethod = GradientSpreadMethod.Repeat,
                StartPoint = new Point(0, 0),
                EndPoint = new Point(periodo, periodo * 0.45),
                GradientStops =
                {
                    new GradientStop(cor, 0.00),
                    new GradientStop(med, 0.30),
                    new GradientStop(cen, 0.46),
                    new GradientStop(med, 0.60),
                    new GradientStop(cor, 0.82),
                    new GradientStop(cor, 1.00)
                }
            };
        }

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data", typeof(Geometry), typeof(TuboMetal),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EspessuraProperty = DependencyProperty.Register(
            "Espessura", typeof(double), typeof(TuboMetal),
            new FrameworkPropertyMetadata(16.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
        public double Espessura
        {
            get => (double)GetValue(EspessuraProperty);
            set => SetValue(EspessuraProperty, value);
        }

        /// <summary>
        /// Layers are drawn from widest to narrowest, and each one covers the middle of the
        /// previous one. With the default 16, the widths are 20.8, 16, 12.8, 8, 3.84 and 1.12,
        /// leaving for example a 2.4 px dark edge on each side.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var geo = Data;
            // A null path draws nothing.
            if (geo == null)
                return;

            double e = Espessura;
            dc.DrawGeometry(null, Caneta(Contorno, e * 1.30), geo);
            dc.DrawGeometry(null, Caneta(Aro,      e),        geo);
            dc.DrawGeometry(null, Caneta(Bronze,   e * 0.80), geo);
            dc.DrawGeometry(null, Caneta(Dourado,  e * 0.50), geo);
            dc.DrawGeometry(null, Caneta(Claro,    e * 0.24), geo);
            dc.DrawGeometry(null, Caneta(Reflexo,  e * 0.07), geo);
        }

        private static Pen Caneta(Brush brush, double espessura)
        {
            // Miter joins keep corners sharp, and flat caps end the tube exactly at the path's
            // endpoints. Six pens are created on every render.
            var pen = new Pen(brush, espessura)
            {
                LineJoin = PenLineJoin.Miter,
                MiterLimit = 4,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Flat
            };
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Returns the same instance so it can be used inside static initializers. Freeze throws if
        /// the brush cannot be frozen.
        /// </summary>
        internal static Brush Congelar(Brush b)
        {
            b.Freeze();
            return b;
        }
    }
}
