/*
 * Tests that build charts from hand-made ticks and check the bars of each chart type, the history
 * file written for them, reading such files back, and the replay transport. Each test gets its own
 * temp folder, and the Chart helper turns arrays of seconds after Ten and bids into a symbol whose
 * asks sit 0.0002 above the bids. The same size is put into every size field, so the chart type
 * alone decides which one counts. Start(false) builds all ticks at once; Start(true, cutoff)
 * builds up to a time, and the transport commands then move that cutoff.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlraDex.MT4.Common;
using AlraDex.MT4.Common.Models;
using AlraDex.MT4.Common.Services;
using Xunit;

namespace Tests
{
    public class ChartTests
    {
        private static readonly DateTime Ten = new DateTime(2014, 3, 13, 10, 0, 0);
        /// <summary>
        /// xUnit creates a new instance for each test, so every test writes into its own folder and
        /// history files never collide.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "charts-" + Guid.NewGuid()) + "/";

        public ChartTests()
        {
            Directory.CreateDirectory(_folder);
        }

        /// <summary>A chart of ticks at the given seconds after 10:00 with the given bids.</summary>
        private Chart Chart(ChartType type, double size, int[] seconds, double[] bids, ulong volume = 2)
        {
            var symbol = new Symbol { Name = "EURUSD", Digits = 5 };
            for (var i = 0; i < seconds.Length; i++)
                symbol.AddTick(Ten.AddSeconds(seconds[i]), bids[i], bids[i] + 0.0002, volume);
            // PeriodMinutes truncates the size, so a Range size of 0.25 gives PeriodMinutes 0;
            // that field only matters for Time charts.
            return new Chart
            {
                Symbol = symbol, ChartType = type, PeriodMinutes = (int)size, RangeSize = size, RenkoBrickSize = size,
                TickVolumeSize = size, OfflinePeriodMinutes = 2, Digits = 5, HistoryFolderPath = _folder,
            };
        }

        /// <summary>
        /// Boxed into object arrays so Assert.Equal compares the four prices element by element.
        /// </summary>
        private static object[] Ohlc(Bar bar) => new object[] { bar.Open, bar.High, bar.Low, bar.Close };

        [Fact]
        public void TimeBarsStartOnThePeriod()
        {
            // Ticks at 10, 100 and 290 s fall in the 10:00 period, 310 and 500 s in 10:05, and 620
            // and 720 s in 10:10, giving three bars.
            var chart = Chart(ChartType.Time, 5, new[] { 10, 100, 290, 310, 500, 620, 720 }, new[] { 1.1, 1.3, 1.2, 1.25, 1.15, 1.4, 1.35 });
            chart.Start(false);
            Assert.Equal(new[] { Ten, Ten.AddMinutes(5), Ten.AddMinutes(10) }, chart.Bars.Select(b => b.StartTime));
            // Open is the first bid and close the last: 1.1 rises to 1.3 and ends at 1.2.
            Assert.Equal(new object[] { 1.1, 1.3, 1.1, 1.2 }, Ohlc(chart.Bars[0]));
            Assert.Equal(new object[] { 1.25, 1.25, 1.15, 1.15 }, Ohlc(chart.Bars[1]));
            Assert.Equal(new object[] { 1.4, 1.4, 1.35, 1.35 }, Ohlc(chart.Bars[2]));
            // Three, two and two ticks at volume 2 each.
            Assert.Equal(new ulong[] { 6, 4, 4 }, chart.Bars.Select(b => b.Volume));
        }

        [Fact]
        public void RangeBarsCloseExactlyOneRangeFromTheirExtreme()
        {
            // Prices are multiples of 1/8, exact in binary, so the doubles compare exactly. The
            // jump from 1.25 to 1.875 fills bars to 1.5 and 1.75 and leaves a third open with high
            // 1.875; the drop to 1.25 closes it at 1.875 - 0.25 = 1.625, adds a full bar down to
            // 1.375, and the last bar stays open at 1.25.
            var chart = Chart(ChartType.Range, 0.25, new[] { 1, 2, 3, 4, 5 }, new[] { 1.0, 1.125, 1.25, 1.875, 1.25 });
            chart.Start(false);
            Assert.Equal(new[]
            {
                new[] { 1.0, 1.25, 1.0, 1.25 }, new[] { 1.25, 1.5, 1.25, 1.5 }, new[] { 1.5, 1.75, 1.5, 1.75 },
                new[] { 1.75, 1.875, 1.625, 1.625 }, new[] { 1.625, 1.625, 1.375, 1.375 }, new[] { 1.375, 1.375, 1.25, 1.25 },
            }, chart.Bars.Select(b => new[] { b.Open, b.High, b.Low, b.Close }));
        }

        [Fact]
        public void RenkoBricksAreOneBrickSizeWithWicksOnlyWhenShown()
        {
            foreach (var wicks in new[] { false, true })
            {
                // The dip to 0.9 stays inside the first brick, so it shows only as that brick's
                // low when wicks are on. After the rise to 1.6 the fall to 0.95 turns down, and
                // the down brick runs from 1.25 to 1.0 instead of starting at 1.5.
                var chart = Chart(ChartType.Renko, 0.25, new[] { 1, 2, 3, 4, 5 }, new[] { 1.0, 0.9, 1.25, 1.6, 0.95 });
                chart.RenkoShowWicks = wicks;
                chart.Start(false);
                Assert.Equal(new object[] { 1.0, 1.25, wicks ? 0.9 : 1.0, 1.25 }, Ohlc(chart.Bars[0]));
                Assert.Equal(new object[] { 1.25, 1.5, 1.25, 1.5 }, Ohlc(chart.Bars[1]));
                Assert.Equal(new[] { 1.25, 1.0 }, new[] { chart.Bars[2].Open, chart.Bars[2].Close });
                Assert.Equal(4, chart.Bars.Count);
            }
        }

        [Fact]
        public void TickVolumeBarsHoldTheirSizeInTicks()
        {
            // Each tick has volume 9, yet the bars report 3, 3 and 2, so volume here counts ticks;
            // eight ticks split 3 + 3 + 2, and the bars open on the 1st, 4th and 7th bids.
            var chart = Chart(ChartType.TickVolume, 3, Enumerable.Range(1, 8).ToArray(), Enumerable.Range(1, 8).Select(i => 1 + i / 100.0).ToArray(), 9);
            chart.Start(false);
            Assert.Equal(new ulong[] { 3, 3, 2 }, chart.Bars.Select(b => b.Volume));
            Assert.Equal(new[] { 1.01, 1.04, 1.07 }, chart.Bars.Select(b => b.Open));
        }

        [Fact]
        public void TheHistoryFileHoldsTheBarsAndReadsBack()
        {
            var chart = Chart(ChartType.Time, 5, new[] { 10, 100, 310, 620 }, new[] { 1.1, 1.3, 1.25, 1.4 });
            var changes = 0;
            chart.PropertyChanged += (sender, args) => changes += args.PropertyName == AlraDex.MT4.Common.Models.Chart.BarsChangedEvent ? 1 : 0;
            // Each Start raises one bars-changed notification, and the second Start rebuilds
            // rather than appends, as the file still holds three bars.
            chart.Start(false);
            chart.Start(false);
            Assert.Equal(2, changes);
            var path = _folder + "EURUSD2.hst";
            var bytes = File.ReadAllBytes(path);
            // A 148-byte header, then three bars of 44 bytes each: a 4-byte time, four 8-byte
            // prices and an 8-byte volume.
            Assert.Equal(148 + 3 * 44, bytes.Length);
            Assert.Equal(400, BitConverter.ToInt32(bytes, 0));
            Assert.Equal("AlraDex", System.Text.Encoding.ASCII.GetString(bytes, 4, 7));
            // The symbol field is padded with zero bytes after the name.
            Assert.Equal("EURUSD\0", System.Text.Encoding.ASCII.GetString(bytes, 68, 7));
            // The period field holds the offline period 2, not the build period, followed by the
            // digits.
            Assert.Equal(new[] { 2, 5 }, new[] { BitConverter.ToInt32(bytes, 80), BitConverter.ToInt32(bytes, 84) });
            // The second bar's time as a 32-bit Unix time, straight after the first 44-byte bar.
            Assert.Equal(Utilities.DateTimeToUnix(Ten.AddMinutes(5)), BitConverter.ToInt32(bytes, 148 + 44));
            var file = Mt4Service.ReadHistoryFile(path);
            Assert.Equal(new object[] { 400, "AlraDex", "EURUSD", 2, 5 }, new object[] { file.HistoryFileHeader.Version, file.HistoryFileHeader.Copyright, file.HistoryFileHeader.Symbol, file.HistoryFileHeader.Period, file.HistoryFileHeader.Digits });
            Assert.Equal(chart.Bars.Select(b => new object[] { b.StartTime, b.Open, b.High, b.Low, b.Close, b.Volume }),
                file.HistoryFileBars.Select(b => new object[] { b.StartTime, b.Open, b.High, b.Low, b.Close, b.Volume }));
            // With a second argument of 1 only one bar comes back.
            Assert.Single(Mt4Service.ReadHistoryFile(path, 1).HistoryFileBars);
        }

        [Fact]
        public void ReadHistoryFileReadsVersion401AndLogsAMissingFile()
        {
            var path = _folder + "GBPUSD60.hst";
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // A version 401 bar is written as an 8-byte time, four doubles, an 8-byte tick
                // volume, a 4-byte spread and an 8-byte real volume, 60 bytes in all, after the
                // 148-byte header.
                writer.Write(401);
                writer.Write(new byte[144]);
                writer.Write(1394704800L);
                foreach (var price in new[] { 1.1, 1.3, 1.0, 1.2 }) writer.Write(price);
                writer.Write(42L);
                writer.Write(3);
                writer.Write(7L);
            }
            var bar = Mt4Service.ReadHistoryFile(path).HistoryFileBars.Single();
            Assert.Equal(new object[] { Ten, 1.1, 1.3, 1.0, 1.2, 42UL, 3, 7UL }, new object[] { bar.StartTime, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume, bar.Spread, bar.RealVolume });
            // The log length is taken first so that only lines written by the next read are
            // searched.
            var log = Logs.Length(Logs.Common);
            // A missing file gives a result whose header is null instead of throwing.
            Assert.Null(Mt4Service.ReadHistoryFile(_folder + "missing.hst").HistoryFileHeader);
            Assert.Contains("Error reading " + _folder + "missing.hst", Logs.Since(Logs.Common, log));
        }

        [Fact]
        public void ReplayBuildsUpToTheCutoffAndMovesWithTheTransport()
        {
            // Ticks every 10 s from 5 to 595 s, six per minute over ten minutes, with bids rising
            // 0.0001 per tick.
            var seconds = Enumerable.Range(0, 60).Select(i => 5 + i * 10).ToArray();
            var chart = Chart(ChartType.Time, 1, seconds, seconds.Select(s => 1 + s / 100000.0).ToArray());
            // The cutoff at 125 s takes ticks up to 10:02:05, which lie in the 10:00, 10:01 and
            // 10:02 minutes, so three bars, the live one ending on the cutoff tick.
            chart.Start(true, Ten.AddSeconds(125));
            Assert.Equal(3, chart.Bars.Count);
            Assert.Equal(Ten.AddSeconds(125), chart.LiveBar.LastTickTimeStamp);
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.StartStop);
            Assert.True(chart.IsPlaying);
            Ui.WaitFor(() => chart.Bars.Count >= 4);
            Assert.True(chart.BuildBarsToDateTime > Ten.AddSeconds(145));
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.StartStop);
            Assert.False(chart.IsPlaying);
            // Leaves time for any timer build already under way to finish before the bars are
            // checked.
            Thread.Sleep(200);
            // Each bar holds its ticks once, though a timer build stopped just after its first tick.
            Assert.All(chart.Bars, bar => Assert.Equal((ulong)chart.Symbol.Ticks.Count(t => t.MinuteTimeStamp == bar.MinuteTimeStamp && t.TimeStamp <= chart.LastTickAdded.TimeStamp) * 2, bar.Volume));
            var count = chart.Bars.Count;
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.ForwardBar);
            // ForwardBar adds exactly one bar.
            Assert.Equal(count + 1, chart.Bars.Count);
            var length = new FileInfo(_folder + "EURUSD2.hst").Length;
            var previous = chart.Bars[chart.Bars.Count - 2];
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.BackBar);
            Assert.Equal(count, chart.Bars.Count);
            // BackBar removes the bar and trims its 44-byte record from the file, and the cutoff
            // moves to the last tick of the bar before.
            Assert.Equal(length - 44, new FileInfo(_folder + "EURUSD2.hst").Length);
            Assert.Equal(previous.LastTickTimeStamp, chart.BuildBarsToDateTime);
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.SetDateTime, Ten.AddSeconds(70));
            // A cutoff at 70 s takes ticks up to 10:01:05, covering only the 10:00 and 10:01
            // minutes.
            Assert.Equal(2, chart.Bars.Count);
            // At one bar there is none to step back to.
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.BackBar);
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.BackBar);
            Assert.Single(chart.Bars);
            // With no time given, the cutoff covers every tick: 60 ticks over ten minutes give ten
            // bars.
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.SetDateTime);
            Assert.Equal(10, chart.Bars.Count);
            // After a full Start(false) the transport does nothing: StartStop does not start
            // playing and BackBar removes no bar.
            chart.Start(false);
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.StartStop);
            chart.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.BackBar);
            Assert.False(chart.IsPlaying);
            Assert.Equal(10, chart.Bars.Count);

            // A Range chart replayed bar by bar, or played, ends with the bars of a one-shot build;
            // each tick moves less than the range, so it closes at most one bar.
            var bids = Enumerable.Range(0, 60).Select(i => 1 + Math.Abs(i % 20 - 10) * 0.0002).ToArray();
            // Bids go from 1.002 down to 1.0 and back every 20 ticks in steps of 0.0002.
            var oneShot = Chart(ChartType.Range, 0.0005, seconds, bids);
            oneShot.Start(false);
            var stepped = Chart(ChartType.Range, 0.0005, seconds, bids);
            stepped.Start(true, Ten.AddSeconds(5));
            // Steps until the last tick, at 595 s, is added; the cap of 60 steps ends the loop
            // even if a step adds no tick.
            for (var i = 0; i < 60 && stepped.LastTickAdded.TimeStamp < Ten.AddSeconds(595); i++)
                stepped.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.ForwardBar);
            var played = Chart(ChartType.Range, 0.0005, seconds, bids);
            played.Start(true, Ten.AddSeconds(5));
            played.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.StartStop);
            // Commands sent while it plays wait for the timer's build, and builds never overlap.
            for (var i = 0; i < 300; i++, Thread.Sleep(i % 7))
                played.TransportCommand(AlraDex.MT4.Common.Models.Chart.TransportCommandValue.SetDateTime, Ten.AddSeconds(i % 60 * 10));
            played.ReplaySpeed = 300;
            Ui.WaitFor(() => played.LastTickAdded.TimeStamp == Ten.AddSeconds(595));
            // Stopped so no timer build changes the bars while they are compared.
            played.StopReplay();
            foreach (var replayed in new[] { stepped, played })
                Assert.Equal(oneShot.Bars.Select(b => new object[] { b.StartTime, b.Open, b.High, b.Low, b.Close, b.Volume }),
                    replayed.Bars.Select(b => new object[] { b.StartTime, b.Open, b.High, b.Low, b.Close, b.Volume }));
        }
    }
}
