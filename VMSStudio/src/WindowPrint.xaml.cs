/*
 * Shows a FlowDocument for preview and prints it. Each setter shows one of two viewer controls and
 * collapses the other, and the print menu prints whichever control holds a document.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for WindowPrint.xaml
    /// </summary>
    public partial class WindowPrint : Window
    {
        public WindowPrint()
        {
            InitializeComponent();
        }

        public void setFlowDocReader(FlowDocument Doc)
        {
            flowDocumentReader.Document = Doc;
            flowDocumentReader.Visibility = Visibility.Visible;
            flowDocViewer.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// When only this setter is used, the reader's Document stays null, so printing falls back
        /// to this control.
        /// </summary>
        public void setFlowDocViewer(FlowDocument Doc)
        {
            flowDocViewer.Document = Doc;
            flowDocumentReader.Visibility = Visibility.Collapsed;
            flowDocViewer.Visibility = Visibility.Visible;
        }



        private void PrintMenu_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            PrintDialog printDialog = new PrintDialog();

            // ShowDialog returns a nullable bool; cancelling skips printing.
            if (printDialog.ShowDialog() == true)
            {
                // The view-all window sets only flowDocViewer's document.
                printDialog.PrintDocument(((IDocumentPaginatorSource)(flowDocumentReader.Document ?? flowDocViewer.Document)).DocumentPaginator, "Print Job");

            }
        }

    }

}
