using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace VellaLix
{
    // Partícula luminosa deslizando pelo caminho do tubo.
    //
    // Aparência: uma CABEÇA brilhante (degradê radial quente) seguida de uma
    // CAUDA feita com TRÊS estrias tracejadas, desenhadas sobre o mesmo path e
    // todas terminando na cabeça. A mais larga é a mais longa e a mais
    // transparente. A do meio é mais curta. A do núcleo é a mais curta e opaca.
    //
    // O movimento vem do deslocamento do DashStyle, recalculado a cada quadro.
    public class Cometa : FrameworkElement
    {
        /// <summary>
        /// Changing Data re-measures the path at once, so _plana and _comprimentoPath always match
        /// the geometry that OnRender draws.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            nameof(Data), typeof(Geometry), typeof(Cometa),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                (d, e) => ((Cometa)d).Medir()));

        // a espessura do tubo; a largura das estrias e o tamanho da cabeça derivam dela
        public double Espessura { get; set; } = 4;

        // comprimento da estria mais longa da cauda
        public double Comprimento { get; set; } = 120;

        // pixels por segundo que o traço desliza
        public double Velocidade { get; set; } = 260;

        // Atraso: segundos somados ao relógio comum, para desencontrar os cometas.
        // Pausa: segundos de caminho apagado entre uma passagem e a seguinte.
        public double Atraso { get; set; }
        public double Pausa { get; set; }

        // raio da CABEÇA, em múltiplos de Espessura
        public double TamanhoBrilho { get; set; } = 5;

        public Cometa()
        {
            // The effect is only decoration, so mouse input passes through to whatever lies
            // underneath.
            IsHitTestVisible = false;
            // CompositionTarget.Rendering is static and holds a reference to this element, so the
            // handler is added on load and removed on unload.
            Loaded += (s, e) => Ligar();
            Unloaded += (s, e) => Desligar();
        }

        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        private PathGeometry _plana;
        private double _comprimentoPath;

        /// <summary>
        /// A null Data leaves the length at 0, and OnRender then draws nothing. Flattening turns
        /// curves into line segments, so only PolyLineSegment and LineSegment add to the length.
        /// </summary>
        private void Medir()
        {
            // Achata a geometria e mede o comprimento total do caminho.
            _plana = Data?.GetFlattenedPathGeometry();
            _comprimentoPath = 0;

            if (_plana == null)
            {
                return;
            }

            foreach (var figura in _plana.Figures)
            {
                Point ponto = figura.StartPoint;
                Point anterior = ponto;
                foreach (var segmento in figura.Segments)
                {
                    if (segmento is PolyLineSegment linha)
                    {
                        foreach (Point proximo in linha.Points)
                        {
                            _comprimentoPath += (proximo - anterior).Length;
                            anterior = proximo;
                        }
                    }
                    else if (segmento is LineSegment reta)
                    {
                        _comprimentoPath += (reta.Point - anterior).Length;
                        anterior = reta.Point;
                    }
                }

                // A closed figure also counts its closing edge, back to the figure's start point.
                if (figura.IsClosed)
                {
                    _comprimentoPath += (ponto - anterior).Length;
                }
            }
        }

        // Um relógio que todos os cometas compartilham.
        private static readonly Stopwatch Relogio = Stopwatch.StartNew();

        // Estrias da cauda: tons quentes, da mais transparente (larga) à mais opaca (núcleo).
        private static readonly Brush Halo = TuboMetal.Congelar(new SolidColorBrush(Color.FromArgb(48, 255, 176, 48)));
        private static readonly Brush Meio = TuboMetal.Congelar(new SolidColorBrush(Color.FromArgb(128, 255, 204, 96)));
        private static readonly Brush Nucleo = TuboMetal.Congelar(new SolidColorBrush(Color.FromArgb(255, 255, 246, 220)));

        // A cabeça, desenhada por cima das estrias.
        private static readonly Brush Brilho = CriarBrilho();

        /// <summary>
        /// This flag stops a repeated Loaded from adding Quadro twice.
        /// </summary>
        private bool _ligado;

        private void Ligar()
        {
            if (!_ligado)
            {
                _ligado = true;
                CompositionTarget.Rendering += Quadro;
            }
        }

        private void Desligar()
        {
            if (_ligado)
            {
                _ligado = false;
                CompositionTarget.Rendering -= Quadro;
            }
        }
      
        /// <summary>
        /// The frame only invalidates; the position is worked out in OnRender from the shared
        /// clock.
        /// </summary>
        private void Quadro(object sender, EventArgs e) => InvalidateVisual();

        protected override void OnRender(DrawingContext dc)
        {
            Geometry path = Data;
            var comprimento = _comprimentoPath;
            if (path == null || comprimento <= 0)
            {
                return;
            }

            // On a single closed figure the tail wraps around, so no room is added for it. An open
            // path adds Comprimento so the tail fully leaves the end. Example: length 500,
            // Comprimento 120, Pausa 0.5 and Velocidade 260 give 500+120+130=750 px. That is a
            // cycle of about 2.9 s.
            var fechado = _plana.Figures.Count == 1 && _plana.Figures[0].IsClosed;
            var periodo = comprimento + (fechado ? 0 : Comprimento) + Pausa * Velocidade;

            // distância percorrida pela cabeça dentro do período
            var cabeca = (Relogio.Elapsed.TotalSeconds + Atraso) * Velocidade % periodo;

            // Widest first, so the narrower and more opaque strokes lie on top. The widths are
            // 3.6, 1.8 and 1 times Espessura; the lengths are 1, 0.6 and 0.3 of Comprimento.
            Desenhar(dc, path, Halo, Espessura * 3.6, Comprimento, cabeca, periodo);
            Desenhar(dc, path, Meio, Espessura * 1.8, Comprimento * 0.6, cabeca, periodo);
            Desenhar(dc, path, Nucleo, Espessura, Comprimento * 0.3, cabeca, periodo);

            // During the tail's exit and the pause, cabeca is past the end of the path, so no head
            // is drawn.
            if (cabeca <= comprimento)
            {
                _plana.GetPointAtFractionLength(cabeca / comprimento, out Point centro, out _);
                var raio = Espessura * TamanhoBrilho;
                dc.DrawEllipse(Brilho, null, centro, raio, raio);
            }
        }

        private static void Desenhar(DrawingContext dc, Geometry g, Brush b, double th, double len, double cabeca, double periodo)
        {
            // A dash as long as the period would leave no gap, so it is clamped to 90% of the
            // period.
            if (len >= periodo)
            {
                len = periodo * 0.9;
            }

            // DashStyle counts in multiples of pen thickness, hence the division by th. The offset
            // makes the dash end at distance cabeca. Example: len 120 and cabeca 300 give a dash
            // from 180 to 300.
            var tracejado = new DashStyle(
                new[] { len / th, (periodo - len) / th },
                (len - cabeca) / th);

            var caneta = new Pen(b, th)
            {
                DashStyle = tracejado,
                DashCap = PenLineCap.Round,
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                LineJoin = PenLineJoin.Round
            };
            dc.DrawGeometry(null, caneta, g);
        }

        private static Brush CriarBrilho()
        {
            var brilho = new RadialGradientBrush
            {
                // quase branco no pico, sumindo em laranja na borda
                GradientStops =
                {
                    new GradientStop(Color.FromArgb(255, 255, 255, 240), 0.0),
                    new GradientStop(Color.FromArgb(176, 255, 216, 128), 0.18),
                    new GradientStop(Color.FromArgb( 64, 255, 160, 48), 0.5),
                    new GradientStop(Color.FromArgb(0, 255, 128, 32), 1.0)
                }
            };
            // Freezing lets one static brush be shared by every comet.
            brilho.Freeze();
            return brilho;
        }
    }
}
