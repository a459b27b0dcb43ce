using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaraTor
{
    /// <summary>
    /// Takes pictures of what a window shows, for the clipboard or for a file.
    /// </summary>
    public static class ImageSaver
    {
        public static void CopyUIElementToClipboard(FrameworkElement element)
        {
            Clipboard.SetImage(Render(element));
        }

        public static void SaveToBmp(FrameworkElement element, string fileName)
        {
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(Render(element)));
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Renders the element at its actual size, at 96 dpi, so one pixel is one device
        /// independent unit.
        /// </summary>
        static RenderTargetBitmap Render(FrameworkElement element)
        {
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return bitmap;
        }
    }
}
