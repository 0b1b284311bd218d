/*
 * Overlay that displays text encoded as a QR code image, plus a static helper that does the same
 * conversion for other callers. MakeQRCode renders the text with QRCoder at error-correction level
 * Q into a GDI+ bitmap. BitmapToImageSource then re-encodes that bitmap as BMP into a WPF
 * BitmapImage.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using GuiShared;
using GuiShared.ViewModels;
using QRCoder;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public class QROverlayVM : AbstractStandardDeviceOverlayBaseVM
	{
		public BitmapImage QrImage { get; }

		public QROverlayVM(string titleText, string qrText, IDisplayManagerBase info) 
			: base(titleText, info)
		{
			QrImage = BitmapToImageSource(MakeQRCode(qrText));
		}

		public static BitmapImage TextToQrImageSource(string qrText)
		{
			return BitmapToImageSource(MakeQRCode(qrText));
		}

		/// <summary>
		/// Saw this here: https://stackoverflow.com/questions/6484357/converting-bitmapimage-to-bitmap-and-vice-versa
		/// </summary>
		private static BitmapImage BitmapToImageSource(Bitmap bmp)
		{
			using(var memory = new MemoryStream())
			{
				bmp.Save(memory, ImageFormat.Bmp);
				memory.Position = 0;
				var bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = memory;
				// OnLoad decodes the whole stream during EndInit, so the image stays usable after
				// the memory stream is disposed. Freeze then makes it read-only and usable across
				// threads.
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
				bitmapImage.EndInit();
				bitmapImage.Freeze();
				memory.Close();

				return bitmapImage;
			}
		}

		private static Bitmap MakeQRCode(string text)
		{
			var generator = new QRCodeGenerator();
			var qrCodeData = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
			var qrCode = new QRCoder.QRCode(qrCodeData);

			// Each QR module is drawn 10 pixels wide; for example, a 21-module code yields 210
			// pixels plus any border the library draws.
			var bitmap = qrCode.GetGraphic(10);

			return bitmap;
		}
	}
}
