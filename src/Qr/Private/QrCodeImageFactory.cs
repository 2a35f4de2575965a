/*
 * Renders a URI as a WPF image of a QR code. Generate passes the URI to QrCodeBitmap.Create with
 * ten pixels per module, black on white and quiet zones enabled. It then copies the resulting
 * System.Drawing bitmap into a frozen BitmapSource. The colours are defined as WPF brushes and
 * converted to GDI+ colours for the bitmap call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Color = System.Drawing.Color;

namespace CA.Core.Qr.Private
{
   [SingleInstance]
   internal sealed class QrCodeImageFactory : IQrCodeImageFactory
   {
      private const Int32 PixelsPerModule = 10;
      private static readonly SolidColorBrush ForegroundBrush = new SolidColorBrush(Colors.Black);
      private static readonly SolidColorBrush BackgroundBrush = new SolidColorBrush(Colors.White);
      private const bool DrawQuietZones = true;

      public ImageSource Generate(Uri content)
      {
         if (content == null)
         {
            throw new ArgumentNullException(nameof(content));
         }

         // The bitmap is disposed when Generate returns, after its pixels have been copied into
         // the returned BitmapSource.
         using var bitmap = QrCodeBitmap.Create(content, PixelsPerModule, GetColor(ForegroundBrush), GetColor(BackgroundBrush), DrawQuietZones);

         return BitmapToImageSource(bitmap);
      }

      private static Color GetColor(SolidColorBrush brush)
      {
         var color = brush.Color;
         // Copies alpha, red, green and blue one by one, because WPF and System.Drawing use
         // different Color types.
         return Color.FromArgb(color.A, color.R, color.G, color.B);
      }
      private static BitmapSource BitmapToImageSource(Bitmap bitmap)
      {
         try
         {
            var bitmapData = bitmap.LockBits(
               new Rectangle(0, 0, bitmap.Width, bitmap.Height), 
               ImageLockMode.ReadOnly, 
               bitmap.PixelFormat);

            // Reads the locked pixels as Bgra32 with a buffer size of width × height × 4. For
            // example, a 290×290 bitmap gives 336,400 bytes. The stride comes from the locked
            // data.
            var result = BitmapSource.Create(
               bitmap.Width,
               bitmap.Height,
               bitmap.HorizontalResolution,
               bitmap.VerticalResolution,
               PixelFormats.Bgra32, 
               null,
               bitmapData.Scan0, 
               bitmapData.Width * bitmapData.Height * 4,
               bitmapData.Stride);

            // Freezing makes the image immutable, so it can be used from threads other than the
            // one that created it.
            result.Freeze();
            bitmap.UnlockBits(bitmapData);

            return result;
         }
         catch (Exception e) when (e.IsNotFatal())
         {
            // Non-fatal failures are logged and the method falls through to return null, so
            // Generate can hand callers a null image.
            Log.Warn(e);
         }

         return null;
      }
   }
}
