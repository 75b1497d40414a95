using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LedmatrixControl.VMSStudioClasses
{
    internal static class imageTools
    {
        /// <summary>
        /// A frozen WPF copy of a System.Drawing image (PNG into a BitmapImage loaded at once), so
        /// it can be built and read on any thread; null for null.
        /// </summary>
        internal static ImageSource toImageSource(System.Drawing.Image image)
        {
            if (image == null) return null;
            using (var memory = new MemoryStream())
            {
                lock (image) image.Save(memory, ImageFormat.Png);
                memory.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }
    }
}
