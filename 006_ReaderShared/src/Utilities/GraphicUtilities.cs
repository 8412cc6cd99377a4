using System;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Reader.Shared.Utilities
{
    public static class GraphicUtilities
    {
        /// <summary>
        /// Writes the image, scaled to width by height, to the file as a JPEG; a width or height of
        /// 0 keeps the image's proportions.
        /// </summary>
        public static async Task ToJpeg(IRandomAccessStream source, StorageFile target, double width, double height)
        {
            BitmapDecoder decoder = await BitmapDecoder.CreateAsync(source);
            if (height <= 0)
                height = width * decoder.PixelHeight / decoder.PixelWidth;
            if (width <= 0)
                width = height * decoder.PixelWidth / decoder.PixelHeight;
            using (IRandomAccessStream output = await target.OpenAsync(FileAccessMode.ReadWrite))
            {
                output.Size = 0;
                BitmapEncoder encoder = await BitmapEncoder.CreateForTranscodingAsync(output, decoder);
                encoder.BitmapTransform.ScaledWidth = (uint)Math.Round(width);
                encoder.BitmapTransform.ScaledHeight = (uint)Math.Round(height);
                await encoder.FlushAsync();
            }
        }
    }
}
