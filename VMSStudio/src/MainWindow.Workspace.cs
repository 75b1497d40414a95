/*
 * Builds, edits and stores the sign workspace behind the main window. It turns a 1024-byte radar
 * table entry or an imported bitmap into a myFrame whose pixels are sorted into six colour
 * LedMatrixItems, and it reorders messages in the message list. It reads and writes the workspace
 * (ws2) and the password file with BinaryFormatter. State is shared through MyFrames, MyMessages,
 * ws2 and the _ledMControl canvas: saving first copies the canvas items into the selected frame
 * and then serializes ws2 pointing at both collections, while loading clears the collections,
 * deserializes on a worker thread and refills them on the UI thread through a
 * SynchronizationContext. Changing the display size or opening a file sets VMSFilePath and reloads
 * through loadVMSFile, and the pixel size (28x48 or 32x56) decides the file extension offered in
 * the dialogs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;

using LedmatrixControl;
using LedmatrixControl.VMSStudioClasses;
using WPFCustomMessageBox;

using VMSNetworkClassLib;
using Microsoft.Win32;

namespace VMSStudio {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {

        // Radar function
        // size: 0 -ST, 1 -Plus
        // NO: Radar Number
        private myMessage from_radarArray(int size, int NO) {
            // Builds one message from radar table entry NO. It copies the entry's 1024 bytes from
            // the ST or Plus table, reads a text description and a display time from fixed
            // offsets, unpacks 4-bit colour codes into a grid, centres that grid on a
            // display-sized bitmap and sorts each pixel into the colour items of a single frame.
            Radarframes representation = new Radarframes();
            int cols = myLedMatrixControl.NbLedColumns;
            int rows = myLedMatrixControl.NbLedRows;
            // radarRows and radarCols start at the canvas size, but both branches below replace
            // them with the fixed grid size of the chosen table.
            int radarRows = _ledMControl.NbLedRows;
            int radarCols = _ledMControl.NbLedColumns;
            byte[] radarframe = new byte[1024];

            // size 0 selects the ST table (28 rows x 48 columns) and any other value selects the
            // Plus table (32 x 56); frameByte is called for every k from 0 to 1023, so radarframe
            // holds the whole entry.
            if (size == 0) {
                radarRows = 28;     // ST size
                radarCols = 48;

                for (int k = 0; k < 1024; ++k)
                    radarframe[k] = Radarframes.frameByte(representation.RadarframeSTsize, NO, k);
            }
            else {
                radarRows = 32;     // Plus size
                radarCols = 56;

                for (int k = 0; k < 1024; ++k)
                    radarframe[k] = Radarframes.frameByte(representation.RadarframePlussize, NO, k);
            }

            // The message is sized to the canvas, not to the radar grid; the radar image is fitted
            // into that size further down.
            myMessage mymessage = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns) {
                MessageID = NO
            };

            byte[] radar = new byte[40];
            // Bytes 19 to 58 hold the description as UTF-8, and NUL padding is stripped so a short
            // description carries no trailing zero characters.
            Array.Copy(radarframe, 19, radar, 0, radar.Length);        // read description
            mymessage.Description = Encoding.UTF8.GetString(radar).Replace("\0", "");

            // The pixel data fills the end of the entry, two pixels per byte. ST: 28*48/2 = 672
            // bytes starting at 1024-672 = 352, with 96 bytes per segment; Plus: 32*56/2 = 896
            // bytes starting at 128, with 112 bytes per segment.
            int dataSize = radarRows * radarCols / 2;
            int startPos = 1024 - dataSize;
            int bytePerSeg = radarCols * 2;

            byte[] dataBytes = new byte[dataSize];
            byte[] time = new byte[4];

            // m_LedOn is indexed [column, row] and holds one 4-bit colour code per LED.
            byte[,] m_LedOn = new byte[radarCols, radarRows];

            Array.Copy(radarframe, startPos, dataBytes, 0, dataBytes.Length);
            // Bytes 9 to 12 hold the frame time as text digits, which are parsed further down.
            Array.Copy(radarframe, 9, time, 0, time.Length);
            int k_index = 0;
            // Each segment is a band of 4 rows, and within it every 8 bytes cover 4 columns.
            // nbit/2 gives the row inside the band and nbit%2 gives the column pair; the high
            // nibble goes to the left column of the pair and the low nibble to the right. Example
            // for ST with k_index = 100: nSegment = 1, nColumn = 0, nbit = 4, nRow1 = 2 and nRow2
            // = 0, so the byte fills columns 0 and 1 of row 6.
            foreach (byte dataByte in dataBytes) {
                int nSegment = k_index / bytePerSeg;
                int nColumn = (k_index - nSegment * bytePerSeg) / 8;
                int nbit = k_index - nSegment * bytePerSeg - nColumn * 8;
                int nRow1 = nbit / 2;
                int nRow2 = nbit - nRow1 * 2;
                m_LedOn[nColumn * 4 + nRow2 * 2, nSegment * 4 + nRow1] = (byte)((dataByte & 0xf0) >> 4);
                m_LedOn[nColumn * 4 + nRow2 * 2 + 1, nSegment * 4 + nRow1] = (byte)(dataByte & 0x0f);
                k_index++;
            }

            Bitmap bmp = new Bitmap(cols, rows);
            var ledColors = new System.Drawing.Color[cols, rows];
            // The radar grid is centred on the display: a 32x56 display showing the 28x48 ST grid
            // gives a row offset of 2 and a column offset of 4. On a smaller display the offsets
            // are negative, and the bounds check below drops the pixels that fall outside.
            var r_offset_sections = (rows - radarRows) / 2;
            var c_offset_sections = (cols - radarCols) / 2;
            // Each code becomes a colour written at its offset position; codes outside 0 to 5 are
            // drawn black, as 0 is.
            for (int j = 0; j < radarCols; ++j) {
                for (int h = 0; h < radarRows; ++h) {
                    System.Drawing.Color c;
                    c = new System.Drawing.Color();

                    if (Convert.ToInt32(m_LedOn[j, h]) == 5)         // white
                        c = System.Drawing.Color.White;
                    else if (Convert.ToInt32(m_LedOn[j, h]) == 3)    // blue
                        c = System.Drawing.Color.Blue;
                    else if (Convert.ToInt32(m_LedOn[j, h]) == 0)    // black
                        c = System.Drawing.Color.Black;
                    else if (Convert.ToInt32(m_LedOn[j, h]) == 4)    // orange
                        c = System.Drawing.Color.Orange;
                    else if (Convert.ToInt32(m_LedOn[j, h]) == 1)    // red
                        c = System.Drawing.Color.Red;
                    else if (Convert.ToInt32(m_LedOn[j, h]) == 2)    // green
                        c = System.Drawing.Color.Green;
                    else {
                        c = System.Drawing.Color.Black;                 // empty
                    }

                    var x = j + c_offset_sections;
                    var y = h + r_offset_sections;

                    if (x >= 0 && y >= 0 && x < bmp.Width && y < bmp.Height) {
                        bmp.SetPixel(x, y, c);
                    }
                }
            }

            // When the display is wider than the radar grid, the centred bitmap is drawn again
            // through Graphics, with high-quality settings, into a new bitmap of the same cols x
            // rows size, and that copy replaces bmp for the steps below.
            if (cols > radarCols) {
                Bitmap predmp = new Bitmap(cols, rows);
                Graphics pregraph = Graphics.FromImage(predmp);
                pregraph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                pregraph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                pregraph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                pregraph.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, cols, rows));

                bmp = predmp;
            }

            myLayer mLayer = new myLayer {
                LayerID = 0,
                isVisible = true,
                ledControlImage = bmp
            };

            // There is one LedMatrixItem per colour, all on layer 0, each with its own on/off
            // array indexed [row, column] (the reverse of bmp and ledColors); the pixel loop below
            // switches on entries in the items whose colour tests a pixel passes.
            LedMatrixItem liRed = new LedMatrixItem(6, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Red, isVisible = true };
            LedMatrixItem liBlue = new LedMatrixItem(1, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Blue, isVisible = true };
            LedMatrixItem liOrange = new LedMatrixItem(2, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Orange, isVisible = true };
            LedMatrixItem liGreen = new LedMatrixItem(3, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Green, isVisible = true };
            LedMatrixItem liWhite = new LedMatrixItem(4, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.White, isVisible = true };
            LedMatrixItem liBlack = new LedMatrixItem(5, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Black, isVisible = true };

            // set pixels
            for (int j = 0; j < cols; j++) {
                for (int i = 0; i < rows; i++) {
                    System.Drawing.Color clr = bmp.GetPixel(j, i);
                    float hue = clr.GetHue(); // [0, 360]
                    float saturation = clr.GetSaturation(); // [0, 1]
                    float lightness = clr.GetBrightness(); // [0, 1]

                    // colorSaved starts black and takes the colour of the last test that passes;
                    // it is written into both ledColors and bmp, so the frame image holds only the
                    // snapped colours.
                    System.Drawing.Color colorSaved = System.Drawing.Color.Black;
                    if (lightness > 0.65 || (saturation < 0.20 && lightness > 0.7) || (saturation == 0 && lightness > 65)) {
                        liWhite.LedOnArray[i, j] = true;
                        colorSaved = System.Drawing.Color.White;
                    }
                    else {
                        // Pure black (brightness 0, saturation 0) fails the first two tests here
                        // and is caught by the saturation == 0 test. Color.Green (0,128,0) has
                        // brightness of about 0.251, just above the 0.25 limit, and saturation 1,
                        // so it reaches the hue tests and lands in green at hue 120.
                        if ((lightness < 0.25 && lightness > 0) || (saturation < 0.30 && lightness < 0.7 && lightness > 0.01) || (saturation == 0 && lightness < 66)) {
                            liBlack.LedOnArray[i, j] = true;
                            colorSaved = System.Drawing.Color.Black;
                        }
                        else {
                            // assume it is red
                            if ((hue < 10 && hue > -1) || (hue > 300)) {
                                // Color.Red has hue 0, saturation 1 and brightness 0.5, so it
                                // passes neither the white nor the black test and is marked here.
                                liRed.LedOnArray[i, j] = true;
                                colorSaved = System.Drawing.Color.Red;
                            }
                            if ((hue < 75 && hue > 9)) {
                                liOrange.LedOnArray[i, j] = true;
                                colorSaved = System.Drawing.Color.Orange;
                            }
                            // assume it is green
                            if ((hue < 155 && hue > 74)) {
                                liGreen.LedOnArray[i, j] = true;
                                colorSaved = System.Drawing.Color.Green;
                            }
                            // assume it is blue
                            if ((hue < 301 && hue > 154)) {
                                liBlue.LedOnArray[i, j] = true;
                                colorSaved = System.Drawing.Color.Blue;
                            }
                        }
                    }
                    ledColors[j, i] = colorSaved;
                    bmp.SetPixel(j, i, colorSaved);
                }
            }

            // A separate red item with ID 0 on layer 1 and an all-false array; it is added to the
            // frame's items ahead of the six colour items.
            LedMatrixItem liRedControl = new LedMatrixItem(0, 1, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Red, isVisible = true };


            // A time field that is not a plain integer string makes Int32.Parse throw, and the
            // frame then falls back to time 1.
            int t = 0;
            try {
                t = Int32.Parse(Encoding.UTF8.GetString(time));
            }
            catch {
                t = 1;
            }


            // FrameLedOn gets the snapped colours and ledControlImage gets the snapped bitmap, so
            // both describe the same pixels.
            myFrame cFrame = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns) {
                FrameID = 1,
                FrameTime = t,
                ledControlImage = bmp,
                FrameLedOn = ledColors
            };

            myLayer backLayer = new myLayer {
                LayerID = 1,
                isVisible = true,
            };

            cFrame.items.Add(liRedControl);
            cFrame.items.Add(liOrange);
            cFrame.items.Add(liRed);
            cFrame.items.Add(liGreen);
            cFrame.items.Add(liBlue);
            cFrame.items.Add(liBlack);
            cFrame.items.Add(liWhite);
            cFrame.layers.Add(mLayer);
            cFrame.layers.Add(backLayer);
            // The message stores a deep copy of the frame, while MessageImage is taken from the
            // original cFrame.
            mymessage.frames.Add((myFrame)DeepClone(cFrame));
            mymessage.MessageImage = cFrame.FrameImage;

            return mymessage;
        }

        // for import images
        // entry in specified design
        private myFrame imgToFrame(System.Drawing.Image image) {
            // Converts an imported image into a frame by filling the same colour items as the
            // radar import through HSB sorting, but the pixels are not recoloured, so ledColors
            // and the bitmap keep the image's own colours. The loops run over the image's size
            // while the arrays have the display's size, so the image must be no wider than
            // NbLedColumns and no taller than NbLedRows, or the indexing throws.
            int cols = myLedMatrixControl.NbLedColumns;
            int rows = myLedMatrixControl.NbLedRows;
            System.Drawing.Color[,] ledColors = new System.Drawing.Color[cols, rows];
            // The cast requires a Bitmap, and the frame and layer then refer to the caller's image
            // object itself.
            Bitmap bmp = (Bitmap)image;

            myLayer mLayer = new myLayer {
                LayerID = 0,
                isVisible = true,
                ledControlImage = bmp
            };

            LedMatrixItem liRed = new LedMatrixItem(6, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Red, isVisible = true };
            LedMatrixItem liBlue = new LedMatrixItem(1, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Blue, isVisible = true };
            LedMatrixItem liOrange = new LedMatrixItem(2, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Orange, isVisible = true };
            LedMatrixItem liGreen = new LedMatrixItem(3, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Green, isVisible = true };
            LedMatrixItem liWhite = new LedMatrixItem(4, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.White, isVisible = true };
            LedMatrixItem liBlack = new LedMatrixItem(5, mLayer.LayerID, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Black, isVisible = true };

            // set pixels
            for (int j = 0; j < bmp.Width; j++) {
                for (int i = 0; i < bmp.Height; i++) {
                    System.Drawing.Color clr = bmp.GetPixel(j, i);
                    float hue = clr.GetHue(); // [0, 360]
                    float saturation = clr.GetSaturation(); // [0, 1]
                    float lightness = clr.GetBrightness(); // [0, 1]
                    ledColors[j, i] = clr;
                    // The thresholds match the radar import apart from 0.30 in the low-saturation
                    // white test; only the item arrays are set here, because ledColors already
                    // received the original colour.
                    if (lightness > 0.65 || (saturation < 0.30 && lightness > 0.7) || (saturation == 0 && lightness > 65)) {
                        liWhite.LedOnArray[i, j] = true;
                    }
                    else {
                        if ((lightness < 0.25 && lightness > 0) || (saturation < 0.30 && lightness < 0.7 && lightness > 0.01) || (saturation == 0 && lightness < 66)) {
                            liBlack.LedOnArray[i, j] = true;
                        }
                        else {
                            // assume it is red
                            if ((hue < 10 && hue > -1) || (hue > 300)) {
                                liRed.LedOnArray[i, j] = true;
                            }
                            if ((hue < 75 && hue > 9)) {
                                liOrange.LedOnArray[i, j] = true;
                            }
                            // assume it is green
                            if ((hue < 155 && hue > 74)) {
                                liGreen.LedOnArray[i, j] = true;
                            }
                            // assume it is blue
                            if ((hue < 301 && hue > 154)) {
                                liBlue.LedOnArray[i, j] = true;
                            }
                        }
                    }
                }
            }

            LedMatrixItem liRedControl = new LedMatrixItem(0, 1, new bool[rows, cols], MatrixSegment.Single) { itemColor = System.Drawing.Color.Red, isVisible = true };

            // FrameID and FrameTime are not set here.
            myFrame cFrame = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns) {
                ledControlImage = bmp,
                FrameLedOn = ledColors
            };

            myLayer backLayer = new myLayer {
                LayerID = 1,
                isVisible = true,
            };

            cFrame.items.Add(liRedControl);
            cFrame.items.Add(liOrange);
            cFrame.items.Add(liRed);
            cFrame.items.Add(liGreen);
            cFrame.items.Add(liBlue);
            cFrame.items.Add(liBlack);
            cFrame.items.Add(liWhite);
            cFrame.layers.Add(mLayer);
            cFrame.layers.Add(backLayer);

            return cFrame;
        }

        private async void buttonModifyMessage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Copies the selected message back into the frame editor after a confirmation. The
            // current frames are dropped, and deep copies of the message's frames become MyFrames,
            // so editing them does not change the stored message. The last frame is then loaded
            // onto the canvas with its last layer selected.
            int selectedMessageIndex = ListBoxMessage.SelectedIndex;
            MessageBoxResult result;
            if (MyFrames.Count > 0) {
                result = WPFCustomMessageBox.CustomMessageBox.ShowYesNo("To modify this message the current frames will be deleted.", "Modify Message", "Okay", "Cancel");
            }
            else
                result = WPFCustomMessageBox.CustomMessageBox.ShowYesNo("Modifying message.", "Modify Message", "Okay", "Cancel");
            if (result == MessageBoxResult.Yes) {
                try {
                    // The list boxes are unbound before MyFrames is replaced by a new collection
                    // and are rebound afterwards, so they show the new object.
                    MyFrames.Clear();
                    listBoxFrames.ItemsSource = null;
                    listBoxLayers.ItemsSource = null;


                    _ledMControl.ClearAllItems();

                    // If no message is selected (index -1) or the message has no frames, the
                    // indexing throws and the empty catch ends the handler after MyFrames has
                    // already been cleared.
                    MyFrames = (ObservableCollection<myFrame>)DeepClone(MyMessages[selectedMessageIndex].frames);

                    // The canvas gets its own deep copy of the last frame's items, separate from
                    // the copy held in MyFrames.
                    _ledMControl.LoadListItems((List<LedMatrixItem>)DeepClone(MyFrames[MyFrames.Count - 1].items));

                    _ledMControl.ActiveItem = 0;
                    listBoxFrames.ItemsSource = MyFrames;
                    listBoxLayers.ItemsSource = MyFrames[MyFrames.Count - 1].layers;
                    listBoxLayers.SelectedIndex = MyFrames[MyFrames.Count - 1].layers.Count - 1;
                    curLayer = MyFrames[MyFrames.Count - 1].layers.Count - 1;
                    listBoxFrames.SelectedIndex = MyFrames.Count - 1;
                    prevSelectedFrame = MyFrames.Count - 1;

                    updateImages();
                }
                catch {

                }
            }

        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Any typed text that contains a character other than 0-9 is blocked by marking the
            // event handled.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        // change activated tool (LedMatrixItem)  
        // A new layer would be created when an item is activated
        private void toolsChangedEvent(object sender, RoutedEventArgs e) {
            addNewLayer();
        }

        private void ListBoxMessage_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // sender is cast to ListBox, so this handler may only be attached to list boxes.
            previewMessage((ListBox)sender);
        }

        private void buttonMSGUpUp_Click(object sender, RoutedEventArgs e) {
            try {
                // The guards skip the move when nothing is selected (-1) or the message is already
                // first; Move shifts the messages in between down by one, and sortMessageList runs
                // after every move.
                if (MyMessages.Count >= 1 && ListBoxMessage.SelectedIndex >= 0 && ListBoxMessage.SelectedIndex != 0) {
                    MyMessages.Move(ListBoxMessage.SelectedIndex, 0);
                    sortMessageList();
                }
            }
            catch { }
        }
        private void buttonMSGDownDown_Click(object sender, RoutedEventArgs e) {
            try {
                // Moves the selected message to the end; while the list box is bound to
                // MyMessages, Items.Count - 1 and MyMessages.Count - 1 name the same last index.
                if (MyMessages.Count >= 1 && ListBoxMessage.SelectedIndex >= 0 && ListBoxMessage.SelectedIndex != MyMessages.Count - 1) {
                    MyMessages.Move(ListBoxMessage.SelectedIndex, (ListBoxMessage.Items.Count - 1));
                    sortMessageList();
                }
            }
            catch { }

        }


        private void buttonMSGUp_Click(object sender, RoutedEventArgs e) {
            try {
                if (MyMessages.Count >= 1 && ListBoxMessage.SelectedIndex >= 0 && ListBoxMessage.SelectedIndex != 0) {
                    // Swaps the selected message with the one above it; index 0 is excluded so
                    // that the target index never becomes -1.
                    MyMessages.Move(ListBoxMessage.SelectedIndex, ListBoxMessage.SelectedIndex - 1);
                    sortMessageList();
                }

            }
            catch { }
        }

        private void buttonMSGDown_Click(object sender, RoutedEventArgs e) {
            try {
                if (MyMessages.Count >= 1 && ListBoxMessage.SelectedIndex >= 0 && ListBoxMessage.SelectedIndex != MyMessages.Count - 1) {
                    // The last index is excluded so that SelectedIndex + 1 stays inside the
                    // collection.
                    MyMessages.Move(ListBoxMessage.SelectedIndex, ListBoxMessage.SelectedIndex + 1);
                    sortMessageList();
                }
            }
            catch { }
        }

        private async Task saveVMSFile(string path) {
            // Nothing is written when there are no frames and no messages, and a null MyFrames
            // also ends here.
            if (MyFrames == null || (MyFrames.Count == 0 && MyMessages.Count == 0)) return;

            try {
                // The canvas holds the selected frame's live items, so they are copied into that
                // frame before saving; with no selection, the index -1 throws and the frames are
                // saved as they stand.
                MyFrames[listBoxFrames.SelectedIndex].items = new List<LedMatrixItem>(_ledMControl.Items());
            }
            catch { }

            // ws2 refers to the live collections rather than copies, so the file receives whatever
            // they hold when the worker thread writes it.
            ws2.frames = MyFrames;
            ws2.messages = MyMessages;

            saveLaseFile(path);

            FileStream fs = null;
            BinaryFormatter formatter = new BinaryFormatter();

            popupMessageOnOff("Saving... Please wait.", true);
            try {
                // The stream is opened on the UI thread and written on a worker thread, and
                // savedStatus records the outcome for code that waits on it.
                fs = new FileStream(path, FileMode.Create);
                await Task.Run(() => {
                    try {
                        formatter.Serialize(fs, ws2);
                        // Closed here, as the window may be closing and the UI thread waiting on
                        // savedStatus.
                        fs.Close();
                        savedStatus = saveFileStatus.saved;
                    }

                    catch (Exception e) {
                        savedStatus = saveFileStatus.failed;
                        Console.WriteLine("Failed to serialize. Reason: " + e.Message);
                        // Rethrowing passes the exception to the awaiting code below, which shows
                        // the failure popup and returns before the success popup.
                        throw;
                    }
                });

            }
            catch (Exception e) {
                savedStatus = saveFileStatus.failed;
                Console.WriteLine("Failed to serialize. Reason: " + e.Message);
                popupMessageTimer("Saving failed: " + e.Message, POPUPMESSAGE.timeLong, false);
                return;
            }
            finally {
                // Closing again after the worker's Close has no effect, and the file label is
                // updated whether or not the save succeeded.
                if (fs != null) fs.Close();
                workSpaceLocation.Text = "File: " + ws2.fileName;
            }

            popupMessageTimer("File Saved.", POPUPMESSAGE.timeShort, false);

        }

        // Read encp file
        // This file contains a series of password
        private async void loadPassFile() {
            // The password file sits at AES\aes.sec under the application's base directory, and
            // the folder is created on first use; when the file is missing, mySavePassFile keeps
            // its current contents with only fileName set.
            mySavePassFile.fileName = "aes.sec";
            passFilePathDir = AppDomain.CurrentDomain.BaseDirectory + @"AES";
            if (!Directory.Exists(passFilePathDir)) Directory.CreateDirectory(passFilePathDir);
            // passFilePath assigned here is also the path that savePassFile writes to.
            passFilePath = passFilePathDir + @"\aes.sec";
            if (!File.Exists(passFilePath)) return;

            try {
                await Task.Run(() => {
                    using (var fs2 = File.OpenRead(passFilePath)) {
                        // Deserialization runs on a worker thread with SavedFileBinder.Instance as
                        // the type binder, and mySavePassFile is replaced only when the read and
                        // the cast both complete.
                        var formatter = new BinaryFormatter { Binder = SavedFileBinder.Instance };
                        fs2.Position = 0;
                        mySavePassFile = (myPassFile)formatter.Deserialize(fs2);
                    }
                });

            }
            catch (Exception eMessage) {
                // Any failure, including a failed cast, is shown in a popup with the function name
                // appended.
                popupMessageTimer(eMessage.Message + "LoadPassFile func", 10, false);
            }
        }

        // Pass file contains a list of password
        private async void savePassFile() {
            // Writes mySavePassFile over the file at passFilePath, so passFilePath must already be
            // assigned, as loadPassFile does, before this runs.
            FileStream fs = null;
            BinaryFormatter formatter = new BinaryFormatter();

            try {
                fs = new FileStream(passFilePath, FileMode.Create);
                await Task.Run(() => {
                    try {
                        formatter.Serialize(fs, mySavePassFile);

                    }
                    catch (Exception e) {
                        Console.WriteLine("Failed to serialize. Main 3648 Reason: " + e.Message);
                        throw;
                    }

                });

            }
            catch (Exception e) {
                Console.WriteLine("Failed to serialize. Main 3648 Reason: " + e.Message);
                // The failure popup is shown and the method returns, while the finally block still
                // closes the stream.
                popupMessageTimer("Saving the password file failed: " + e.Message, POPUPMESSAGE.timeLong, false);
                return;
            }
            finally {
                if (fs != null) fs.Close();
            }
            fs.Close();
        }

        // load VMS workspace file
        private async void loadVMSFile(string path) {
            // A missing file returns before anything is cleared, so the current workspace stays as
            // it is.
            if (!File.Exists(path)) return;
            try {
                // The loaded workspace is given the file name that was current before loading, not
                // the name stored in the file.
                string currentFileName = ws2.fileName;
                // The three collections are emptied before reading; if deserialization then fails,
                // they stay empty and the catch shows the error.
                MyMessages.Clear();
                MyFrames.Clear();
                myLayers.Clear();


                // Captured on the UI thread so that the worker below can add to the UI-owned
                // collections and canvas through Send, which blocks the worker until each call has
                // run.
                SynchronizationContext uiContext = SynchronizationContext.Current;

                popupMessageOnOff("Loading... Please wait.", true);
                await Task.Run(() => {

                    using (var fs2 = File.OpenRead(path)) {
                        var formatter = new BinaryFormatter { Binder = SavedFileBinder.Instance };
                        fs2.Position = 0;
                        ws2 = (myWorkSpace2)formatter.Deserialize(fs2);
                    }
                    ws2.fileName = currentFileName;

                    if (ws2 != null) {
                        ObservableCollection<myFrame> frames = new ObservableCollection<myFrame>();
                        ObservableCollection<myMessage> messages = new ObservableCollection<myMessage>();
                        // Deep copies detach the loaded frames and messages from ws2, so edits to
                        // MyFrames and MyMessages leave ws2's collections unchanged until the next
                        // save assigns them again.
                        frames = (ObservableCollection<myFrame>)DeepClone(ws2.frames);
                        messages = (ObservableCollection<myMessage>)DeepClone(ws2.messages);


                        // Frame and layer images are frozen on the worker thread that produced
                        // them, so that the UI thread may use them afterwards.
                        foreach (var f in frames) {
                            f.FrameImage.Freeze();
                            foreach (var j in f.layers) {
                                if (j.LayerImage != null)
                                    j.LayerImage.Freeze();
                            }
                            uiContext.Send(x => MyFrames.Add(f), null);
                        }
                        foreach (var m in messages) {
                            // A message's thumbnail is its first frame's image, and messages
                            // without frames keep whatever MessageImage they carry.
                            if (m.frames.Count > 0) {
                                m.MessageImage = m.frames[0].FrameImage;
                                m.MessageImage.Freeze();
                            }
                            uiContext.Send(x => MyMessages.Add(m), null);
                        }

                        // update canvas
                        if (MyFrames.Count > 0) {
                            // The canvas receives the first frame's item list itself, not a copy.
                            uiContext.Send(x => _ledMControl.LoadListItems(MyFrames[0].items), null);
                        }


                    }
                });

                popupMessageTimer("Loading Complete.", POPUPMESSAGE.timeShort, false);

                // Selects the first frame and its last layer, then places a new empty item on that
                // layer and makes it the active item.
                if (MyFrames.Count > 0) {
                    listBoxFrames.ItemsSource = MyFrames;
                    listBoxLayers.ItemsSource = MyFrames[0].layers;
                    listBoxFrames.SelectedIndex = 0;
                    listBoxLayers.SelectedIndex = MyFrames[0].layers.Count - 1;
                    curLayer = MyFrames[0].layers.Count - 1;
                    prevSelectedFrame = -1;

                    _curItemId = await _ledMControl.AddEmptyLayerItem(curLayer, _ledMControl.LedOnColor, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns], new System.Drawing.Point(0, 0), ItemDirection.North, ItemSpeed.Medium, MatrixSegment.Single);
                    _ledMControl.ActiveItem = _curItemId;
                }


                // Both message list boxes share MyMessages and start on the first message.
                ListBoxMessage.ItemsSource = MyMessages;
                ListBoxMessage.SelectedIndex = 0;
                ListBoxControlMessage.ItemsSource = MyMessages;
                ListBoxControlMessage.SelectedIndex = 0;
                updateImages();
                workSpaceLocation.Text = "File: " + ws2.fileName;
            }
            catch (Exception eMessage) {
                popupMessageTimer(eMessage.Message, POPUPMESSAGE.timeLong, false);
            }
            // From here on, whether or not loading succeeded, the canvas is emptied and an empty
            // item is placed on a new layer 0. A temporary frame built from it is appended, imaged
            // and selected, then removed again before the first loaded frame is shown.
            List<LedMatrixItem> itemsL = new List<LedMatrixItem>();
            _ledMControl.LoadListItems(itemsL);


            myLayer nLayer = new myLayer {
                LayerID = 0,
                isVisible = true,
            };

            _curItemId = await _ledMControl.AddEmptyLayerItem(nLayer.LayerID, _ledMControl.LedOnColor, new bool[_ledMControl.NbLedRows, _ledMControl.NbLedColumns], new System.Drawing.Point(0, 0), ItemDirection.North, ItemSpeed.Medium, MatrixSegment.Single);
            _ledMControl.ActiveItem = _curItemId;

            nLayer.ledControlImage = await _ledMControl.BuildGroupImage(0, 0, curLayer);

            // FrameID is the next position in the frame list (Count + 1), so FrameID - 1 below is
            // the new frame's index: with 3 loaded frames, it gets ID 4 and index 3.
            myFrame newFrame = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns) {
                FrameID = listBoxFrames.Items.Count + 1,
                ledControlImage = await _ledMControl.BuildFrameImage(),
                items = _ledMControl.Items()
            };

            newFrame.layers.Add(nLayer);
            newFrame.items = new List<LedMatrixItem>(_ledMControl.Items());
            MyFrames.Add(newFrame);
            listBoxFrames.ItemsSource = MyFrames;
            listBoxLayers.ItemsSource = null;
            listBoxLayers.ItemsSource = MyFrames[MyFrames.Count - 1].layers;
            listBoxFrames.SelectedIndex = newFrame.FrameID - 1;
            prevSelectedFrame = listBoxFrames.SelectedIndex;
            listBoxLayers.SelectedIndex = nLayer.LayerID;
            curLayer = nLayer.LayerID;

            _ledMControl.Invalidate();
            _ledMControl.Refresh();
            MyFrames[MyFrames.Count - 1].ledControlImage = await _ledMControl.BuildFrameImage();

            updateImages();
            drawingTipsLabel.Text = "";
            listBoxFrames.SelectedIndex = newFrame.FrameID - 1;
            // The temporary frame is the last one in the list, so removing at Count - 1 drops
            // exactly that frame.
            MyFrames.RemoveAt(MyFrames.Count - 1);
            // Show the workspace's first frame, as a click on it does; the canvas holds only the
            // removed temporary frame, so nothing is stored back.
            if (MyFrames.Count > 0) {
                listBoxFrames.SelectedIndex = 0;
                changeSelectedFrame(true);
            }

            framesTabControl.SelectedIndex = 0;
        }

        private void Change_workspace(object sender, RoutedEventArgs e) {
            // Size changes are offered only for the SD_only and BT_localControl software types,
            // and other types ignore the command.
            if (Software_Type == softType.SD_only || Software_Type == softType.BT_localControl) {
                // The old dialog object is kept so that a cancelled choice can restore it as
                // windowVMSSize.
                WindowVMSSize previousSize = windowVMSSize;
                windowVMSSize = new WindowVMSSize(Software_Type);
                windowVMSSize.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                windowVMSSize.ShowDialog();
                // No size chosen keeps the size in use (and the save prompt on closing).
                if (windowVMSSize.windowsTitle == "None") { windowVMSSize = previousSize; return; }
                setVMSSizeTitle(windowVMSSize);
                initialiseReso(windowVMSSize.sizeRow, windowVMSSize.sizeCol);
                // As in Loaded: the radar table and the workspace file type follow the size, and
                // the symbol list shows the symbols of the new width.
                radarscreensize = (pixelRow == 32 && pixelCol == 56) ? 1 : 0;
                // The extension follows radarscreensize: 32x56 pixels gives 1 and Default.VMSF2,
                // and any other size gives 0 and Default.VMSF1.
                string sizeFileName = (radarscreensize == 1) ? "Default.VMSF2" : "Default.VMSF1";
                // The workspace is replaced only when the extension differs, for example with a
                // .VMSF1 file open after switching to 32x56; a size change that keeps the
                // extension keeps the current frames and messages.
                if (Path.GetExtension(VMSFilePath) != Path.GetExtension(sizeFileName)) {
                    ws2.fileName = sizeFileName;
                    VMSFilePath = deafaultWorkspace + "\\" + sizeFileName;
                    workSpaceLocation.Text = "File: " + ws2.fileName;
                    // The old size's frames and messages do not fit: open the new size's
                    // workspace as Open does, or start empty while it does not exist yet.
                    MyFrames.Clear();
                    MyMessages.Clear();
                    _ledMControl.ClearAllItems();
                    // loadVMSFile is async void, so sortAndLoadSymbolFiles below runs while the
                    // file may still be loading.
                    loadVMSFile(VMSFilePath);
                }
                sortAndLoadSymbolFiles(symbolsDirPath);
            }
        }

        private void saveFile_Click(object sender, RoutedEventArgs e) {
            // Yes (Save) writes to the current VMSFilePath, No (Save As) first asks for a new
            // path, and closing the box does neither.
            var result = CustomMessageBox.ShowYesNo("Save or Save As", "Saving File", "Save", "Save As");
            if (result == MessageBoxResult.Yes) {
                saveVMSFile(VMSFilePath);
            }
            if (result == MessageBoxResult.No) {
                SaveFileDialog dlg = new SaveFileDialog();
                // The filter offers only the extension that matches the pixel size; for any other
                // size, no filter is set.
                if (pixelRow == 28 && pixelCol == 48) {
                    dlg.Filter = "VMS-A file (*.VMSF1)|*.VMSF1";
                }
                else if (pixelRow == 32 && pixelCol == 56) {
                    dlg.Filter = "VMS-A+ file (*.VMSF2)|*.VMSF2";
                }
                dlg.InitialDirectory = workSpacePath;
                if (dlg.ShowDialog() == true) {
                    ws2.fileName = dlg.SafeFileName;
                    VMSFilePath = dlg.FileName;
                    // saveVMSFile is not awaited, so workSpacePath is updated while the save may
                    // still be running.
                    saveVMSFile(VMSFilePath);
                    workSpacePath = Path.GetDirectoryName(dlg.FileName);

                }
            }
        }

        private async void loadFile_Click(object sender, RoutedEventArgs e) {
            // The save offer appears only when both messages and frames exist.
            if (MyMessages.Count > 0 && MyFrames.Count > 0) {
                var result = CustomMessageBox.ShowYesNo("Save Before Loading", "Loading File", "Save", "Do Not Save");
                if (result == MessageBoxResult.Yes) {
                    // The load clears the collections the save is writing, so it waits for the save.
                    await saveVMSFile(VMSFilePath);
                }
            }
            OpenFileDialog dlg = new OpenFileDialog();

            if (pixelRow == 28 && pixelCol == 48) {
                dlg.Filter = "VMS-A file (*.VMSF1)|*.VMSF1";
            }
            else if (pixelRow == 32 && pixelCol == 56) {
                dlg.Filter = "VMS-A+ file (*.VMSF2)|*.VMSF2";
            }
            dlg.InitialDirectory = workSpacePath;
            if (dlg.ShowDialog() == true) {
                // ws2.fileName is set before loading, and loadVMSFile copies it onto the
                // deserialized workspace.
                ws2.fileName = dlg.SafeFileName;
                VMSFilePath = dlg.FileName;
                // loadVMSFile is async void and not awaited, so workSpacePath is set right after
                // the load starts.
                loadVMSFile(VMSFilePath);
                workSpacePath = Path.GetDirectoryName(dlg.FileName);

            }
        }
    }
}
