/*
 * Tests the tick controller against a local Python script that serves ticks.csv as the HTTP proxy
 * for WebRequest traffic and records each requested URL in Lines. One Datafeed is shared by the
 * whole datafeed collection, while each test gets a new Controller, loads days of ticks and checks
 * the stored ticks, symbol status and bars. The last test checks that SevenZipHelper.Decompress
 * undoes Python's lzma compression.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using AlraDex.MT4.Common;
using SevenZip.Compression.LZMA;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The datafeed stand-in serving tests/ticks.csv, reached through it as the HTTP proxy.
    /// </summary>
    public class Datafeed : StandIn
    {
        public Datafeed() : base("datafeed/datafeed.py", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ticks.csv") + " 0")
        {
            // Polls every 50 ms for up to ten seconds until Lines holds its first line, which is
            // parsed as the proxy port and then cleared.
            var clock = Stopwatch.StartNew();
            while (Lines.Count == 0 && clock.ElapsedMilliseconds < 10000) Thread.Sleep(50);
            lock (Lines)
            {
                Port = int.Parse(Lines[0]);
                Lines.Clear();
            }
            // DefaultWebProxy is process-wide, so every download the controller makes passes
            // through the script.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
            // Mono adds pool threads slowly, and each of the parallel downloads blocks one.
            ThreadPool.SetMinThreads(32, 32);
        }
    }

    /// <summary>
    /// xUnit builds the Datafeed once for this collection and does not run its tests in parallel
    /// with each other.
    /// </summary>
    [CollectionDefinition("datafeed")]
    public class DatafeedCollection : ICollectionFixture<Datafeed>
    {
    }

    [Collection("datafeed")]
    public class TickTests
    {
        private readonly Datafeed _datafeed;
        private readonly Controller _controller = new Controller();

        public TickTests(Datafeed datafeed)
        {
            _datafeed = datafeed;
        }

        [Fact]
        public void LoadTicksStoresEveryTickOfTheDayOnce()
        {
            // Clearing the recorded lines first means only this load's requests are compared.
            lock (_datafeed.Lines) _datafeed.Lines.Clear();
            _controller.LoadTicks("EURUSD", 2014, 3, 13, 2014, 3, 13);
            // One file per hour, 24 in all; the path carries 02 for March, so the URLs use a
            // zero-based month.
            Assert.Equal(Enumerable.Range(0, 24).Select(h => "http://www.dukascopy.com/datafeed/EURUSD/2014/02/13/" + h.ToString("00") + "h_ticks.bi5").OrderBy(u => u), _datafeed.Lines.OrderBy(u => u));
            var ticks = _controller.GetTicks("EURUSD", new DateTime(2014, 3, 13), new DateTime(2014, 3, 13));
            Assert.Equal(6, ticks.Count);
            var tick = ticks[4];
            Assert.Equal(new DateTime(2014, 3, 13, 17, 30, 0, 500), tick.TimeStamp);
            Assert.Equal(new DateTime(2014, 3, 13, 17, 30, 0), tick.MinuteTimeStamp);
            Assert.Equal(new object[] { "EURUSD", 1.3876, 1.3875, 1.0, 0.5, 2UL }, new object[] { tick.Symbol, Math.Round(tick.Ask, 5), Math.Round(tick.Bid, 5), tick.AskVolume, tick.BidVolume, tick.Volume });
            // Two ticks sharing the 10:00:10 time stamp are both kept.
            Assert.Equal(2, ticks.Count(t => t.TimeStamp == new DateTime(2014, 3, 13, 10, 0, 10)));
            _controller.LoadTicks("EURUSD", 2014, 3, 13, 2014, 3, 13);
            // Loading the same day again leaves the count at six rather than adding duplicates.
            Assert.Equal(6, _controller.GetTicks("EURUSD", new DateTime(2014, 3, 13), new DateTime(2014, 3, 13)).Count);
            // A reload whose downloads fail keeps the stored ticks.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            _controller.LoadTicks("EURUSD", 2014, 3, 13, 2014, 3, 13);
            // The proxy is set back because it is shared with the other tests.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + _datafeed.Port);
            Assert.Equal(6, _controller.GetTicks("EURUSD", new DateTime(2014, 3, 13), new DateTime(2014, 3, 13)).Count);
            // A yen pair's prices come in steps of 0.001.
            _controller.LoadTicks("USDJPY", 2014, 3, 13, 2014, 3, 13);
            tick = _controller.GetTicks("USDJPY", new DateTime(2014, 3, 13), new DateTime(2014, 3, 13)).Single();
            Assert.Equal(new[] { 102.345, 102.335 }, new[] { Math.Round(tick.Ask, 3), Math.Round(tick.Bid, 3) });
            _controller.LoadTicks("XXXYYY", 2014, 3, 13, 2014, 3, 13);
            Assert.Empty(_controller.GetTicks("XXXYYY", new DateTime(2014, 3, 1), new DateTime(2014, 3, 31)));
        }

        [Fact]
        public void SymbolStatusGivesTheFirstAndLastStoredTicks()
        {
            _controller.LoadTicks("EURUSD", 2014, 3, 12, 2014, 3, 14);
            var status = _controller.GetSymbolStatus("EURUSD");
            Assert.Equal(new DateTime(2014, 3, 12, 23, 59, 59), status.FirstDateTime);
            // The loaded range runs from the last second of the 12th to half a second into the
            // 14th.
            Assert.Equal(new DateTime(2014, 3, 14, 0, 0, 0, 500), status.LastDateTime);
            status = _controller.GetSymbolStatus("NOSUCH");
            Assert.Equal(DateTime.MinValue, status.FirstDateTime);
            Assert.Equal(DateTime.MinValue, status.LastDateTime);
        }

        [Fact]
        public void GetTicksReadsThroughTheWholeLastDayInTimeOrder()
        {
            _controller.LoadTicks("EURUSD", 2014, 3, 12, 2014, 3, 14);
            // The end date is midnight of the 13th, yet ticks up to hour 23 come back, so the
            // whole end day is read; starting at 10:00 leaves five of the day's six ticks.
            var ticks = _controller.GetTicks("EURUSD", new DateTime(2014, 3, 13, 10, 0, 0), new DateTime(2014, 3, 13));
            Assert.Equal(new[] { 10, 10, 10, 17, 23 }, ticks.Select(t => t.TimeStamp.Hour));
            Assert.Equal(ticks.Select(t => t.TimeStamp).OrderBy(t => t), ticks.Select(t => t.TimeStamp));
            Assert.Equal(ticks.Select(t => t.TimeStamp).OrderBy(t => t), _controller.GetBars("EURUSD", new DateTime(2014, 3, 13, 10, 0, 0), new DateTime(2014, 3, 13)).Select(t => t.TimeStamp).OrderBy(t => t));
        }

        [Fact]
        public void AnImpossibleDateThrows()
        {
            // The 30th of February fails with the exception DateTime's constructor throws for an
            // invalid day.
            Assert.Throws<ArgumentOutOfRangeException>(() => _controller.LoadTicks("EURUSD", 2014, 2, 30, 2014, 3, 1));
        }

        [Fact]
        public void DecompressGivesBackTheCompressedBytes()
        {
            var data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7 % 251)).ToArray();
            // FORMAT_ALONE writes the .lzma layout, a header followed by the LZMA stream, which
            // Decompress reads.
            var python = Process.Start(new ProcessStartInfo("python3", "-c \"import lzma,sys; sys.stdout.buffer.write(lzma.compress(sys.stdin.buffer.read(), format=lzma.FORMAT_ALONE))\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            python.StandardInput.BaseStream.Write(data, 0, data.Length);
            // Python reads stdin to its end before writing, so the input is closed before the
            // output is read.
            python.StandardInput.Close();
            var compressed = new MemoryStream();
            python.StandardOutput.BaseStream.CopyTo(compressed);
            Assert.Equal(data, SevenZipHelper.Decompress(compressed.ToArray()));
        }
    }
}
