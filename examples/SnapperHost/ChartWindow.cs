// Stand-in for a MetaTrader 4 chart window: a window titled like one, whose panel is the chart's
// frame that the indicator attaches to, and which it leaves when the window closes.
using System;
using System.Drawing;
using System.Windows.Forms;
using AlraDex.MT4.Common;
using AlraDex.MT4.Snapper;

namespace SnapperHost
{
    /// <summary>
    /// Start: SnapperHost SYMBOL PERIOD_MINUTES SCREENSHOTS_FOLDER CORNER
    /// </summary>
    public class ChartWindow : Form
    {
        public readonly Panel Frame = new Panel { Dock = DockStyle.Fill, BackColor = Color.Black };

        public ChartWindow(string symbol, int periodMinutes, string screenshotsFolder, int corner)
        {
            Text = symbol + "," + periodMinutes.ToPeriodText();
            ClientSize = new Size(800, 500);
            Frame.Paint += FrameOnPaint;
            Controls.Add(Frame);
            Shown += (sender, args) => Indicator.Init(Frame.Handle, symbol, periodMinutes, screenshotsFolder, corner);
            FormClosed += (sender, args) => Indicator.DeInit(Frame.Handle);
        }

        private void FrameOnPaint(object sender, PaintEventArgs e)
        {
            var random = new Random(1);
            var price = Frame.Height / 2;
            for (var x = 10; x < Frame.Width - 10; x += 12)
            {
                var open = price;
                price += random.Next(-15, 16);
                var brush = price < open ? Brushes.LimeGreen : Brushes.Red;
                e.Graphics.FillRectangle(brush, x, Math.Min(open, price), 8, Math.Abs(price - open) + 1);
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new ChartWindow(args[0], int.Parse(args[1]), args[2], int.Parse(args[3])));
        }
    }
}
