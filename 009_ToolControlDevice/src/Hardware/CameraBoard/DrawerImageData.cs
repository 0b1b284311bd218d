using System;
using System.Drawing;
using System.IO;

namespace ToolControlDevice.Hardware.CameraBoard
{
    /// <summary>
    /// One drawer image with its drawer number, closed flag and signed vertical offset.
    /// DecodedImage is null when decoding fails.
    /// </summary>
    public class DrawerImageData
    {
        public Bitmap DecodedImage;
        public int YOffset;
        public int Drawer;
        public bool IsClosedImage;

        public DrawerImageData(Bitmap bitmap, int drawer, bool isClosed)
        {
            YOffset = 0;
            DecodedImage = bitmap;
            if (DecodedImage != null)
            {
                DecodedImage.SetResolution(96, 96); //set the image resolution to 96x96. The target is to set the image size to the actual drawer real height, width.
            }
            Drawer = drawer;
            IsClosedImage = isClosed;
        }

        /// <summary>
        /// Payload layout: byte 0 is the drawer, byte 1 is the closed flag (1 means closed), bytes
        /// 2-3 are a little-endian Y offset, byte 4 is the quality, and the encoded image fills the
        /// rest. Errors are caught and leave DecodedImage null.
        /// </summary>
        public DrawerImageData(byte[] payload, int cameraNumberOneIndexed)
        {
            int index = 0;
            int quality = 0;

            try
            {
                // Grab Drawer Number and camera boards that contain the extra 8 bit drawer type in the second byte
                Drawer = payload[index++];
                IsClosedImage = (payload[index++] == 1);

                // Grab Y offset
                YOffset = payload[index++] + (payload[index++] << 8);

                // convert this signed number from its unsigned form
                if (YOffset > 0x7fff)
                {
                    YOffset -= 0x10000;
                }

                // Grab quality
                quality = payload[index++];
                using (var stream = new MemoryStream(payload, index, payload.Length - index))
                using (var image = Image.FromStream(stream))
                {
                    // The bitmap is read while the stream is still open. Quality is read only so
                    // that it can be logged.
                    DecodedImage = new Bitmap(image);
                }
                DecodedImage.SetResolution(96f, 96f); //set the image resolution to 96x96. The target is to set the image size to the actual drawer real height, width.
            }
            catch (Exception ex)
            {
                Common.Log.Write($"Failed to decode Bitmap image from stream for 1 indexed camera {cameraNumberOneIndexed}.  Image size {payload.Length - index}, drawer {Drawer}, isClosedDwrImage {IsClosedImage}, YOffset = {YOffset}, quality = {quality}\n{ex}");
                DecodedImage = null;
            }
        }
    }
}
