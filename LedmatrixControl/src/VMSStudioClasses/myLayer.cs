using System;
using System.ComponentModel;
using System.Windows.Media;

namespace LedmatrixControl.VMSStudioClasses
{
    /// <summary>
    /// One layer of a frame; its LayerID is its index in the frame's layers and the GroupId of
    /// its items.
    /// </summary>
    [Serializable]
    public class myLayer : INotifyPropertyChanged
    {
        private int m_layerId;
        private bool m_isVisible;
        private System.Drawing.Image m_ledControlImage;
        [NonSerialized] private ImageSource m_layerImage;

        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int LayerID
        {
            get { return m_layerId; }
            set { m_layerId = value; onPropertyChanged("LayerID"); }
        }

        public bool isVisible
        {
            get { return m_isVisible; }
            set { m_isVisible = value; onPropertyChanged("isVisible"); }
        }

        public System.Drawing.Image ledControlImage
        {
            get { return m_ledControlImage; }
            set
            {
                m_ledControlImage = value;
                m_layerImage = null;
                onPropertyChanged("ledControlImage");
                onPropertyChanged("LayerImage");
            }
        }

        /// <summary>A frozen WPF view of ledControlImage, null while that is null.</summary>
        public ImageSource LayerImage
        {
            get
            {
                if (m_layerImage == null) m_layerImage = imageTools.toImageSource(m_ledControlImage);
                return m_layerImage;
            }
        }
    }
}
