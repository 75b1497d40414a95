using System;
using System.Drawing;
using System.Windows.Forms;
using LedmatrixControl;

namespace LedMatrixExample
{
    /// <summary>
    /// Shows a 28x48 LED matrix with the pen tool on an empty active item: draw with the left
    /// mouse button.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            var matrix = new LedMatrixControl
            {
                NbLedRows = 28,
                NbLedColumns = 48,
                Dock = DockStyle.Fill,
                SelectionDrawMode = LedmatrixControl.SelectionMode.Pen,
                LedOnColor = Color.Red
            };
            matrix.ActiveItem = matrix.AddEmptyLayerItem(0, matrix.LedOnColor,
                new bool[matrix.NbLedRows, matrix.NbLedColumns], new Point(0, 0)).Result;

            var form = new Form { Text = "LED matrix - draw with the left mouse button", ClientSize = new Size(720, 420) };
            form.Controls.Add(matrix);
            Application.Run(form);
        }
    }
}
