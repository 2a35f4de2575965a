using System;
using System.Drawing;
using QRCoder;
using static QRCoder.PayloadGenerator;

namespace CA.Core.Qr.Private
{
   /// <summary>
   /// Makes the QR code of a web address as a GDI+ bitmap, before QrCodeImageFactory turns it into a
   /// WPF image (kept apart so it loads where WPF is absent).
   /// </summary>
   internal static class QrCodeBitmap
   {
      public static Bitmap Create(Uri content, Int32 pixelsPerModule, Color foreground, Color background, bool drawQuietZones)
      {
         using var qrCodeGenerator = new QRCodeGenerator();
         var qrCodeUrl = new Url(content.ToString());
         // ECC level Q can restore about a quarter of the code if part of it is damaged.
         using var qrCodeData = qrCodeGenerator.CreateQrCode(qrCodeUrl, QRCodeGenerator.ECCLevel.Q);
         using var qrCode = new QRCode(qrCodeData);
         return qrCode.GetGraphic(pixelsPerModule, 
            foreground, 
            background, 
            drawQuietZones);
      }
   }
}
