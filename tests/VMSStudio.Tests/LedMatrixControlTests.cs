using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows.Forms;
using LedmatrixControl;
using Xunit;
using SelectionMode = LedmatrixControl.SelectionMode;

namespace VMSStudio.Tests
{
    /// <summary>
    /// The LED-matrix control driven as MainWindow drives it: size, tool, active item and colour
    /// set, then mouse strokes on LED cells (10 px per cell, no margin).
    /// </summary>
    public class LedMatrixControlTests
    {
        /// <summary>
        /// 48 columns by 28 rows at 10 px per cell fill exactly 480 by 280. Pixel-to-cell mapping
        /// here assumes no margin.
        /// </summary>
        private class Matrix : LedMatrixControl
        {
            public Matrix()
            {
                NbLedRows = 28;
                NbLedColumns = 48;
                ClientSize = new Size(480, 280);
            }

            public void Down(int col, int row, MouseButtons button = MouseButtons.Left) => OnMouseDown(At(col, row, button));
            public void MoveTo(int col, int row, MouseButtons button = MouseButtons.Left) => OnMouseMove(At(col, row, button));
            public void Up(int col, int row, MouseButtons button = MouseButtons.Left) => OnMouseUp(At(col, row, button));

            /// <summary>Down on the first cell, through the others, up on the last.</summary>
            public void Drag(params Point[] cells)
            {
                Down(cells[0].X, cells[0].Y);
                foreach (var c in cells.Skip(1)) MoveTo(c.X, c.Y);
                Up(cells.Last().X, cells.Last().Y);
            }

            /// <summary>
            /// The + 5 puts the pointer in the middle of the cell. Cell (2, 3) is pixel (25, 35).
            /// </summary>
            private static MouseEventArgs At(int col, int row, MouseButtons button) =>
                new MouseEventArgs(button, 1, col * 10 + 5, row * 10 + 5, 0);
        }

        /// <summary>A matrix with one empty active item, as a new frame starts.</summary>
        private static Matrix NewMatrix(SelectionMode tool)
        {
            var m = new Matrix { SelectionDrawMode = tool, LedOnColor = Color.Red };
            m.ActiveItem = m.AddEmptyLayerItem(0, Color.Red, new bool[28, 48], new Point(0, 0)).Result;
            return m;
        }

        /// <summary>
        /// Item arrays are [row, column] and relative to the item's location. For an item at (10,
        /// 10), a[2, 0] becomes point (10, 12).
        /// </summary>
        private static HashSet<Point> Lit(LedMatrixItem item)
        {
            var lit = new HashSet<Point>();
            var a = item.LedOnArray;
            for (int r = 0; r < a.GetLength(0); r++)
                for (int c = 0; c < a.GetLength(1); c++)
                    if (a[r, c]) lit.Add(new Point(c + item.GetLocation().X, r + item.GetLocation().Y));
            return lit;
        }

        private static Point P(int x, int y) => new Point(x, y);

        [Fact]
        public void Pen_stroke_lights_the_cells_passed_in_the_colour_the_mouse_down_handler_sets()
        {
            var m = NewMatrix(SelectionMode.Pen);
            var updated = new List<int>();
            int ups = 0;
            // These events are static. Every handler is removed in finally so it cannot fire in
            // other tests.
            MouseDownEventHandler down = (s, e) => ((LedMatrixControl)s).LedOnColor = Color.Blue;
            LedItemUpdateEventHandler update = (s, e) => updated.Add(e.ItemIndex);
            MouseUpEventHandler up = (s, e) => ups++;
            LedMatrixControl.LedMatrixOnMouseDownEvent += down;
            LedMatrixControl.LedMatrixItemUpdatedEvent += update;
            LedMatrixControl.onMouseUpEvent += up;
            try
            {
                // A jump from column 2 to 6 is joined, so no cell is skipped.
                m.Drag(P(2, 3), P(6, 3), P(6, 5));
            }
            finally
            {
                LedMatrixControl.LedMatrixOnMouseDownEvent -= down;
                LedMatrixControl.LedMatrixItemUpdatedEvent -= update;
                LedMatrixControl.onMouseUpEvent -= up;
            }

            Assert.Equal(new[] { P(2, 3), P(3, 3), P(4, 3), P(5, 3), P(6, 3), P(6, 4), P(6, 5) }.ToHashSet(), Lit(m.Items()[0]));
            // The colour set by the mouse-down handler wins over the red the item was created
            // with.
            Assert.Equal(Color.Blue, m.Items()[0].itemColor);
            // One update for the whole stroke, not one per cell.
            Assert.Equal(new[] { 0 }, updated);
            Assert.Equal(1, ups);
        }

        /// <summary>
        /// Line gives one cell per column. Rectangle pressed at the lower right still gives only
        /// the 10 border cells. Circle is centred on the press with radius 1, a ring of 8 cells
        /// without the centre. EllipseRect fits the two corners and leaves the corners unlit.
        /// </summary>
        public static IEnumerable<object[]> Shapes => new[]
        {
            new object[] { SelectionMode.Line, P(0, 0), P(4, 2), new[] { P(0, 0), P(1, 1), P(2, 1), P(3, 2), P(4, 2) } },
            new object[] { SelectionMode.Rectangle, P(4, 3), P(1, 1),
                new[] { P(1, 1), P(2, 1), P(3, 1), P(4, 1), P(1, 2), P(4, 2), P(1, 3), P(2, 3), P(3, 3), P(4, 3) } },
            new object[] { SelectionMode.Circle, P(10, 10), P(11, 10),
                new[] { P(9, 9), P(10, 9), P(11, 9), P(9, 10), P(11, 10), P(9, 11), P(10, 11), P(11, 11) } },
            new object[] { SelectionMode.EllipseRect, P(0, 0), P(4, 2),
                new[] { P(1, 0), P(2, 0), P(3, 0), P(0, 1), P(4, 1), P(1, 2), P(2, 2), P(3, 2) } },
        };

        [Theory]
        [MemberData(nameof(Shapes))]
        public void Shape_tools_light_the_shape_from_the_press_to_the_release_cell(SelectionMode tool, Point from, Point to, Point[] expected)
        {
            var m = NewMatrix(tool);
            // The pointer passes a far cell first: only the shape at the release cell stays.
            m.Drag(from, P(20, 20), to);
            Assert.Equal(expected.ToHashSet(), Lit(m.Items()[0]));
        }

        [Fact]
        public async Task Rubber_clears_the_cells_in_the_active_items_layer_only()
        {
            var m = NewMatrix(SelectionMode.FilledRectangle);
            m.Drag(P(0, 0), P(5, 0));
            var otherLayer = new bool[28, 48];
            otherLayer[0, 2] = true;
            await m.AddEmptyLayerItem(1, Color.Green, otherLayer, new Point(0, 0));
            // New items go in at index 0, so the stroke drawn above is now index 1 and the green
            // layer index 0.
            m.ActiveItem = 1;
            m.SelectionDrawMode = SelectionMode.Rubber;

            m.Drag(P(1, 0), P(3, 0));

            Assert.Equal(new[] { P(0, 0), P(4, 0), P(5, 0) }.ToHashSet(), Lit(m.Items()[1]));
            // Column 2 lies inside the rubbed span, yet the other layer's cell stays lit.
            Assert.True(otherLayer[0, 2]);
        }

        [Fact]
        public async Task Text_items_light_the_bitmaps_white_pixels_and_drag_with_the_text_tool()
        {
            var m = NewMatrix(SelectionMode.Text);
            var bmp = new Bitmap(30, 20);
            using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Black);
            bmp.SetPixel(5, 2, Color.White);
            bmp.SetPixel(7, 4, Color.White);
            var font = new Font(FontFamily.GenericSansSerif, 9, GraphicsUnit.Pixel);

            var task = m.AddTextItem(Color.Orange, "ab", 1, new Point(10, 10), ItemDirection.Left, ItemSpeed.Normal,
                bmp, font, new StringFormat(StringFormat.GenericTypographic), MatrixSegment.Top);

            // Awaited with ConfigureAwait(false) and followed by UI code: it must be done at once.
            Assert.True(task.IsCompleted);
            int id = await task;
            Assert.Equal(ItemType.Text, m.GetItemType(id));
            // Blank columns left of the text are cut; rows above are kept.
            Assert.Equal(new Rectangle(10, 10, 3, 5), m.GetItemPixelRect(id));
            // Bitmap pixel (5, 2) becomes column 0, row 2 of the item, so point (10, 12). Pixel
            // (7, 4) becomes (12, 14).
            Assert.Equal(new[] { P(10, 12), P(12, 14) }.ToHashSet(), Lit(m.Items()[id]));

            m.Drag(P(10, 12), P(13, 13));
            // The drag moves by (+3, +1), so the location goes from (10, 10) to (13, 11).
            Assert.Equal(new Point(13, 11), m.Items()[id].GetLocation());
        }

        [Fact]
        public async Task Quick_text_renders_in_the_controls_font_without_raising_the_static_events()
        {
            int events = 0;
            LedItemUpdateEventHandler update = (s, e) => events++;
            LedMatrixControl.LedMatrixItemUpdatedEvent += update;
            try
            {
                var qt = new LedMatrixControl { NbLedColumns = 48, NbLedRows = 28 };
                var task = qt.AddTextItemInControlFont(Color.Red, "HELLO", 0, new Point(0, -2), ItemDirection.LEFT_TO_RIGHT, ItemSpeed.VeryFast, 0);
                Assert.True(task.IsCompleted);
                var rect = qt.GetItemPixelRect(0);
                // Placing the left edge at 48 minus the width right-aligns the text. The row
                // offset of -2 is kept.
                qt.SetItemLocation(0, new Point(48 - rect.Width, -2));

                var leds = await qt.BuildFrameLedOnArray();
                // Frame arrays are [column, row], the opposite of item arrays.
                var lit = Enumerable.Range(0, 48).SelectMany(c => Enumerable.Range(0, 28).Where(r => leds[c, r] == Color.Red).Select(r => c)).ToList();
                Assert.NotEmpty(lit);
                // Right-aligned: the rightmost lit column is the last one.
                Assert.Equal(47, lit.Max());
                Assert.True(rect.Width > 10 && rect.Width < 48);
            }
            finally
            {
                LedMatrixControl.LedMatrixItemUpdatedEvent -= update;
            }
            // Checked after the handler is removed, so the count covers only the calls above.
            Assert.Equal(0, events);
        }

        [Fact]
        public async Task Items_keep_the_newest_at_index_zero_and_ids_equal_to_positions()
        {
            var m = NewMatrix(SelectionMode.Pen);
            var first = m.Items()[0];
            await m.AddEmptyLayerItem(0, Color.Red, new bool[28, 48], new Point(0, 0));
            var second = m.Items()[0];
            Assert.Equal(new[] { second, first }, m.Items());

            // Removing renumbers; after a direct insert the ids are stale until ReSortIDList.
            m.RemovetItem(1);
            Assert.Equal(new[] { second }, m.Items());
            m.Items().Insert(0, first);
            Assert.Equal(0, second.GetId());
            m.ReSortIDList();
            Assert.Equal(1, second.GetId());

            // The loaded list is copied, not adopted, so clearing the caller's list later is harmless.
            var stored = new List<LedMatrixItem>(m.Items());
            m.ClearAllItems();
            Assert.Empty(m.Items());
            // Clearing stored afterwards must leave the control's two items in place.
            m.LoadListItems(stored);
            stored.Clear();
            Assert.Equal(2, m.Items().Count);
        }

        [Fact]
        public async Task Frame_image_and_led_array_show_visible_items_with_the_higher_layer_on_top()
        {
            var m = NewMatrix(SelectionMode.Pen);
            var low = m.Items()[0];
            low.LedOnArray[1, 2] = true;
            low.LedOnArray[3, 4] = true;
            // ReSortIDList below renumbers this item, so the 9 given here does not last.
            var high = new LedMatrixItem(9, 1, new bool[2, 2]) { itemColor = Color.FromArgb(0x25, 0xd3, 0x25), isVisible = true };
            high.SetLocation(new Point(2, 1));
            high.LedOnArray[0, 0] = true;
            m.LedMatrixItem.Add(high);
            m.ReSortIDList();
            // Added after the sort and never visible, so pixel (5, 5) stays black.
            var hidden = new LedMatrixItem(0, 2, new bool[28, 48]) { itemColor = Color.White, isVisible = false };
            hidden.LedOnArray[5, 5] = true;
            m.Items().Add(hidden);

            var img = (Bitmap)await m.BuildFrameImage();
            var leds = await m.BuildFrameLedOnArray();

            Assert.Equal(new Size(48, 28), img.Size);
            Assert.Equal("ff25d325", img.GetPixel(2, 1).Name);
            Assert.Equal("ffff0000", img.GetPixel(4, 3).Name);
            Assert.Equal("ff000000", img.GetPixel(5, 5).Name);
            Assert.Equal(new[] { 48, 28 }, new[] { leds.GetLength(0), leds.GetLength(1) });
            // low's [3, 4] entry lands at column 4, row 3.
            Assert.Equal(Color.Red, leds[4, 3]);
            Assert.Equal(Color.Black, leds[0, 0]);

            // Swapping the layers (as the layer buttons do) puts the red LED on top.
            low.GroupId = 1;
            high.GroupId = 0;
            m.ReSortIDList();
            Assert.Equal(Color.Red, (await m.BuildFrameLedOnArray())[2, 1]);
            // Group 0 now holds only the green item, so its image alone still shows green there.
            Assert.Equal("ff25d325", ((Bitmap)await m.BuildGroupImage(0, 0, 0)).GetPixel(2, 1).Name);
        }

        [Fact]
        public async Task Mouse_down_reports_the_button_and_the_active_or_hit_item()
        {
            var m = NewMatrix(SelectionMode.Pen);
            m.Items()[0].LedOnArray[5, 5] = true;
            await m.AddEmptyLayerItem(0, Color.Red, new bool[28, 48], new Point(0, 0));
            m.ActiveItem = 0;
            var seen = new List<LedMatrixMouseEventArgs>();
            MouseDownEventHandler down = (s, e) => seen.Add(e);
            LedMatrixMouseEventHandler cell = (s, e) => seen.Add(e);
            LedMatrixControl.LedMatrixOnMouseDownEvent += down;
            LedMatrixControl.LedMatrixMouseOnCellEvent += cell;
            try
            {
                m.Down(5, 5, MouseButtons.Right);
                m.Up(5, 5, MouseButtons.Right);
                m.SelectionDrawMode = SelectionMode.SingleItemSelect;
                m.Down(5, 5);
                m.MoveTo(6, 5);
                m.MoveTo(6, 5);
                m.Up(6, 5);
                m.SelectionDrawMode = SelectionMode.NotSelectable;
                m.Down(7, 7);
                m.Up(7, 7);
            }
            finally
            {
                LedMatrixControl.LedMatrixOnMouseDownEvent -= down;
                LedMatrixControl.LedMatrixMouseOnCellEvent -= cell;
            }

            // Three events in total. Repeating the same cell raises no second cell event, and
            // NotSelectable raises none. The right press in Pen mode lit nothing, and the select
            // drag left item 1 at (5, 5).
            Assert.Equal(3, seen.Count);
            // With Pen, the reported item is the active one, 0, the newest.
            Assert.Equal((MouseButtons.Right, 0, P(5, 5)), (seen[0].MouseButton, seen[0].SelectedItemID, seen[0].CellLocation));
            // With SingleItemSelect, the reported item is the one hit, item 1, which holds the lit
            // cell.
            Assert.Equal((MouseButtons.Left, 1), (seen[1].MouseButton, seen[1].SelectedItemID));
            Assert.Equal(P(6, 5), seen[2].CellLocation);
            Assert.Empty(Lit(m.Items()[0]));
            Assert.Equal(new[] { P(5, 5) }.ToHashSet(), Lit(m.Items()[1]));
        }

        [Fact]
        public void Zoom_clicks_enlarge_around_the_cell_so_later_strokes_map_to_the_zoomed_cells()
        {
            var m = NewMatrix(SelectionMode.Zoom);
            // (24, 14) is the centre of the 48 by 28 grid. At twice the size the view spans
            // columns 12 to 35 and rows 7 to 20.
            m.Down(24, 14);
            m.Up(24, 14);
            m.SelectionDrawMode = SelectionMode.Pen;
            // At twice the size the view starts at column 12, row 7; pixel (5, 5) is that cell.
            m.Down(0, 0);
            m.Up(0, 0);
            Assert.Equal(new[] { P(12, 7) }.ToHashSet(), Lit(m.Items()[0]));
        }

        [Fact]
        public async Task Items_survive_the_windows_binary_deep_clone_with_text_and_masks()
        {
            var m = new LedMatrixControl();
            await m.AddTextItemInControlFont(Color.White, "A", 2, new Point(1, 1), ItemDirection.North, ItemSpeed.Medium, MatrixSegment.Body);
            m.SetItemText(0, "AB", new Font(FontFamily.GenericSansSerif, 9, GraphicsUnit.Pixel), new StringFormat(), null);
            using (var stream = new MemoryStream())
            {
                // The same round trip as the window's DeepClone. Text items must keep their lit
                // cells through it.
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, m.Items());
                stream.Position = 0;
                var clone = (List<LedMatrixItem>)formatter.Deserialize(stream);
                Assert.Equal(ItemType.Text, clone[0].GetType());
                Assert.Equal(2, clone[0].GroupId);
                Assert.Equal(Lit(m.Items()[0]), Lit(clone[0]));
                Assert.NotEmpty(Lit(clone[0]));
            }
        }
    }
}
