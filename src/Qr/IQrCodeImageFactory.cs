/*
 * Contract for rendering a URI as a WPF QR code image.
 */
using System;
using System.Windows.Media;

namespace CA.Core.Qr
{
   public interface IQrCodeImageFactory
   {
      ImageSource Generate(Uri content);
   }
}
