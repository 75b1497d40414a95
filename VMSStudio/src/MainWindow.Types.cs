/*
 * Holds the data types MainWindow's partial class relies on: two radar frame byte tables with a
 * bounds-checked reader, enums and unit constants, and containers for saved device records,
 * messages, workspaces and credential lists. The saved containers are marked [Serializable], as
 * binary serialization requires. SoftwareSavedData copies the caller's collections into its own,
 * so later changes to those collections do not reach it. mySymbol keeps a System.Drawing Bitmap
 * and derives a WPF BitmapImage from it, which it rebuilds on demand after deserialization.
 * myTextClass keeps a System.Drawing Font in step with its family, style, size and text setters,
 * and raises one static event whenever any of them is set.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;

using VMSNetworkClassLib;

using LedmatrixControl.VMSStudioClasses; // for the clss myMessage

using Drawing = System.Drawing;
using Imaging = System.Windows.Media.Imaging;
using MediaColor = System.Windows.Media.Color;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Runtime.ConstrainedExecution;
using GMap.NET.WindowsPresentation;
using GMap.NET;
using ScottPlot;
using InTheHand.Net.Sockets;
using InTheHand.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Media;
using WPFCustomMessageBox;
namespace VMSStudio
{
    /// <summary>
    /// The tables are instance fields while frameByte is static and takes the table as an argument,
    /// so a caller needs a Radarframes instance to pass either table in.
    /// </summary>
    internal class Radarframes
    {

        /// <summary>
        /// Byte k of radar frame NO in a table, or 0 where the table holds no data for it, so a
        /// frame whose art is missing builds blank.
        /// </summary>
        public static byte frameByte(byte[,] table, int NO, int k)
        {
            // Both the row and the column are checked against the table's own dimensions before
            // indexing; for example frameByte(RadarframeSTsize, 39, 0) or
            // frameByte(RadarframeSTsize, 0, 4) returns 0 rather than throwing, because that table
            // has 39 rows of 4 bytes.
            return (NO >= 0 && NO < table.GetLength(0) && k < table.GetLength(1)) ? table[NO, k] : (byte)0;
        }

        /// <summary>
        /// 39 rows of 4 bytes each, with a row chosen by frame number through frameByte; readonly
        /// fixes only the array reference, so the contents can still be written.
        /// </summary>
        public readonly byte[,] RadarframeSTsize = {

            { 0xE3, 0xF3, 0xDF, 0xDF }, { 0xF7, 0xFB, 0xF7, 0xF7 }, { 0xF3, 0xF3, 0xFB, 0xFB },
            { 0xF1, 0xF1, 0xFD, 0xFD }, { 0xFC, 0xFC, 0xF8, 0xF8 }, { 0xFC, 0xFC, 0xEC, 0xEC },
            { 0x7E, 0x66, 0x66, 0x66 }, { 0xEF, 0xDB, 0x7, 0x4 }, { 0xC3, 0xE3, 0xF3, 0xE3 },
            { 0x7E, 0x62, 0x7E, 0x7E }, { 0x3F, 0x3F, 0x21, 0x21 }, { 0x63, 0x63, 0x63, 0x63 },
            { 0xCF, 0xDF, 0xDB, 0xDF }, { 0x3F, 0x3F, 0x37, 0x37 }, { 0x7F, 0x7F, 0x67, 0x67 },
            { 0xCF, 0xAF, 0xAF, 0xAF }, { 0x83, 0x80, 0xBC, 0xBC }, { 0x7C, 0x6C, 0x6C, 0x6C },
            { 0xC3, 0xDD, 0xDD, 0xDD }, { 0x3F, 0x3F, 0x3B, 0x3B }, { 0x83, 0xE3, 0xE3, 0xE3 },
            { 0x7F, 0xF7, 0xF7, 0xF7 }, { 0x7F, 0x7F, 0x7F, 0x6B }, { 0xBF, 0xEE, 0xEE, 0xEE },
            { 0x9F, 0x2F, 0x2F, 0x2F }, { 0x7F, 0x7F, 0x77, 0x77 }, { 0xE3, 0xC3, 0xBD, 0xBC },
            { 0x7F, 0x7F, 0x7F, 0x7F }, { 0xBF, 0x86, 0x86, 0x86 }, { 0xF7, 0xF7, 0xF9, 0xF9 },
            { 0x3, 0x7F, 0x9F, 0x9F }, { 0x9F, 0x9F, 0x80, 0x80 }, { 0xE3, 0xE3, 0xE2, 0x80 },
            { 0xE3, 0xE3, 0xC1, 0xC1 }, { 0x7F, 0x7F, 0x77, 0x71 }, { 0xC3, 0xC3, 0xC1, 0xC1 },
            { 0x7F, 0x7F, 0x77, 0x7F }, { 0xC3, 0xC3, 0xC1, 0x83 }, { 0xFF, 0xFF, 0xFF, 0xFF }};

        /// <summary>
        /// 9 rows of 13 bytes each, so through frameByte a k from 0 to 12 reads table data and a k
        /// of 13 or more yields 0.
        /// </summary>
        public readonly byte[,] RadarframePlussize = {

            { 0x87, 0x87, 0xC3, 0xC3, 0xC3, 0xC3, 0xC3, 0xC3, 0xC3, 0xC3, 0xC3, 0x87, 0x87 },
            { 0xF7, 0x83, 0x83, 0x83, 0xF7, 0xF7, 0xF7, 0xF7, 0xF7, 0xF7, 0xF7, 0xF7, 0x87 },
            { 0x87, 0xC3, 0xF9, 0xF9, 0xF9, 0xF3, 0xE7, 0xCF, 0x9F, 0x9F, 0x9F, 0x80, 0x80 },
            { 0xC1, 0xC1, 0xFB, 0xF9, 0xF9, 0xC1, 0xF9, 0xF9, 0xF9, 0x87, 0x87, 0x80, 0x80 },
            { 0x80, 0x80, 0x9F, 0x9F, 0x9F, 0x83, 0x81, 0xF9, 0xF9, 0x81, 0x83, 0x80, 0x87 },
            { 0xC1, 0xC1, 0x9F, 0x9F, 0x83, 0x83, 0x81, 0x81, 0x81, 0xC3, 0x87, 0x80, 0x80 },
            { 0xC1, 0xC1, 0x80, 0xF3, 0xF3, 0xE7, 0xE7, 0xDF, 0xDF, 0xDF, 0xDF, 0xDE, 0x80 },
            { 0x80, 0x80, 0xF9, 0xF9, 0xF9, 0x81, 0x80, 0xC9, 0xC9, 0x87, 0x81, 0x80, 0x80 },
            { 0xC1, 0xC1, 0xF9, 0xF9, 0xF9, 0xC1, 0xC1, 0x81, 0x81, 0x87, 0x87, 0x80, 0x80 }};

    }
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These are static and not const, so a change made at runtime is seen by every MainWindow
        /// instance.
        /// </summary>
        private static int pixelCol = 48;
        private static int pixelRow = 28;

        private enum alignmentEnum { left, center, right };
        public enum colorValue { black, red, green, blue, amber, white};
        private enum saveFileStatus { saving, saved, failed };
        /// <summary>
        /// Multipliers from each unit to WPF device-independent pixels, all based on 96 per inch:
        /// Cm is 96 / 2.54, about 37.8, and Pt is 96.0 / 72, about 1.333, so 12 pt times Pt gives
        /// 16 px. In Cm the int 96 divided by the double 2.54 still divides in floating point.
        /// </summary>
        private struct PixelUnitFactor
        {
            // 96 pixel = 1 inch = 2.54 cm = 72 point
            public const double Px = 1;
            public const double Inch = 96;
            public const double Cm = 96 / 2.54;
            public const double Pt = 96.0 / 72;
        }

        private struct qTxtParam
        {
            public string text;
            public System.Drawing.Color txtColor;
        }
        private enum RadarState
        {
            off,
            idle,
            speedmessage,
            overspeedmessage
        }

        /// <summary>
        /// How long popupMessageTimer shows a message, in seconds.
        /// </summary>
        private static class POPUPMESSAGE
        {
            public const int timeShort = 2;
            public const int timeMedium = 4;
            public const int timeLong = 10;
        }

        /// <summary>
        /// Used by myTextClass.OnTextChangedEvent, where sender is the myTextClass instance whose
        /// property was just set.
        /// </summary>
        public delegate void TextChangedEventHandler(object sender);

        /// <summary>
        /// A stored record for one device; only VMS_ID can be changed after construction, and every
        /// other exposed value is read-only.
        /// </summary>
        [Serializable]
        public class VMSSavedData
        {
            private string vmsID;
            private string vmsIMEI;
            private string vmsDescription;
            private string ipAddress;
            private string vmsLocation;
            private string batteryLevel;
            private string VMSpassword;
            private string vmsMessageID;


            /// <summary>
            /// VMS_ID is not set here and stays null until the VMS_ID setter is called.
            /// </summary>
            public VMSSavedData(string imei, string ipAddr, string password,string location)
            {
                this.vmsIMEI = imei;
                this.ipAddress = ipAddr;
                this.VMSpassword = password;
                this.vmsLocation = location;
                


            }
            public string IP_ADDRESS { get { return this.ipAddress; } }
            public string VMS_LOCATION { get { return this.vmsLocation; } }


            public string VMS_ID
            {
                get { return this.vmsID; }
                set { this.vmsID = value; }
            }
            public string VMS_IMEI { get { return this.vmsIMEI; } }
            


            public string VMS_PASSWORD { get { return this.VMSpassword; } }

        }
        [Serializable]
        public class SoftwareSavedData
        {
            private ObservableCollection<myMessage> vmsMessages = new ObservableCollection<myMessage>();
            private ObservableCollection<VMSSavedData> vmsDataList = new ObservableCollection<VMSSavedData>();

            /// <summary>
            /// Items are added one by one into this object's own collections, so adding to or
            /// removing from Messages or DataList later leaves this object unchanged; the
            /// VMSSavedData items themselves are shared references. Passing a null collection
            /// throws when the foreach starts.
            /// </summary>
            public SoftwareSavedData(ObservableCollection<myMessage> Messages, ObservableCollection<VMSSavedData> DataList)
            {
                foreach (myMessage a in Messages)
                {
                    this.vmsMessages.Add(a);
                }    
                foreach(VMSSavedData vmsdata in DataList)
                {
                    this.vmsDataList.Add(vmsdata);
                }
            }

            /// <summary>
            /// Leaves both collections empty but non-null, so VMS_Messages and VMS_DataList can be
            /// enumerated right away.
            /// </summary>
            public SoftwareSavedData()
            {
            }
            public ObservableCollection<myMessage> VMS_Messages
            {
                get { return this.vmsMessages; }
            }
            public ObservableCollection<VMSSavedData> VMS_DataList
            {
                get { return this.vmsDataList; }
            }



        }
        /// <summary>
        /// Not serializable, unlike its neighbours; the static event means subscribers hear changes
        /// from every instance, told apart by sender.
        /// </summary>
        public class myTextClass
        {
            private string m_fontFamily;
            private string m_text;
            private int m_fontsize;
            private Drawing.FontStyle m_fontStyle;
            private Drawing.Font m_font;
            public System.Windows.Media.Brush fontColor;

            public static event TextChangedEventHandler OnTextChangedEvent;
            /// <summary>
            /// Only the Font is initialised, so fontfamily reads null and fontSize reads 0 until
            /// their setters run, even though getfont() already returns an 11 px Arial.
            /// </summary>
            public myTextClass()
            {

                m_font = new Drawing.Font("Arial", 11, Drawing.FontStyle.Regular, Drawing.GraphicsUnit.Pixel); ;
            }
            /// <summary>
            /// This setter replaces the Font directly and, unlike the named setters below, raises
            /// no OnTextChangedEvent and leaves m_fontFamily, m_fontStyle and m_fontsize as they
            /// were.
            /// </summary>
            public Drawing.Font font { set => m_font = value; }
            public Drawing.Font getfont() { return m_font; }
            /// <summary>
            /// System.Drawing fonts are immutable, so each setter builds a new Font from the
            /// current one with a single value changed; sizes are in pixels because of
            /// GraphicsUnit.Pixel.
            /// </summary>
            public string fontfamily
            {
                get => m_fontFamily;
                set
                {
                    m_fontFamily = value;
                    m_font = new Drawing.Font(m_fontFamily, m_font.Size, m_font.Style, Drawing.GraphicsUnit.Pixel);
                    OnTextChangedEvent(this);
                }
            }



            public Drawing.FontStyle fontStyle
            {
                get => m_fontStyle;
                set
                {
                    m_fontStyle = value;
                    m_font = new Drawing.Font(m_font.FontFamily, m_font.Size, m_fontStyle, Drawing.GraphicsUnit.Pixel);
                    OnTextChangedEvent(this);
                }
            }

            /// <summary>
            /// For example, setting 16 produces a 16 px font that keeps the current family and
            /// style.
            /// </summary>
            public int fontSize
            {
                get => m_fontsize;
                set
                {
                    m_fontsize = value;
                    m_font = new Drawing.Font(m_font.FontFamily, m_fontsize, m_font.Style, Drawing.GraphicsUnit.Pixel);
                    OnTextChangedEvent(this);
                }
            }
            /// <summary>
            /// The text does not feed into the Font; the Font is rebuilt with the same family, size
            /// and style, and the event is then raised so listeners redraw the new text.
            /// </summary>
            public string text
            {
                get => m_text;
                set
                {
                    m_text = value;
                    m_font = new Drawing.Font(m_font.FontFamily, m_font.Size, m_font.Style, Drawing.GraphicsUnit.Pixel);
                    OnTextChangedEvent(this);
                }
            }
        }
        /// <summary>
        /// The event field and the BitmapImage cache are excluded from serialization, so
        /// subscribers are not written out and only the Bitmap and name are stored.
        /// </summary>
        [Serializable]
        public class mySymbol : INotifyPropertyChanged
        {
            private Drawing.Bitmap m_bmp;
            [NonSerialized] private Imaging.BitmapImage m_bmpImage;
            private string m_name;

            [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;
            private void onPropertyChanged(object sender, string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(sender,
                                   new PropertyChangedEventArgs(propertyName));

            }

            /// <summary>
            /// Converts the System.Drawing bitmap into a WPF image by way of an in-memory PNG. It
            /// then assigns the result through the BitmapImage property, which raises
            /// PropertyChanged for bound views. A null m_bmp throws at Save.
            /// </summary>
            private void setBmpImg()
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    m_bmp.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                    memory.Position = 0;

                    Imaging.BitmapImage bitmapimage = new Imaging.BitmapImage();
                    bitmapimage.BeginInit();
                    bitmapimage.StreamSource = memory;
                    // OnLoad makes EndInit decode the whole stream at once; without it the image
                    // would try to read the MemoryStream after the using block had disposed it.
                    bitmapimage.CacheOption = Imaging.BitmapCacheOption.OnLoad;
                    bitmapimage.EndInit();
                    this.BitmapImage = bitmapimage;
                }
            }
            /// <summary>
            /// Each assignment re-encodes the bitmap and raises a change for BitmapImage, and the
            /// getter returns the stored Bitmap itself.
            /// </summary>
            public Drawing.Bitmap Bitmap
            {
                set { m_bmp = value; setBmpImg(); }
                get { return m_bmp; }

            }
            public Imaging.BitmapImage BitmapImage
            {
                // BitmapImage is not serializable, so after deserialization it is rebuilt here.
                get { if (m_bmpImage == null && m_bmp != null) setBmpImg(); return m_bmpImage; }
                set { m_bmpImage = value; onPropertyChanged(this, "BitmapImage"); }
            }

            public string name { get { return m_name; } set { m_name = value; } }
        }


        /// <summary>
        /// The frames and messages collections start null and stay so until assigned, so readers
        /// must check them after creating or loading an instance.
        /// </summary>
        [Serializable]
        public class myWorkSpace2
        {

            private string m_fileName;
            private ObservableCollection<myFrame> m_frames;
            private ObservableCollection<myMessage> m_messages;

            public string fileName { get { return m_fileName; } set { m_fileName = value; } }
            public ObservableCollection<myFrame> frames { get { return m_frames; } set { m_frames = value; } }
            public ObservableCollection<myMessage> messages { get { return m_messages; } set { m_messages = value; } }
        }

        /// <summary>
        /// Unlike myWorkSpace2, the credential list starts as an empty collection, so items can be
        /// added to a new instance at once.
        /// </summary>
        [Serializable]
        public class myPassFile
        {
            private string m_fileName;
            private ObservableCollection<myUserPassCLass> m_UserPass = new ObservableCollection<myUserPassCLass>();


            public string fileName { get { return m_fileName; } set { m_fileName = value; } }
            public ObservableCollection<myUserPassCLass> myUserPasss { get { return m_UserPass; } set { m_UserPass = value; } }
        }



        /// <summary>
        /// One name and password pair, stored and serialized as given.
        /// </summary>
        [Serializable]
        public class myUserPassCLass
        {
            private string deviceName;
            private string devicePass;
            
            public string DeviceName { get { return this.deviceName; } set { this.deviceName = value; } }
            public string DevicePass { get { return this.devicePass; } set { this.devicePass = value; } }
            
        }

        public enum softType
        {
            None,
            SD_only,
            BT_localControl
        }

    }


}
