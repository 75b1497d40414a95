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
}
