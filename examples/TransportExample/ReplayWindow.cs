/*
 * Loads a symbol's ticks for a date span, builds a one-minute Time chart in replay mode from the
 * first tick, and opens a window whose Transport bar steers that replay. Each click or date change
 * goes through Command, which forwards it to the chart, copies the chart's playing state onto the
 * start/stop button and redraws the bar label. The chart's bars-changed notifications are passed
 * onto the window's thread with BeginInvoke before ShowBars reads the chart.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using AlraDex.MT4.Common;
using AlraDex.MT4.Common.Models;
using SuperFlatUI;

namespace TransportExample
{
    /// <summary>
    /// The Transport bar driving a chart's replay: its buttons and date picker send the chart's
    /// transport commands, and a label shows the bars whenever they change.
    /// Start: TransportExample SYMBOL FROM TO HISTORY_FOLDER (dates as yyyy-MM-dd)
    /// </summary>
    public class ReplayWindow : Form
    {
        public readonly Transport Transport = new Transport { Location = new Point(10, 10) };
        public readonly Label LabelBars = new Label { Location = new Point(10, 80), AutoSize = true };
        private readonly Chart _chart;

        public ReplayWindow(Chart chart)
        {
            _chart = chart;
            Text = "Replay " + chart.Symbol.Name;
            ClientSize = new Size(560, 120);
            Controls.Add(Transport);
            Controls.Add(LabelBars);
            // Set before the ValueChanged handler is attached, so seeding the picker with the
            // chart's cutoff does not send a SetDateTime command.
            Transport.dateTimeFrom.Value = chart.BuildBarsToDateTime;
            Transport.buttonBack.Click += (sender, args) => Command(Chart.TransportCommandValue.BackBar);
            Transport.buttonStartStop.Click += (sender, args) => Command(Chart.TransportCommandValue.StartStop);
            Transport.buttonForward.Click += (sender, args) => Command(Chart.TransportCommandValue.ForwardBar);
            Transport.dateTimeFrom.ValueChanged += (sender, args) => Command(Chart.TransportCommandValue.SetDateTime, Transport.dateTimeFrom.Value);
            chart.PropertyChanged += (sender, args) =>
            {
                // BeginInvoke throws while the window has no handle, so changes before then are
                // skipped; the Load handler draws the bars once the window exists.
                if (args.PropertyName == Chart.BarsChangedEvent && IsHandleCreated)
                    BeginInvoke((Action)ShowBars);
            };
            Load += (sender, args) => ShowBars();
        }

        private void Command(Chart.TransportCommandValue command, DateTime? dateTime = null)
        {
            _chart.TransportCommand(command, dateTime);
            // Read back after the command, so the button shows the state the chart actually ended
            // in rather than the one the click asked for.
            Transport.IsButtonPlayMode = _chart.IsPlaying;
            ShowBars();
        }

        private void ShowBars()
        {
            // Read once into a local; LiveBar can be null, and then the label shows only the bar
            // count.
            var bar = _chart.LiveBar;
            LabelBars.Text = _chart.Bars.Count + " bars" + (bar == null ? "" : string.Format(
                "; live bar {0:yyyy-MM-dd HH:mm} O {1} H {2} L {3} C {4}", bar.StartTime, bar.Open.PriceToString(5),
                bar.High.PriceToString(5), bar.Low.PriceToString(5), bar.Close.PriceToString(5)));
        }

        [STAThread]
        public static void Main(string[] args)
        {
            var from = DateTime.Parse(args[1], CultureInfo.InvariantCulture);
            var to = DateTime.Parse(args[2], CultureInfo.InvariantCulture);
            var controller = new Controller();
            controller.LoadTicks(args[0], from.Year, from.Month, from.Day, to.Year, to.Month, to.Day);
            var symbol = new Symbol { Name = args[0], Digits = 5 };
            foreach (var tick in controller.GetTicks(args[0], from, to))
                symbol.AddTick(tick.TimeStamp, tick.Bid, tick.Ask, tick.Volume);

            // PeriodMinutes 1 builds one-minute bars, while OfflinePeriodMinutes 2 is the period
            // written into the offline history file.
            var chart = new Chart { Symbol = symbol, Digits = 5, ChartType = ChartType.Time, PeriodMinutes = 1, OfflinePeriodMinutes = 2, HistoryFolderPath = args[3].TrimEnd('/') + "/" };
            // Replay begins at the earliest loaded tick, or at FROM when none loaded, since Min
            // would throw on an empty sequence.
            chart.Start(true, symbol.Ticks.Any() ? symbol.Ticks.Min(t => t.TimeStamp) : from);
            Application.Run(new ReplayWindow(chart));
        }
    }
}
