using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Hyperspectral.Images
{
    public static class Images
    {
        /// <summary>
        /// Draws rows of B, G, R bytes per sample: row i becomes column i, sample y row y
        /// (width count, height samples).
        /// </summary>
        public static Bitmap ToBitmap(byte[][] rows, int count, int samples)
        {
            var bitmap = new Bitmap(count, samples, PixelFormat.Format24bppRgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, count, samples), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var pixels = new byte[data.Stride * samples];
            for (int i = 0; i < count; i++)
            {
                for (int y = 0; y < samples; y++)
                {
                    int to = y * data.Stride + i * 3;
                    pixels[to] = rows[i][y * 3];
                    pixels[to + 1] = rows[i][y * 3 + 1];
                    pixels[to + 2] = rows[i][y * 3 + 2];
                }
            }
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}
