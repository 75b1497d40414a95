/*
 * Previews one frame by binding the main grid to the frame object, so the XAML bindings read its
 * properties. It also offers a helper that turns a System.Drawing bitmap into a WPF image source
 * by encoding it as PNG in memory.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LedmatrixControl.VMSStudioClasses;
using System.Drawing;
using LedmatrixControl;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for WindowPreviewQText.xaml
    /// </summary>
    public partial class WindowPreviewQText : Window
    {

        private myFrame myFrame;

        public WindowPreviewQText(myFrame FrameToPreview)
        {
            InitializeComponent();

            myFrame = FrameToPreview;
            gridPreviewMain.DataContext = myFrame;

        }

        int row = 32;
        int col = 56;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }


        /// <summary>
        /// Returns null when encoding or decoding throws, because the catch swallows the error.
        /// </summary>
        public ImageSource imageSourceForImageControl(System.Drawing.Bitmap yourBitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                try
                {
                    //convert Bitmap to BitmapImage and return the result
                    yourBitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                    // Rewinds after Save, since the decoder reads from the stream's current
                    // position.
                    memory.Position = 0;
                    BitmapImage bitmapimage = new BitmapImage();
                    bitmapimage.BeginInit();
                    bitmapimage.StreamSource = memory;
                    // OnLoad makes EndInit decode the whole stream at once, which is needed
                    // because the using block disposes the MemoryStream on return.
                    bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapimage.EndInit();
                    return bitmapimage;
                }
                catch
                {

                }
                return null;
            }
        }

    }
}
