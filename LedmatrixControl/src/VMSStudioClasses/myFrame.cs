using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace LedmatrixControl.VMSStudioClasses
{
    /// <summary>
    /// One frame of a message or of the editor: its layers and canvas items, the rendered image
    /// (one pixel per LED) and the LED colours indexed [column, row].
    /// </summary>
    [Serializable]
    public class myFrame : INotifyPropertyChanged
    {
        private int m_frameId;
        private int m_frameTime;
        private System.Drawing.Color[,] m_frameLedOn;
        private System.Drawing.Image m_ledControlImage;
        [NonSerialized] private ImageSource m_frameImage;

        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public myFrame(int rows, int cols)
        {
            NbLedRows = rows;
            NbLedColumns = cols;
            layers = new ObservableCollection<myLayer>();
            items = new List<LedMatrixItem>();
            m_frameLedOn = new System.Drawing.Color[cols, rows];
            for (int c = 0; c < cols; c++)
                for (int r = 0; r < rows; r++)
                    m_frameLedOn[c, r] = System.Drawing.Color.Black;
        }

        public int NbLedRows { get; }
        public int NbLedColumns { get; }

        /// <summary>1-based position of the frame in its list.</summary>
        public int FrameID
        {
            get { return m_frameId; }
            set { m_frameId = value; onPropertyChanged("FrameID"); }
        }

        /// <summary>Display time in 100 ms ticks.</summary>
        public int FrameTime
        {
            get { return m_frameTime; }
            set { m_frameTime = value; onPropertyChanged("FrameTime"); }
        }

        public System.Drawing.Color[,] FrameLedOn
        {
            get { return m_frameLedOn; }
            set { m_frameLedOn = value; onPropertyChanged("FrameLedOn"); }
        }

        public System.Drawing.Image ledControlImage
        {
            get { return m_ledControlImage; }
            set
            {
                m_ledControlImage = value;
                m_frameImage = null;
                onPropertyChanged("ledControlImage");
                onPropertyChanged("FrameImage");
            }
        }

        /// <summary>
        /// A frozen WPF view of ledControlImage, built on first read, so it is there again after
        /// deserialization.
        /// </summary>
        public ImageSource FrameImage
        {
            get
            {
                if (m_frameImage == null) m_frameImage = imageTools.toImageSource(m_ledControlImage);
                return m_frameImage;
            }
        }

        public ObservableCollection<myLayer> layers { get; }

        public List<LedMatrixItem> items { get; set; }
    }
}
