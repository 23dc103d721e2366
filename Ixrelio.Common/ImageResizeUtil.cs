using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixrelio.Common
{
    /// <summary>
    /// Makes square PNG pictures (avatars, pack images) from any picture file.
    /// </summary>
    public static class ImageResizeUtil
    {
        /// <summary>
        /// Crops the centre square of the picture and scales it to size x size pixels. The source
        /// is read from its start when it can seek, so one stream can be resized more than once.
        /// Returns a PNG in a memory stream positioned at its start.
        /// </summary>
        public static MemoryStream CropResizeImageStream(Stream source, int size)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (size <= 0)
                throw new ArgumentOutOfRangeException(nameof(size));

            if (source.CanSeek)
                source.Position = 0;

            var decoder = BitmapDecoder.Create(source, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            BitmapSource image = decoder.Frames[0];

            var side = Math.Min(image.PixelWidth, image.PixelHeight);
            var cropped = new CroppedBitmap(image, new Int32Rect((image.PixelWidth - side) / 2, (image.PixelHeight - side) / 2, side, side));
            var scale = size / (double)side;
            var resized = new TransformedBitmap(cropped, new ScaleTransform(scale, scale));

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(resized));
            var result = new MemoryStream();
            encoder.Save(result);
            result.Position = 0;
            return result;
        }
    }
}
