/*
 * Runs the two example programs end to end: the console chart example writes a history file and
 * prints its bars, and the replay window plays a chart built in memory. The console test swaps
 * Console.Out for a StringWriter and reads the printed lines back. The window test drives the
 * transport buttons through Ui and reads the bar label after each step.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlraDex.MT4.Common.Models;
using TransportExample;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another, never at the same time.
    /// </summary>
    [Collection("datafeed")]
    public class ExampleTests
    {
        [Fact]
        public void ChartExamplePrintsTheBarsOfTheFileItWrote()
        {
            var folder = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var output = new StringWriter();
            var console = Console.Out;
            // Output is captured only for the length of the Main call, and the finally block puts
            // the real console back even if Main throws.
            Console.SetOut(output);
            try
            {
                ChartExample.Program.Main(new[] { "EURUSD", "2014-03-13", "2014-03-13", "Time", "60", "2", folder });
            }
            finally
            {
                Console.SetOut(console);
            }
            // The first line is the file header and each following line is one bar.
            var lines = output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("6 ticks; " + folder + "/EURUSD2.hst: version 400, AlraDex, EURUSD period 2, 5 digits, 4 bars", lines[0]);
            Assert.Equal("2014-03-13 10:00:00 O 1.38720 H 1.38740 L 1.38720 C 1.38740 V 8", lines[2]);
            // Characters 11 and 12 of a bar line are the hour, so the four bars start at hours 00,
            // 10, 17 and 23.
            Assert.Equal(new[] { "00", "10", "17", "23" }, lines.Skip(1).Select(l => l.Substring(11, 2)));
        }

        [Fact]
        public void TransportWindowReplaysTheChart()
        {
            var ten = new DateTime(2014, 3, 13, 10, 0, 0);
            var symbol = new Symbol { Name = "EURUSD", Digits = 5 };
            // Sixty ticks arrive 10 seconds apart, covering ten minutes; tick i has bid 1.1 +
            // i/10000 and ask 0.0002 higher, so the first bid is 1.1001.
            for (var i = 1; i <= 60; i++) symbol.AddTick(ten.AddSeconds(i * 10), 1.1 + i / 10000.0, 1.1002 + i / 10000.0, 1);
            var chart = new Chart { Symbol = symbol, ChartType = AlraDex.MT4.Common.ChartType.Time, PeriodMinutes = 1, OfflinePeriodMinutes = 2, HistoryFolderPath = Path.GetTempPath() };
            // Replay starts at the first tick, so a single one-minute bar exists with O, H, L and
            // C all at that first bid of 1.10010.
            chart.Start(true, ten.AddSeconds(10));
            var window = Ui.Do(() => { var w = new ReplayWindow(chart); w.Show(); return w; });
            Func<string> label = () => Ui.Do(() => window.LabelBars.Text);
            Assert.Equal("1 bars; live bar 2014-03-13 10:00 O 1.10010 H 1.10010 L 1.10010 C 1.10010", label());
            Ui.Click(window.Transport.buttonStartStop);
            Assert.Equal("Stop", Ui.Do(() => window.Transport.buttonStartStop.Text));
            // Playback moves forward on its own until a second bar appears, within WaitFor's five
            // seconds.
            Ui.WaitFor(() => window.LabelBars.Text.StartsWith("2 bars"));
            Ui.Click(window.Transport.buttonStartStop);
            Assert.Equal("Play", Ui.Do(() => window.Transport.buttonStartStop.Text));
            var bars = chart.Bars.Count;
            System.Threading.Thread.Sleep(300);
            // After Stop, 300 ms pass with no new bars, which shows that playback really stopped.
            Assert.Equal(bars, chart.Bars.Count);
            Ui.Click(window.Transport.buttonForward);
            // Each forward or back press moves the replay by exactly one bar.
            Assert.StartsWith(bars + 1 + " bars", label());
            Ui.Click(window.Transport.buttonBack);
            Assert.StartsWith(bars + " bars", label());
            Ui.Do(() => window.Transport.dateTimeFrom.Value = ten.AddMinutes(5));
            // Moving the start time five minutes on replays one-minute bars from the first minute
            // through the fifth minute after it, giving 6 bars.
            Assert.StartsWith("6 bars; live bar 2014-03-13 10:05", label());
            Ui.Do(window.Close);
        }
    }
}
