/*
 * Converts sign messages between the editor's frame model and a binary layout of one 1024-byte
 * block per frame, and saves frame images as symbol bitmaps. Each block starts with an ASCII
 * header of fixed-width numbers and the description, and ends with the LED colours packed two per
 * byte in 4x4 tiles. messageToByteArray and frameImgToByteArray write that layout; getspeedframe
 * and loadMessagesFromWorkspace decode the same tile order back into pixels. Decoded frames are
 * redrawn into bitmaps, snapped by hue, saturation and brightness into six colour masks, and
 * deep-cloned into a message. The sign size comes from _ledMControl, while the readers size their
 * images and masks from myLedMatrixControl.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LedmatrixControl.VMSStudioClasses;
using Color = System.Drawing.Color;
using MessageBox = System.Windows.MessageBox;
using LedmatrixControl;
using System.Windows.Input;

// ReSharper disable All

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each frame is written into the block chosen by its FrameID, so FrameIDs are expected to
        /// run from 1 to frames.Count. The buffer size comes from the frame count, not from the
        /// IDs.
        /// </summary>
        public byte[] messageToByteArray(myMessage messageToBeWritten)
        {
            byte[] frmBuff = new byte[messageToBeWritten.frames.Count * 1024];
            try
            {
                foreach (myFrame frm in messageToBeWritten.frames)
                {
                    // FrameID 1 starts at offset 0 and FrameID 3 at offset 2048.
                    var frmStart = (frm.FrameID - 1) * 1024;
                    // Header layout in ASCII: message ID at 0-2, frame ID at 3-5, frame count at
                    // 6-8, frame time at 9-12, rows at 13-15, columns at 16-18 and the description
                    // from 19. The readers below take the frame time from offset 9 and 40
                    // description bytes from offset 19. D3 and D4 pad with zeros but never shorten
                    // a number, so 1000 would move every later field one place right.
                    byte[] frm_bytes = Encoding.ASCII.GetBytes(
                        messageToBeWritten.MessageID.ToString("D3") +
                        frm.FrameID.ToString("D3") +
                        messageToBeWritten.frames.Count.ToString("D3") +
                        frm.FrameTime.ToString("D4") +
                        _ledMControl.NbLedRows.ToString("D3") +
                        _ledMControl.NbLedColumns.ToString("D3") +
                        messageToBeWritten.Description);
                    Array.Copy(frm_bytes, 0, frmBuff, frmStart, frm_bytes.Length);
                    byte[] ledValues = frameImgToByteArray(frm.FrameLedOn, _ledMControl.NbLedRows, _ledMControl.NbLedColumns);
                    // The LED data is placed so that it ends exactly at the end of the block. For
                    // 32 rows by 56 columns that is 896 bytes from offset 128; for 28 by 48 it is
                    // 672 bytes from offset 352. A description long enough to reach that start has
                    // its tail overwritten by LED bytes.
                    Array.Copy(ledValues, 0, frmBuff, 1024 - (_ledMControl.NbLedRows * _ledMControl.NbLedColumns / 2) + frmStart, ledValues.Length);
                }

            }
            catch { }
            // Any exception, for example from a FrameID outside 1..Count, ends the loop silently.
            // The buffer then holds only the blocks written before it, and the rest of its bytes
            // stay zero.
            return frmBuff;
        }

        /// <summary>
        /// Returns rows*cols/2 bytes. Each LED becomes a 4-bit colour code, and two horizontally
        /// adjacent LEDs share a byte, with the left one in the high nibble. frameLedOn is indexed
        /// [column, row], and only whole 4x4 tiles are packed, so rows and cols are expected to be
        /// multiples of 4.
        /// </summary>
        public byte[] frameImgToByteArray(Color[,] frameLedOn, int rows, int cols)
        {
            // Row-major scratch buffer holding one code per LED at index col + row*cols.
            byte[] newframeleds = new byte[frameLedOn.Length];

            for (var col = 0; col < cols; col++)
            {
                for (var row = 0; row < rows; row++)

                {

                    var ledColor = frameLedOn[col, row];
                    var frameInByte = 0;
                    // Color.Name returns the known-colour name for named colours and the ARGB hex
                    // text otherwise, so both spellings are matched. The codes are black 0, red 1,
                    // green 2 (two shades), blue 3, orange 4 and white 5; any other colour stays
                    // 0.
                    if (ledColor.Name == "ff000000" || ledColor.Name == "Black") frameInByte = 0;
                    if (ledColor.Name == "ffff0000" || ledColor.Name == "Red") frameInByte = 1;
                    if (ledColor.Name == "ff25d325" || ledColor.Name == "ff008000" || ledColor.Name == "Green") frameInByte = 2;
                    if (ledColor.Name == "ff0000ff" || ledColor.Name == "Blue") frameInByte = 3;
                    if (ledColor.Name == "ffffa500" || ledColor.Name == "Orange") frameInByte = 4;
                    if (ledColor.Name == "ffffffff" || ledColor.Name == "White") frameInByte = 5;


                    newframeleds[col + (row * cols)] = (byte)frameInByte;


                }
            }

            var lnt = 0;
            var colc = 0;
            // Output runs band by band (4 rows per band), and within a band tile by tile (4
            // columns per tile), with 8 bytes per tile: two for each of the tile's 4 rows. For
            // 32x56 that is 8 bands x 14 tiles x 8 = 896 bytes.
            var packedLeds = new byte[rows * cols / 2];



            // colc is the scratch index of the current band's first LED; it moves 4*cols further
            // after each band.
            for (byte row = 0; row < rows / 4; row++)
            {
                for (byte col = 0; col < cols / 4; col++)
                {


                    // Worked example: tile col 1 in band 0 starts at scratch index 4, so this byte
                    // packs the LEDs at columns 4 and 5 of row 0, and the next byte packs columns
                    // 6 and 7. Each following pair of bytes steps one row down by adding cols.
                    packedLeds[lnt] = (byte)(newframeleds[colc + col * 4] << 4 | newframeleds[colc + col * 4 + 1]);
                    lnt++;
                    packedLeds[lnt] = (byte)(newframeleds[colc + 2 + col * 4] << 4 | newframeleds[colc + 2 + col * 4 + 1]);
                    lnt++;

                    packedLeds[lnt] = (byte)(newframeleds[colc + cols + col * 4] << 4 | newframeleds[colc + cols + col * 4 + 1]);
                    lnt++;
                    packedLeds[lnt] = (byte)(newframeleds[colc + cols + 2 + col * 4] << 4 | newframeleds[colc + cols + 2 + col * 4 + 1]);
                    lnt++;

                    packedLeds[lnt] = (byte)(newframeleds[colc + cols * 2 + col * 4] << 4 | newframeleds[colc + cols * 2 + col * 4 + 1]);
                    lnt++;
                    packedLeds[lnt] = (byte)(newframeleds[colc + cols * 2 + 2 + col * 4] << 4 | newframeleds[colc + cols * 2 + 2 + col * 4 + 1]);
                    lnt++;

                    packedLeds[lnt] = (byte)(newframeleds[colc + cols * 3 + col * 4] << 4 | newframeleds[colc + cols * 3 + col * 4 + 1]);
                    lnt++;
                    packedLeds[lnt] = (byte)(newframeleds[colc + cols * 3 + 2 + col * 4] << 4 | newframeleds[colc + cols * 3 + 2 + col * 4 + 1]);
                    lnt++;

                }

                colc = colc + 4 * cols;

            }



            return packedLeds;
        }


        /// <summary>
        /// Saves the selected frame as a symbol image. The frame's image is turned into per-LED
        /// colours through imgToFrame and a deep clone, and the user is asked to confirm. The LEDs
        /// are then drawn one pixel each into a columns x rows bitmap, which is written as a JPEG
        /// and added to mySymbols. Nothing happens when there are no frames or no valid selection.
        /// </summary>
        private void saveToSymbol_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MyFrames.Count > 0)
            {
                if (listBoxFrames.SelectedIndex >= 0 && listBoxFrames.SelectedIndex < MyFrames.Count)
                {
                    // The clone is taken before the prompt, so it is built even when the user
                    // answers No.
                    myFrame selectedFrame = (myFrame)MainWindow.DeepClone(imgToFrame(MyFrames[listBoxFrames.SelectedIndex].ledControlImage));
                    try
                    {
                        MessageBoxResult createSymbol = WPFCustomMessageBox.CustomMessageBox.ShowYesNo
                        ("   Create this frame as a symbol? which can be reuse. \n Note: The symbols can be selected from the above symbol tab.",
                        "Create Symbol", "Yes", "No");

                        if (createSymbol == System.Windows.MessageBoxResult.Yes)
                        {

                            // Disposed at the end of this block; mySymbols keeps its own Bitmap
                            // copy.
                            using var bmp = new System.Drawing.Bitmap(_ledMControl.NbLedColumns, _ledMControl.NbLedRows);


                            Graphics g = Graphics.FromImage(bmp);
                            for (int x1 = 0; x1 < _ledMControl.NbLedColumns; x1++)
                            {
                                for (int y1 = 0; y1 < _ledMControl.NbLedRows; y1++)
                                {
                                    // FrameLedOn is indexed [column, row], which matches x1 and y1
                                    // here.
                                    using (var pen = new Pen(selectedFrame.FrameLedOn[x1, y1])) g.DrawRectangle(pen, x1, y1, 1, 1);
                                }
                            }
                            g.DrawImage(bmp, 0, 0);
                            g.Dispose();
                            // The file name is the first free number from the symbol count on,
                            // as the folder also keeps the symbols of the other sign width. The
                            // first symbol is 000.jpg.
                            int symbolNumber = mySymbols.Count;
                            while (File.Exists(symbolsDirPath + "\\" + symbolNumber.ToString("D3") + ".jpg")) symbolNumber++;
                            string symbolPath = symbolsDirPath + "\\" + symbolNumber.ToString("D3") + ".jpg";
                            bmp.Save(symbolPath);


                            // A copy of the bitmap is kept in memory, separate from the saved
                            // file, with the file's path for deleting it.
                            mySymbol mss = new mySymbol() { Bitmap = new Bitmap(bmp), name = symbolPath };
                            mySymbols.Add(mss);


                        }
                    }
                    catch (Exception s)
                    {
                        // Errors from drawing, the file checks or saving are shown only in a
                        // popup. A failed save leaves mySymbols unchanged, because the symbol is
                        // added after the save.
                        popupMessageTimer("symbols dir failed" + s.Message, POPUPMESSAGE.timeMedium, false);
                    }
                }
            }
        }

        /// <summary>
        /// Writes an image into the workspace's Symbols folder, creating the folder on first use,
        /// and names it with the next value of the shared frameSymbolsCount counter. The counter is
        /// raised before naming, so a count of 4 writes 00005.jpg. It is raised even if the save
        /// then throws.
        /// </summary>
        private void saveImportMessagesToSymbols(Bitmap img)
        {
            frameSymbolsCount += 1;
            framesSymbolPath = workSpacePath + "\\Symbols";
            if (!(Directory.Exists(framesSymbolPath)))
            {
                Directory.CreateDirectory(framesSymbolPath);
            }
            img.Save(framesSymbolPath + "\\" + frameSymbolsCount.ToString("D5") + ".jpg");
        }


        /// <summary>
        /// Builds a one-frame message from the stored radar tables for the given speed. speed is
        /// the first index into those tables; where they hold no data the frame is blank.
        /// </summary>
        private myMessage getspeedframe( int speed)
        {
            // ledCol and ledRow are the control's size, used for the final image and the masks;
            // rowss and colss are the sign's size, used to decode the block.
            var ledCol = myLedMatrixControl.NbLedColumns;
            var ledRow = myLedMatrixControl.NbLedRows;

            var rowss = _ledMControl.NbLedRows;
            var colss = _ledMControl.NbLedColumns;
            Byte[] dataframe = new Byte[1024];
            // Only a 32 x 56 sign reads from RadarframePlussize; every other size reads from
            // RadarframeSTsize.
            bool isStandardMatrix = false;
            if (_ledMControl.NbLedRows == 32 && _ledMControl.NbLedColumns == 56)
                isStandardMatrix = true;


            // Fills a single 1024-byte block, so the decode loop below runs exactly once.
            for (int count = 0; count < 1024; count++)
            {
                if (isStandardMatrix)
                    dataframe[count] = Radarframes.frameByte(radarframes.RadarframePlussize, speed, count);
                else
                    dataframe[count] = Radarframes.frameByte(radarframes.RadarframeSTsize, speed, count);
            }


            // The message ID is fixed at 25.
            var nMessage = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns) { MessageID = 25 };



            var description = new byte[40];
            // The description is the 40 bytes from offset 19 with NUL padding removed, which is
            // where messageToByteArray writes it.
            Array.Copy(dataframe, 19, description, 0, description.Length);
            nMessage.Description = Encoding.UTF8.GetString(description).Replace("\0", "");
            // For 32x56 this gives 896 LED bytes starting at offset 128, and 112 bytes per 4-row
            // band.
            var ledvalacountperframe = (rowss * colss) / 2;
            var startledvalacount = 1024 - ledvalacountperframe;
            var matrixrowval = colss * 2;

            for (int d = 0; d < dataframe.Length / 1024; d++)
            {


                var framebytes = new Byte[ledvalacountperframe];
                var frametime = new Byte[4];
                var ledonfromframebuffer = new Byte[colss, rowss];

                Array.Copy(dataframe, startledvalacount + (1024 * d), framebytes, 0, framebytes.Length);
                Array.Copy(dataframe, 9 + (1024 * d), frametime, 0, frametime.Length);

                var count = 0;
                foreach (Byte b in framebytes)
                {
                    // Reverses the tile packing: count / (2*cols) gives the band, the remainder /
                    // 8 gives the tile, that tile's remainder / 2 gives the row in the tile, and
                    // its parity picks the left or right pair. With 56 columns, count 9 gives band
                    // 0, tile 1, row 0 and the right pair, so its nibbles land at columns 6 and 7
                    // of row 0.
                    var ycoordinate = (count / matrixrowval);
                    var leftover = (count - ycoordinate * matrixrowval);

                    var xfilledvalue = leftover / 8;
                    var xrelativeFrame = leftover - (xfilledvalue * 8);
                    var xValueFrame = xrelativeFrame / 2;
                    var xValuerem = xrelativeFrame - (xValueFrame * 2);

                    // ledonfromframebuffer is indexed [column, row], and the high nibble belongs
                    // to the left LED.
                    ledonfromframebuffer[(xfilledvalue * 4) + (xValuerem * 2), (ycoordinate * 4) + (xValueFrame)] = (Byte)((b & 0xF0) >> 4);
                    ledonfromframebuffer[(xfilledvalue * 4) + (xValuerem * 2) + 1, (ycoordinate * 4) + (xValueFrame)] = (Byte)((b & 0x0F));
                    count += 1;


                }




                // This bitmap has the sign's size, while the centring offsets below come from the
                // control's size. Pixels that would fall outside the bitmap are skipped by the
                // bounds check.
                var msgimg = new Bitmap(colss, rowss);
                var msgimgled = new Color[ledCol, ledRow];

                var rowstart = (ledRow - rowss) / 2;
                var colstart = (ledCol - colss) / 2;
                for (int x = 0; x < colss; x++)
                {
                    for (int y = 0; y < rowss; y++)
                    {
                        Color imgcolor;
                        imgcolor = new Color();
                        // Turns codes 0-5 back into colours; codes 6-15 fall back to black.
                        if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 5)
                            imgcolor = Color.White;
                        else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 3)
                            imgcolor = Color.Blue;
                        else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 0)
                            imgcolor = Color.Black;
                        else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 4)
                            imgcolor = Color.Orange;
                        else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 1)
                            imgcolor = Color.Red;
                        else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 2)
                            imgcolor = Color.Green;
                        else imgcolor = Color.Black;

                        int xx = x + colstart;
                        int yy = y + rowstart;
                        if (xx >= 0 && yy >= 0 && xx < msgimg.Width && yy < msgimg.Height)
                        {
                            msgimg.SetPixel(xx, yy, imgcolor);
                        }

                    }
                }
                // When the control is wider than the sign, the image is scaled up to the control
                // size with smoothing. The loop below snaps every pixel back to one of six
                // colours, so blended edge pixels become solid LEDs.
                if (ledCol > colss)
                {
                    var outPutimg = new Bitmap(ledCol, ledRow);
                    Graphics graph = Graphics.FromImage(outPutimg);
                    graph.InterpolationMode = InterpolationMode.High;
                    graph.CompositingQuality = CompositingQuality.HighQuality;
                    graph.SmoothingMode = SmoothingMode.AntiAlias;

                    graph.DrawImage(msgimg, new Rectangle(0, 0, ledCol, ledRow));
                    graph.Dispose();
                    msgimg.Dispose();

                    msgimg = outPutimg;
                }


                var nFrameLayer = new myLayer();
                nFrameLayer.LayerID = 0;
                nFrameLayer.isVisible = true;
                nFrameLayer.ledControlImage = msgimg;



                // One on/off mask per colour, indexed [row, column] at the control size and placed
                // on layer 0. The loop below marks each pixel in exactly one mask.
                var redOn = new LedMatrixItem(6, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Red, isVisible = true };
                var blueOn = new LedMatrixItem(1, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Blue, isVisible = true };
                var orngOn = new LedMatrixItem(2, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Orange, isVisible = true };
                var grnOn = new LedMatrixItem(3, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Green, isVisible = true };

                var WhiteOn = new LedMatrixItem(4, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.White, isVisible = true };
                var blackOn = new LedMatrixItem(5, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Black, isVisible = true };


                for (int x = 0; x < ledCol; x++)
                {
                    for (int y = 0; y < ledRow; y++)
                    {
                        var px = msgimg.GetPixel(x, y);
                        var hue = px.GetHue();
                        var BGsat = px.GetSaturation();
                        var BGBrite = px.GetBrightness();
                        Color e = Color.Black;

                        // Brightness and saturation are HSL values from 0 to 1. Example:
                        // Color.Green (0,128,0) has brightness about 0.251 and saturation 1, so it
                        // fails the white test and, just above 0.25, the black test, and its hue
                        // of 120 marks it green. Color.Black has saturation 0 and brightness 0 and
                        // is caught by the second black test.
                        if (BGBrite > 0.65 || ((BGsat < 0.2 && BGBrite > 0.7)) || (BGsat == 0 && BGBrite > 65))
                        {
                            WhiteOn.LedOnArray[y, x] = true;
                            e = Color.White;
                        }
                        else if ((BGBrite < 0.25 && BGBrite > 0) || (BGsat == 0 && BGBrite < 66) || ((BGsat < 0.3 && BGBrite < 0.7 && BGBrite > 0.01)))
                        {
                            blackOn.LedOnArray[y, x] = true;
                            e = Color.Black;
                        }
                        else
                        {
                            // The hue ranges are checked in sequence without else; they do not
                            // overlap, so a fractional hue such as 9.5 sets only the red mask.
                            if ((hue < 10 && hue > -1) || hue > 300)
                            {
                                redOn.LedOnArray[y, x] = true;
                                e = Color.Red;
                            }
                            if ((hue < 75 && hue >= 10))
                            {
                                orngOn.LedOnArray[y, x] = true;
                                e = Color.Orange;
                            }
                            if ((hue < 155 && hue >= 75))
                            {
                                grnOn.LedOnArray[y, x] = true;
                                e = Color.Green;
                            }
                            if ((hue <= 300 && hue >= 155))
                            {
                                blueOn.LedOnArray[y, x] = true;
                                e = Color.Blue;
                            }

                        }

                        msgimgled[x, y] = e;
                        msgimg.SetPixel(x, y, e);
                    }
                }



                // Background item on layer 1 with an all-off mask.
                var back = new LedMatrixItem(0, 1, new bool[ledRow, ledCol], 0) { itemColor = Color.Red, isVisible = true };

                // The frame time is the four ASCII digits at offset 9, so "0005" gives 5. Text
                // that is not a number gives 1.
                int frametim = 0;
                try
                {
                    frametim = Int32.Parse(Encoding.UTF8.GetString(frametime));
                }
                catch { frametim = 1; };

                var newmsgframe = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                { FrameID = d + 1, FrameTime = frametim, ledControlImage = msgimg, FrameLedOn = msgimgled };

                var nBackLayer = new myLayer();
                nBackLayer.LayerID = 1;
                nBackLayer.isVisible = true;



                newmsgframe.items.Add(back);
                newmsgframe.items.Add(orngOn);
                newmsgframe.items.Add(redOn);
                newmsgframe.items.Add(grnOn);
                newmsgframe.items.Add(blueOn);
                newmsgframe.items.Add(blackOn);
                newmsgframe.items.Add(WhiteOn);



                newmsgframe.layers.Add(nFrameLayer);
                newmsgframe.layers.Add(nBackLayer);

                // A deep clone is stored, so later changes to newmsgframe do not reach the
                // message. MessageImage is taken from the last frame built.
                nMessage.frames.Add((myFrame)MainWindow.DeepClone(newmsgframe));
                nMessage.MessageImage = newmsgframe.FrameImage;
                // Stops after the frame with d = 256 has been added, so a message holds at most
                // 257 frames.
                if (d > 255)
                    break;



            }
            return nMessage;
        }

        /// <summary>
        /// Loads every .vms and .vms2 file in the top level of the workspace into a new import
        /// list. An error anywhere ends the load and is shown in the popup.
        /// </summary>
        public async void loadMessagesFromWorkspace(string _workSpacePath)
        {
            // Any exception, including one thrown inside the background task (such as from a file
            // shorter than 59 bytes), reaches the catch below through the await and ends the whole
            // load. Messages already added stay in the list.
            try
            {
                int messageCount = 0;
                var ledCol = myLedMatrixControl.NbLedColumns;
                var ledRow = myLedMatrixControl.NbLedRows;
                // Captured on the UI thread before Task.Run, so the background loop can pass list
                // updates back to that thread.
                var uiContext = SynchronizationContext.Current;
                // The list is rebound to a fresh collection before loading, so earlier imports are
                // dropped.
                ListBoxImportFiles.ItemsSource = null;
                importMessages = new ObservableCollection<myMessage>();
                ListBoxImportFiles.ItemsSource = importMessages;
                popupMessageOnOff("Loading... Please Wait.", true);
                await Task.Run(() =>
                {


                    // EndsWith is case-sensitive here, so a file named X.VMS is skipped. Files are
                    // loaded in the order Directory.GetFiles returns them.
                    foreach (string imprtmsgfile in Directory.GetFiles(_workSpacePath, "*.*",
                                     SearchOption.TopDirectoryOnly).Where(s => s.EndsWith(".vms") || s.EndsWith(".vms2")))
                    {
                        int rows = _ledMControl.NbLedRows;
                        int cols = _ledMControl.NbLedColumns;
                        // The extension alone fixes the sign size: .vms means 28 x 48 and .vms2
                        // means 32 x 56, whatever the control's size. The filter above lets only
                        // these two extensions through, so the control-based defaults are always
                        // replaced.
                        if (Path.GetExtension(imprtmsgfile) == ".vms")
                        {
                            rows = 28;
                            cols = 48;
                        }
                        if (Path.GetExtension(imprtmsgfile) == ".vms2")
                        {
                            rows = 32;
                            cols = 56;
                        }

                        messageCount++;
                        // Messages get IDs 1, 2, 3 and so on in load order, and each is built for
                        // the current control's size.
                        var nMessage = new myMessage(_ledMControl.NbLedRows, _ledMControl.NbLedColumns) { MessageID = messageCount };
                        Byte[] buffer = File.ReadAllBytes(imprtmsgfile);

                        var description = new byte[40];
                        // The 40 description bytes at offset 19 have their NUL padding stripped.
                        Array.Copy(buffer, 19, description, 0, description.Length);
                        nMessage.Description = Encoding.UTF8.GetString(description).Replace("\0", "");
                        var ledvalacountperframe = (rows * cols) / 2;
                        var startledvalacount = 1024 - ledvalacountperframe;
                        var matrixrowval = cols * 2;

                        // Each whole 1024-byte block is one frame; trailing bytes that don't fill
                        // a block are ignored.
                        for (int d = 0; d < buffer.Length / 1024; d++)
                        {


                            var framebytes = new Byte[ledvalacountperframe];
                            var frametime = new Byte[4];
                            var ledonfromframebuffer = new Byte[cols, rows];

                            // LED bytes sit at the end of each block: 672 bytes from offset 352
                            // for .vms, and 896 from offset 128 for .vms2.
                            Array.Copy(buffer, startledvalacount + (1024 * d), framebytes, 0, framebytes.Length);
                            Array.Copy(buffer, 9 + (1024 * d), frametime, 0, frametime.Length);

                            var count = 0;
                            foreach (Byte b in framebytes)
                            {
                                // The same tile decoding as in getspeedframe, with cols taken from
                                // the file type.
                                var ycoordinate = (count / matrixrowval);
                                var leftover = (count - ycoordinate * matrixrowval);

                                var xfilledvalue = leftover / 8;
                                var xrelativeFrame = leftover - (xfilledvalue * 8);
                                var xValueFrame = xrelativeFrame / 2;
                                var xValuerem = xrelativeFrame - (xValueFrame * 2);

                                ledonfromframebuffer[(xfilledvalue * 4) + (xValuerem * 2), (ycoordinate * 4) + (xValueFrame)] = (Byte)((b & 0xF0) >> 4);
                                ledonfromframebuffer[(xfilledvalue * 4) + (xValuerem * 2) + 1, (ycoordinate * 4) + (xValueFrame)] = (Byte)((b & 0x0F));
                                count += 1;


                            }




                            // Control-sized, as the centring offsets below are meant for the control.
                            var msgimg = new Bitmap(ledCol, ledRow);
                            var msgimgled = new Color[ledCol, ledRow];

                            // Example: a .vms file on a 32 x 56 control gets rowstart 2 and
                            // colstart 4, so its 28 x 48 picture sits centred. The border pixels
                            // are never set, and the colour loop below classifies them as black.
                            var rowstart = (ledRow - rows) / 2;
                            var colstart = (ledCol - cols) / 2;
                            for (int x = 0; x < cols; x++)
                            {
                                for (int y = 0; y < rows; y++)
                                {
                                    Color imgcolor;
                                    imgcolor = new Color();
                                    if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 5)
                                        imgcolor = Color.White;
                                    else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 3)
                                        imgcolor = Color.Blue;
                                    else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 0)
                                        imgcolor = Color.Black;
                                    else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 4)
                                        imgcolor = Color.Orange;
                                    else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 1)
                                        imgcolor = Color.Red;
                                    else if (Convert.ToInt32(ledonfromframebuffer[x, y]) == 2)
                                        imgcolor = Color.Green;
                                    else imgcolor = Color.Black;

                                    int xx = x + colstart;
                                    int yy = y + rowstart;
                                    if (xx >= 0 && yy >= 0 && xx < msgimg.Width && yy < msgimg.Height)
                                    {
                                        msgimg.SetPixel(xx, yy, imgcolor);
                                    }

                                }
                            }
                            // msgimg already has the control's size here, so this redraws it with
                            // smoothing onto a new bitmap of the same size before the colours are
                            // snapped.
                            if (ledCol > cols)
                            {
                                var outPutimg = new Bitmap(ledCol, ledRow);
                                Graphics graph = Graphics.FromImage(outPutimg);
                                graph.InterpolationMode = InterpolationMode.High;
                                graph.CompositingQuality = CompositingQuality.HighQuality;
                                graph.SmoothingMode = SmoothingMode.AntiAlias;

                                graph.DrawImage(msgimg, new Rectangle(0, 0, ledCol, ledRow));
                                graph.Dispose();
                                msgimg.Dispose();

                                msgimg = outPutimg;
                            }


                            var nFrameLayer = new myLayer();
                            nFrameLayer.LayerID = 0;
                            nFrameLayer.isVisible = true;
                            nFrameLayer.ledControlImage = msgimg;



                            var redOn = new LedMatrixItem(6, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Red, isVisible = true };
                            var blueOn = new LedMatrixItem(1, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Blue, isVisible = true };
                            var orngOn = new LedMatrixItem(2, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Orange, isVisible = true };
                            var grnOn = new LedMatrixItem(3, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Green, isVisible = true };

                            var WhiteOn = new LedMatrixItem(4, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.White, isVisible = true };
                            var blackOn = new LedMatrixItem(5, nFrameLayer.LayerID, new bool[ledRow, ledCol], 0) { itemColor = Color.Black, isVisible = true };


                            // Snaps each pixel to one of six colours and marks it in one mask.
                            // Brightness above 0.65 is white, dark or weakly saturated pixels are
                            // black, and the rest go by hue: red below 10 or above 300, orange
                            // 10-75, green 75-155, blue 155-300.
                            for (int x = 0; x < ledCol; x++)
                            {
                                for (int y = 0; y < ledRow; y++)
                                {
                                    var px = msgimg.GetPixel(x, y);
                                    var hue = px.GetHue();
                                    var BGsat = px.GetSaturation();
                                    var BGBrite = px.GetBrightness();
                                    Color e = Color.Black;

                                    if (BGBrite > 0.65 || ((BGsat < 0.2 && BGBrite > 0.7)) || (BGsat == 0 && BGBrite > 65))
                                    {
                                        WhiteOn.LedOnArray[y, x] = true;
                                        e = Color.White;
                                    }
                                    else if ((BGBrite < 0.25 && BGBrite > 0) || (BGsat == 0 && BGBrite < 66) || ((BGsat < 0.3 && BGBrite < 0.7 && BGBrite > 0.01)))
                                    {
                                        blackOn.LedOnArray[y, x] = true;
                                        e = Color.Black;
                                    }
                                    else
                                    {
                                        if ((hue < 10 && hue > -1) || hue > 300)
                                        {
                                            redOn.LedOnArray[y, x] = true;
                                            e = Color.Red;
                                        }
                                        if ((hue < 75 && hue >= 10))
                                        {
                                            orngOn.LedOnArray[y, x] = true;
                                            e = Color.Orange;
                                        }
                                        if ((hue < 155 && hue >= 75))
                                        {
                                            grnOn.LedOnArray[y, x] = true;
                                            e = Color.Green;
                                        }
                                        if ((hue <= 300 && hue >= 155))
                                        {
                                            blueOn.LedOnArray[y, x] = true;
                                            e = Color.Blue;
                                        }

                                    }

                                    msgimgled[x, y] = e;
                                    msgimg.SetPixel(x, y, e);
                                }
                            }



                            // Background item on layer 1 with an all-off mask; it is the first
                            // item added to the frame.
                            var back = new LedMatrixItem(0, 1, new bool[ledRow, ledCol], 0) { itemColor = Color.Red, isVisible = true };

                            int frametim = 0;
                            try
                            {
                                frametim = Int32.Parse(Encoding.UTF8.GetString(frametime));
                            }
                            catch { frametim = 1; };

                            // FrameID follows block order starting at 1, and FrameTime falls back
                            // to 1 when the four digits at offset 9 don't parse.
                            var newmsgframe = new myFrame(_ledMControl.NbLedRows, _ledMControl.NbLedColumns)
                            { FrameID = d + 1, FrameTime = frametim, ledControlImage = msgimg, FrameLedOn = msgimgled };

                            var nBackLayer = new myLayer();
                            nBackLayer.LayerID = 1;
                            nBackLayer.isVisible = true;



                            newmsgframe.items.Add(back);
                            newmsgframe.items.Add(orngOn);
                            newmsgframe.items.Add(redOn);
                            newmsgframe.items.Add(grnOn);
                            newmsgframe.items.Add(blueOn);
                            newmsgframe.items.Add(blackOn);
                            newmsgframe.items.Add(WhiteOn);



                            newmsgframe.layers.Add(nFrameLayer);
                            newmsgframe.layers.Add(nBackLayer);

                            // Stored as a deep clone, and the message image becomes the last
                            // frame's image.
                            nMessage.frames.Add((myFrame)MainWindow.DeepClone(newmsgframe));
                            nMessage.MessageImage = newmsgframe.FrameImage;
                            if (d > 255)
                                break;


                        }
                        // Frozen so that the UI thread can use an image built on the background
                        // thread; a null image is skipped.
                        if (nMessage.MessageImage != null)
                            nMessage.MessageImage.Freeze();
                        // Send blocks until the UI thread has added the message, because the
                        // ObservableCollection bound to the list box must be changed on the thread
                        // that owns it.
                        uiContext.Send(x => importMessages.Add(nMessage), null);

                    }
                });
                // Runs back on the UI thread after all files are done. It selects the last loaded
                // message, or sets the index to -1 (no selection) when nothing was loaded.
                popupMessageTimer("Loading Complete.", POPUPMESSAGE.timeShort, false);
                ListBoxImportFiles.SelectedIndex = ListBoxImportFiles.Items.Count - 1;

            }
            catch (Exception eMessage)
            {
                // Only the exception's message is shown, in a timed popup that replaces the
                // loading message.
                popupMessageTimer(eMessage.Message, POPUPMESSAGE.timeLong, false);
            }

        }


    }
}
