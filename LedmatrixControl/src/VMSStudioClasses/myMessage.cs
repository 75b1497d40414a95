using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using Color = System.Drawing.Color;
using ImageSource = System.Windows.Media.ImageSource;

namespace LedmatrixControl.VMSStudioClasses
{
    /// <summary>
    /// A sign message: a sequence of frames, with the sign's 1024-byte frame slot and the
    /// one-byte-per-LED Bluetooth frame as its wire forms.
    /// </summary>
    [Serializable]
    public class myMessage : INotifyPropertyChanged
    {
        private const int frameSlotSize = 1024;

        private readonly int m_rows;
        private readonly int m_cols;
        private int m_messageId;
        private string m_description;
        private bool m_isChecked;
        [NonSerialized] private ImageSource m_messageImage;

        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public myMessage(int rows, int cols)
        {
            m_rows = rows;
            m_cols = cols;
            frames = new ObservableCollection<myFrame>();
        }

        public ObservableCollection<myFrame> frames { get; set; }

        /// <summary>1-based message number; 0 until one is given.</summary>
        public int MessageID
        {
            get { return m_messageId; }
            set { m_messageId = value; onPropertyChanged("MessageID"); }
        }

        /// <summary>The thumbnail or current animation frame; not serialized.</summary>
        public ImageSource MessageImage
        {
            get { return m_messageImage; }
            set { m_messageImage = value; onPropertyChanged("MessageImage"); }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; onPropertyChanged("Description"); }
        }

        public bool ISCHECKED
        {
            get { return m_isChecked; }
            set { m_isChecked = value; onPropertyChanged("ISCHECKED"); }
        }

        /// <summary>
        /// The 1024-byte slot of a frame: the ASCII header (MessageID, FrameID, frame count,
        /// FrameTime, rows, columns, Description) and the packed LED codes at the slot's end.
        /// </summary>
        public byte[] getFrameData(int frameIndex)
        {
            var frm = frames[frameIndex];
            int cols = frm.FrameLedOn.GetLength(0);
            int rows = frm.FrameLedOn.GetLength(1);
            var slot = new byte[frameSlotSize];
            byte[] header = Encoding.ASCII.GetBytes(
                MessageID.ToString("D3") +
                frm.FrameID.ToString("D3") +
                frames.Count.ToString("D3") +
                frm.FrameTime.ToString("D4") +
                rows.ToString("D3") +
                cols.ToString("D3") +
                Description);
            Array.Copy(header, 0, slot, 0, header.Length);
            byte[] leds = packLedCodes(frm.FrameLedOn, rows, cols);
            Array.Copy(leds, 0, slot, frameSlotSize - leds.Length, leds.Length);
            return slot;
        }

        /// <summary>
        /// Decodes a frame slot as getFrameData writes it and stores the frame at frameIndex.
        /// The size comes from the slot's header, else from the message.
        /// </summary>
        public void addFrameFromFile(byte[] frameSlot, int frameIndex)
        {
            int rows, cols;
            if (!int.TryParse(Encoding.ASCII.GetString(frameSlot, 13, 3), out rows) ||
                !int.TryParse(Encoding.ASCII.GetString(frameSlot, 16, 3), out cols) ||
                rows < 1 || cols < 1 || rows * cols / 2 > frameSlotSize - 19)
            {
                rows = m_rows;
                cols = m_cols;
            }
            int frameTime;
            if (!int.TryParse(Encoding.ASCII.GetString(frameSlot, 9, 4), out frameTime)) frameTime = 1;

            var codes = new byte[cols, rows];
            int dataSize = rows * cols / 2;
            int bytesPerBand = cols * 2;
            for (int k = 0; k < dataSize; k++)
            {
                // Inverse of packLedCodes: a band of 4 rows holds cols*2 bytes, a 4x4 block 8 bytes,
                // and each byte a horizontal pair with the left LED in the high nibble.
                byte b = frameSlot[frameSlotSize - dataSize + k];
                int band = k / bytesPerBand;
                int block = (k % bytesPerBand) / 8;
                int inBlock = k % 8;
                int col = block * 4 + (inBlock % 2) * 2;
                int row = band * 4 + inBlock / 2;
                codes[col, row] = (byte)(b >> 4);
                codes[col + 1, row] = (byte)(b & 0x0F);
            }
            storeFrame(codes, rows, cols, frameIndex, frameTime, frameIndex + 1);
        }

        /// <summary>
        /// Stores at frameIndex a frame read over Bluetooth: one colour code per LED, row-major.
        /// </summary>
        public void addFrameFromData_Basic(byte[] ledCodes, int frameIndex, int frameTime, int frameId)
        {
            int rows = m_rows, cols = m_cols;
            if (rows * cols != ledCodes.Length)
            {
                // The receiving message may not know the sign; the two sign sizes differ in length.
                if (ledCodes.Length == 32 * 56) { rows = 32; cols = 56; }
                else if (ledCodes.Length == 28 * 48) { rows = 28; cols = 48; }
            }
            var codes = new byte[cols, rows];
            for (int row = 0; row < rows; row++)
                for (int col = 0; col < cols; col++)
                    if (col + row * cols < ledCodes.Length) codes[col, row] = ledCodes[col + row * cols];
            storeFrame(codes, rows, cols, frameIndex, frameTime, frameId);
        }

        /// <summary>
        /// Builds a frame from colour codes ([column, row]): its LED colours and image, and one
        /// item per lit colour in layer 0; replaces frames[frameIndex] or appends it.
        /// </summary>
        private void storeFrame(byte[,] codes, int rows, int cols, int frameIndex, int frameTime, int frameId)
        {
            var frame = new myFrame(rows, cols) { FrameID = frameId, FrameTime = frameTime };
            var layer = new myLayer { LayerID = 0, isVisible = true };
            var image = new Bitmap(cols, rows);
            var ledOn = new Color[cols, rows];
            var colourItems = new LedMatrixItem[6];
            for (int col = 0; col < cols; col++)
            {
                for (int row = 0; row < rows; row++)
                {
                    int code = codes[col, row] < colourItems.Length ? codes[col, row] : 0;
                    ledOn[col, row] = codeColor(code);
                    image.SetPixel(col, row, codeColor(code));
                    if (code == 0) continue;
                    if (colourItems[code] == null)
                    {
                        colourItems[code] = new LedMatrixItem(frame.items.Count, layer.LayerID, new bool[rows, cols])
                                            { itemColor = codeColor(code), isVisible = true };
                        frame.items.Add(colourItems[code]);
                    }
                    colourItems[code].LedOnArray[row, col] = true;
                }
            }
            if (frame.items.Count == 0)
                frame.items.Add(new LedMatrixItem(0, layer.LayerID, new bool[rows, cols]) { itemColor = Color.Red, isVisible = true });
            frame.FrameLedOn = ledOn;
            frame.ledControlImage = image;
            layer.ledControlImage = image;
            frame.layers.Add(layer);

            if (frameIndex < frames.Count) frames[frameIndex] = frame;
            else frames.Add(frame);
        }

        /// <summary>The colour code the encoders give by Color.Name; anything else is 0 (black).</summary>
        private static int colorCode(Color color)
        {
            switch (color.Name)
            {
                case "ffff0000": case "Red": return 1;
                case "ff25d325": case "ff008000": case "Green": return 2;
                case "ff0000ff": case "Blue": return 3;
                case "ffffa500": case "Orange": return 4;
                case "ffffffff": case "White": return 5;
                default: return 0;
            }
        }

        private static Color codeColor(int code)
        {
            switch (code)
            {
                case 1: return Color.Red;
                case 2: return Color.Green;
                case 3: return Color.Blue;
                case 4: return Color.Orange;
                case 5: return Color.White;
                default: return Color.Black;
            }
        }

        /// <summary>
        /// Packs [column, row] colours into 4-bit codes: bands of 4 rows top to bottom, 4x4 blocks
        /// left to right, per block row two bytes with the left LED in the high nibble.
        /// </summary>
        private static byte[] packLedCodes(Color[,] frameLedOn, int rows, int cols)
        {
            var packed = new byte[rows * cols / 2];
            int k = 0;
            for (int band = 0; band < rows / 4; band++)
                for (int block = 0; block < cols / 4; block++)
                    for (int row = band * 4; row < band * 4 + 4; row++)
                        for (int col = block * 4; col < block * 4 + 4; col += 2)
                            packed[k++] = (byte)(colorCode(frameLedOn[col, row]) << 4 | colorCode(frameLedOn[col + 1, row]));
            return packed;
        }
    }
}
