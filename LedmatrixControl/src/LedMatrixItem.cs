using System;
using System.Drawing;

namespace LedmatrixControl
{
    /// <summary>
    /// One drawable item: a monochrome LED mask (indexed [row, column], item-local) lit in one
    /// colour at a location in matrix cells. Items with the same GroupId form a layer.
    /// </summary>
    [Serializable]
    public class LedMatrixItem
    {
        private int m_id;
        private bool[,] m_ledOnArray;
        private Point m_location;
        private ItemType m_type = ItemType.Graphic;
        private string m_text;
        private Font m_font;
        [NonSerialized] private StringFormat m_format;
        private ItemDirection m_direction;
        private ItemSpeed m_speed;
        private MatrixSegment m_segment;

        public LedMatrixItem(int id, int groupId, bool[,] ledOnArray, MatrixSegment segment = MatrixSegment.Top)
        {
            m_id = id;
            GroupId = groupId;
            m_ledOnArray = ledOnArray;
            m_segment = segment;
            isVisible = true;
        }

        /// <summary>The colour of every lit LED of the item.</summary>
        public Color itemColor { get; set; }
        public bool isVisible { get; set; }
        /// <summary>The layer the item belongs to.</summary>
        public int GroupId { get; set; }
        public Image Image { get; set; }
        /// <summary>The live mask; writes to it change the item.</summary>
        public bool[,] LedOnArray { get { return m_ledOnArray; } }

        public int GetId() { return m_id; }
        public Point GetLocation() { return m_location; }
        public void SetLocation(Point location) { m_location = location; }
        /// <summary>Width in columns, height in rows.</summary>
        public Size GetSize() { return new Size(m_ledOnArray.GetLength(1), m_ledOnArray.GetLength(0)); }
        public new ItemType GetType() { return m_type; }

        internal void SetId(int id) { m_id = id; }

        internal void SetText(string text, Font font, StringFormat format, bool[,] ledOnArray)
        {
            m_type = ItemType.Text;
            m_text = text;
            m_font = font;
            m_format = format;
            m_ledOnArray = ledOnArray;
        }

        internal void SetMotion(ItemDirection direction, ItemSpeed speed)
        {
            m_direction = direction;
            m_speed = speed;
        }

        internal string Text { get { return m_text; } }
        internal Font Font { get { return m_font; } }
    }
}
