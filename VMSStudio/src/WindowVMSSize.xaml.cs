/*
 * Dialog for choosing the sign's matrix size. The caller reads the public sizeCol, sizeRow and
 * windowsTitle fields after it closes. The constructor shows a Bluetooth availability message
 * based on the mode passed in. The button maps the chosen item's Tag to columns, rows and a title,
 * then closes. When no known size is chosen, the fields are set to 0, 0 and "None".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for WindowVMSSize.xaml
    /// </summary>
    public partial class WindowVMSSize : Window
    {
        public int sizeCol = 0;
        public int sizeRow = 0;
        public string windowsTitle = "None";

        public WindowVMSSize(MainWindow.softType softType)
        {
            
            InitializeComponent();

            // Any other softType value leaves Message with its text from the XAML.
            if(softType == MainWindow.softType.BT_localControl)
            {
                Message.Text = "Bluetooth detected, wireless VMS controlls is available.";
            }
            else if(softType == MainWindow.softType.SD_only)
            {
                Message.Text = "Bluetooth not detected, wireless controller is not available.";
            }
        }

        private void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
  
            // Matches on the Tag, not the display text. With nothing selected the switch gets
            // null and takes the default, "None".
            switch (((ComboBoxItem)comboBoxSize.SelectedItem)?.Tag.ToString())
            {
                case "standard":
                    // Columns come first: "standard" gives 48 by 28 and "plus" gives 56 by 32.
                    sizeCol = 48;
                    sizeRow = 28;
                    windowsTitle = "QuasaLin VMS Studio(5 Radar) Standard";
                    break;
                case "plus":
                    sizeCol = 56;
                    sizeRow = 32;
                    windowsTitle = "QuasaLin VMS Studio(5 Radar) Plus";
                    break;
                // Also taken for any Tag other than the two known ones.
                default:
                    sizeCol = 0;
                    sizeRow = 0;
                    windowsTitle = "None";
                    break;
            }

            Close();
        }
    }
}
