using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VellaLix
{
    /// <summary>
    /// Cria a máscara de metal (OpacityMask) a partir de uma imagem: as partes
    /// escuras ficam invisíveis e as claras viram metal.
    /// </summary>
    public static class MascaraMetal
    {
        /// <param name="largura">Largura da marca (px).</param>
        /// <param name="altura">Altura da marca (px).</param>
        public static Brush Criar(ImageSource arte, double largura, double altura)
        {
            // Only a BitmapSource can be read pixel by pixel. Any other image gives null and
            // therefore no mask.
            var bmp = arte as BitmapSource;
            if (bmp == null)
                return null;

            // Lê os pixels: brilho → opacidade com faixa de meio-tom, para as
            // partes escuras aparecerem fracas (e não como metal inteiro).
            var fonte = new FormatConvertedBitmap(bmp, PixelFormats.Bgra32, null, 0);
            // Bgra32 has 4 bytes per pixel, so a row without padding is w * 4 bytes.
            int w = fonte.PixelWidth, h = fonte.PixelHeight, stride = w * 4;
            var px = new byte[h * stride];
            fonte.CopyPixels(px, stride, 0);

            for (int i = 0; i < px.Length; i += 4)
            {
                // Bytes are in B, G, R, A order. Luma 35 or below maps to 0 and 135 or above to 1.
                // For example, luma 85 gives 0.5, which the curve keeps at 0.5, while luma 60
                // gives 0.25, which the curve lowers to about 0.156.
                double brilho = (0.114 * px[i] + 0.587 * px[i + 1] + 0.299 * px[i + 2] - 35) / 100.0;
                if (brilho < 0) brilho = 0; else if (brilho > 1) brilho = 1;

                // A curva suave (S) empurra os tons escuros bem para baixo —
                // eles somem, enquanto o metal inteiro permanece.
                double s = brilho * brilho * (3.0 - 2.0 * brilho);
                byte a = (byte)(s * px[i + 3]);   // pixel transparente na arte continua transparente

                // An OpacityMask reads only alpha, so the color channels are set to plain white.
                px[i] = px[i + 1] = px[i + 2] = 255;
                px[i + 3] = a;
            }

            var mask = BitmapSource.Create(
                w, h, 96, 96, PixelFormats.Bgra32, null, px, stride);
            mask.Freeze();

            // Absolute units stretch the mask onto exactly largura × altura, whatever the bitmap's
            // size.
            return new ImageBrush(mask)
            {
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, largura, altura),
                Stretch = Stretch.Fill
            };
        }
    }
}
