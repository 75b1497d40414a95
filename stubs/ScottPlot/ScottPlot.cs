// Stand-in for the ScottPlot 4.x calls the project makes (NuGet serves only ScottPlot 5 here, whose API differs):
// a Plot that keeps scatter series and a Windows Forms viewer that draws them with System.Drawing,
// each series as lines and markers in its own colour, scaled to the data with simple axes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScottPlot
{
    /// <summary>
    /// A plot: the scatter series added to it.
    /// </summary>
    public class Plot
    {
        internal readonly List<double[][]> Series = new List<double[][]>();

        public Plot(int width, int height)
        {
        }

        public void AddScatter(double[] xs, double[] ys)
        {
            Series.Add(new[] { xs, ys });
        }
    }

    /// <summary>
    /// A window that draws a plot.
    /// </summary>
    public class FormsPlotViewer : Form
    {
        private static readonly Color[] palette =
            { Color.SteelBlue, Color.OrangeRed, Color.ForestGreen, Color.Purple, Color.Goldenrod };
        private const int left = 60, right = 20, top = 20, bottom = 40, ticks = 5;
        private readonly Plot plot;

        public FormsPlotViewer(Plot plot, int windowWidth, int windowHeight, string windowTitle)
        {
            this.plot = plot;
            Size = new Size(windowWidth, windowHeight);
            Text = windowTitle;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int w = ClientSize.Width - left - right, h = ClientSize.Height - top - bottom;
            if (w <= 0 || h <= 0)
                return;

            double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
            foreach (double[][] s in plot.Series)
                for (int i = 0; i < Math.Min(s[0].Length, s[1].Length); i++)
                {
                    xMin = Math.Min(xMin, s[0][i]); xMax = Math.Max(xMax, s[0][i]);
                    yMin = Math.Min(yMin, s[1][i]); yMax = Math.Max(yMax, s[1][i]);
                }
            if (xMin > xMax)
                return;
            if (xMin == xMax) { xMin -= 1; xMax += 1; }
            if (yMin == yMax) { yMin -= 1; yMax += 1; }

            Func<double, float> px = x => left + (float)((x - xMin) / (xMax - xMin) * w);
            Func<double, float> py = y => top + h - (float)((y - yMin) / (yMax - yMin) * h);

            // Axes with evenly spaced tick labels.
            g.DrawRectangle(Pens.Black, left, top, w, h);
            for (int t = 0; t <= ticks; t++)
            {
                double xv = xMin + (xMax - xMin) * t / ticks, yv = yMin + (yMax - yMin) * t / ticks;
                float x = px(xv), y = py(yv);
                g.DrawLine(Pens.Black, x, top + h, x, top + h + 4);
                g.DrawLine(Pens.Black, left - 4, y, left, y);
                string xs = xv.ToString("G4"), ys = yv.ToString("G4");
                SizeF xSize = g.MeasureString(xs, Font), ySize = g.MeasureString(ys, Font);
                g.DrawString(xs, Font, Brushes.Black, x - xSize.Width / 2, top + h + 6);
                g.DrawString(ys, Font, Brushes.Black, left - 6 - ySize.Width, y - ySize.Height / 2);
            }

            // Each series as lines and markers in its own colour.
            for (int n = 0; n < plot.Series.Count; n++)
            {
                double[][] s = plot.Series[n];
                var points = new PointF[Math.Min(s[0].Length, s[1].Length)];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new PointF(px(s[0][i]), py(s[1][i]));
                Color colour = palette[n % palette.Length];
                using (var pen = new Pen(colour, 1.5f))
                using (var brush = new SolidBrush(colour))
                {
                    if (points.Length > 1)
                        g.DrawLines(pen, points);
                    foreach (PointF p in points)
                        g.FillEllipse(brush, p.X - 3, p.Y - 3, 6, 6);
                }
            }
        }
    }
}

namespace ScottPlot.Colormaps
{
    // Placeholder so that `using ScottPlot.Colormaps;` resolves; the code uses no type from it.
    internal static class ColormapsNamespace
    {
    }
}
