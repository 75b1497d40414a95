using System;
using System.Drawing;
using System.Windows.Forms;

namespace LedmatrixControl
{
    public delegate void MouseDownEventHandler(object sender, LedMatrixMouseEventArgs e);
    /// <summary>
    /// Unlike mouse down, this passes plain Windows Forms mouse arguments, so up handlers get no
    /// matrix-specific data.
    /// </summary>
    public delegate void MouseUpEventHandler(object sender, MouseEventArgs e);
    public delegate void LedItemUpdateEventHandler(object sender, LedItemUpdateEventArgs e);
    public delegate void LedMatrixMouseEventHandler(object sender, LedMatrixMouseEventArgs e);

    /// <summary>
    /// A mouse event on the matrix: the button, the item hit or active, and the LED cell
    /// (X = column, Y = row).
    /// </summary>
    public class LedMatrixMouseEventArgs : EventArgs
    {
        public LedMatrixMouseEventArgs(MouseButtons mouseButton, int selectedItemID, Point cellLocation)
        {
            MouseButton = mouseButton;
            SelectedItemID = selectedItemID;
            CellLocation = cellLocation;
        }

        public MouseButtons MouseButton { get; }
        public int SelectedItemID { get; }
        public Point CellLocation { get; }
    }

    /// <summary>
    /// Raised after the control changed the LEDs or the place of an item.
    /// </summary>
    public class LedItemUpdateEventArgs : EventArgs
    {
        public LedItemUpdateEventArgs(int itemIndex)
        {
            ItemIndex = itemIndex;
        }

        public int ItemIndex { get; }
    }
}
