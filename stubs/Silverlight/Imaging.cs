// Stand-in of the Silverlight runtime (System.Windows.Media.Imaging): bitmaps that hold their pixels (ARGB ints, as
// WriteableBitmap.Pixels has them). Decoding a picture (JPEG, PNG, BMP) hands on to the StbImageSharp package;
// PictureDecoder.DecodeJpeg is the phone platform's JPEG decoder. A WriteableBitmap renders an Image by copying the
// pixels of its picture; nothing else is drawn.
using System.IO;
using System.Windows.Controls;
using StbImageSharp;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal int[] _pixels = new int[0];

        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            ImageResult image = ImageResult.FromStream(streamSource, ColorComponents.RedGreenBlueAlpha);
            int[] pixels = new int[image.Width * image.Height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (image.Data[4 * i + 3] << 24) | (image.Data[4 * i] << 16) | (image.Data[4 * i + 1] << 8) | image.Data[4 * i + 2];
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            _pixels = pixels;
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public override string ToString() { return UriSource != null ? UriSource.OriginalString : "BitmapImage " + PixelWidth + "x" + PixelHeight; }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            _pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            _pixels = (int[])source._pixels.Clone();
        }

        public int[] Pixels { get { return _pixels; } }

        /// <summary>
        /// Renders only an Image whose source is a bitmap, copying its pixels into the top-left
        /// corner, and ignores the transform; Silverlight draws any element with the transform
        /// applied.
        /// </summary>
        public void Render(UIElement element, Transform transform)
        {
            Image image = element as Image;
            BitmapSource source = image == null ? null : image.Source as BitmapSource;
            if (source == null) return;
            for (int y = 0; y < Math.Min(PixelHeight, source.PixelHeight); y++)
                Array.Copy(source._pixels, y * source.PixelWidth, _pixels, y * PixelWidth, Math.Min(PixelWidth, source.PixelWidth));
        }

        public void Invalidate() { }

        public override string ToString() { return "WriteableBitmap " + PixelWidth + "x" + PixelHeight; }
    }

    public static class PictureDecoder
    {
        /// <summary>
        /// The maximum width and height are ignored here, whereas the phone's decoder scales the
        /// picture down to fit them.
        /// </summary>
        public static BitmapImage DecodeJpeg(Stream source, int maxPixelWidth, int maxPixelHeight)
        {
            BitmapImage image = new BitmapImage();
            image.SetSource(source);
            return image;
        }
    }
}
