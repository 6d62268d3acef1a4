/*
 * Tests for Symbol's tick rounding and history, Mt4Service's history files and symbol listing, its
 * per-frame message queue, and the lookup, refresh and closing of offline chart windows in an MDI
 * form. Each test builds its own temporary folder, MessageStack or windows, and reads window
 * handles inside Ui.Do before handing them to the service.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlraDex.MT4.Common;
using AlraDex.MT4.Common.Models;
using AlraDex.MT4.Common.Services;
using Xunit;

namespace Tests
{
    public class TerminalTests
    {
        [Fact]
        public void AddTickRoundsAndKeepsThePreviousTickAndClearBarDataEmptiesThem()
        {
            // With Digits = 3, bid 1.23456 and ask 1.23471 both round to 1.235, and the 10:15:42
            // time stamp truncates to the 10:15:00 minute.
            var symbol = new Symbol { Digits = 3 };
            var first = symbol.AddTick(new DateTime(2014, 3, 13, 10, 15, 42), 1.23456, 1.23471, 4);
            var second = symbol.AddTick(new DateTime(2014, 3, 13, 10, 16, 1), 1.5, 1.6, 1);
            Assert.Equal(new object[] { 1.235, 1.235, new DateTime(2014, 3, 13, 10, 15, 0), 4UL }, new object[] { first.Bid, first.Ask, first.MinuteTimeStamp, first.Volume });
            Assert.Same(first, symbol.PreviousTickAdded);
            Assert.Same(second, symbol.LastTickAdded);
            var chart = new Chart { Symbol = symbol };
            Mt4Service.ClearBarData(chart);
            Assert.Empty(chart.Symbol.Ticks);
        }

        /// <summary>
        /// Each test instance gets a new folder name; the trailing slash lets file names be joined
        /// by plain concatenation, as in _folder + "symbols.sel".
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "terminal-" + Guid.NewGuid()) + "/";
        /// <summary>
        /// Offline period 2 gives the EURUSD,M2 titles matched in the UI test and the "EURUSD,2"
        /// OpenChart payload; PeriodMinutes 5 goes into the rates request.
        /// </summary>
        private readonly Chart _chart = new Chart { Symbol = new Symbol { Name = "EURUSD" }, PeriodMinutes = 5, OfflinePeriodMinutes = 2 };

        [Fact]
        public void GetSymbolsListsTheSelectedAndTheOfflineSymbols()
        {
            Directory.CreateDirectory(_folder);
            // Writes GBPUSD files at 2 and 60 minutes and AUDUSD at 7, but only the 2 and 7 minute
            // files come back from GetSymbols.
            foreach (var period in new[] { 2, 60, 7 })
                Mt4Service.CreateHistoryFile(_folder, new Chart { Symbol = new Symbol { Name = period == 7 ? "AUDUSD" : "GBPUSD" }, OfflinePeriodMinutes = period });
            var log = Logs.Length(Logs.Common);
            Assert.Equal(new[] { "AUDUSD 7 AUDUSD7.hst", "GBPUSD 2 GBPUSD2.hst" }, Mt4Service.GetSymbols(_folder, true).Select(s => s.Name + " " + s.PeriodInMinutes + " " + s.OfflineFilename));
            // With no symbols.sel yet, the read error is logged and the offline symbols are still
            // returned.
            Assert.Contains("Error reading " + _folder + "symbols.sel", Logs.Since(Logs.Common, log));
            using (var writer = new BinaryWriter(File.Create(_folder + "symbols.sel")))
            {
                // symbols.sel holds one int followed by each name in a 128-byte field.
                writer.Write(1);
                foreach (var name in new[] { "USDJPY", "EURUSD" })
                    writer.Write(Utilities.StringToByteArray(name, 128));
            }
            var symbols = Mt4Service.GetSymbols(_folder, true);
            // Selected and offline symbols are merged and sorted by name; selected ones have
            // period 0, IsOffline false and Digits 5.
            Assert.Equal(new[] { "AUDUSD 7 True 0", "EURUSD 0 False 5", "GBPUSD 2 True 0", "USDJPY 0 False 5" }, symbols.Select(s => s.Name + " " + s.PeriodInMinutes + " " + s.IsOffline + " " + s.Digits));
            Assert.Equal(new[] { "EURUSD", "USDJPY" }, Mt4Service.GetSymbols(_folder, false).Select(s => s.Name));
        }

        [Fact]
        public void MessagesQueueForTheirFrameAndPopInOrder()
        {
            var stack = new MessageStack();
            IntPtr frame = (IntPtr)7, other = (IntPtr)8;
            Mt4Service.AddMessage(stack, frame, Mt4Service.BUTTON_CLICK, "a");
            Mt4Service.AddMessage(stack, other, Mt4Service.BUTTON_CLICK, "a");
            Mt4Service.OpenChart(frame, stack, _chart);
            Mt4Service.Terminal(stack, frame, "hello");
            var changed = "";
            _chart.PropertyChanged += (sender, args) => changed = args.PropertyName;
            // Pops as "1|EURUSD 5 1394668800 1394755200": both UTC midnights in Unix seconds, the
            // second 86400 after the first.
            Mt4Service.RequestRates(stack, frame, _chart, new DateTime(2014, 3, 13, 0, 0, 0, DateTimeKind.Utc), new DateTime(2014, 3, 14, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal("Requesting history...", _chart.StatusText);
            Assert.Equal(Chart.StatusTextChangedEvent, changed);
            // Each pop returns the oldest message for that frame as type|payload, and an empty
            // string once its queue is empty.
            Assert.Equal(new[] { "2|a", "5|EURUSD,2", "3|hello", "1|EURUSD 5 1394668800 1394755200", "" },
                Enumerable.Range(0, 5).Select(i => Mt4Service.PopMessage(stack, frame)));
            Assert.Equal(new[] { "2|a", "" }, new[] { Mt4Service.PopMessage(stack, other), Mt4Service.PopMessage(stack, other) });
        }

        [Fact]
        public void TheTerminalsWindowsAreFoundFromTheirTitlesAndFrames()
        {
            var windows = Ui.Do(() =>
            {
                var terminal = new Form { IsMdiContainer = true, Text = "Terminal", Size = new System.Drawing.Size(900, 700) };
                // Children 1 and 3 share the EURUSD offline title with a GBPUSD child between
                // them; each child's docked Panel is the frame handle.
                var children = new[] { "EURUSD,M2 (offline)", "GBPUSD,M2 (offline)", "EURUSD,M2 (offline)" }.Select(title =>
                {
                    var child = new Form { MdiParent = terminal, Text = title };
                    child.Controls.Add(new Panel { Dock = DockStyle.Fill });
                    return child;
                }).ToArray();
                terminal.Show();
                foreach (var child in children) child.Show();
                return new[] { terminal }.Concat(children).ToArray();
            });
            var main = windows[0];
            var mdi = Ui.Do(() => main.Controls.OfType<MdiClient>().Single().Handle);
            var charts = Ui.Do(() => new[] { windows[1].Handle, windows[3].Handle });
            var frames = Ui.Do(() => new[] { windows[1].Controls[0].Handle, windows[3].Controls[0].Handle });
            // Zero handles are dropped before comparing with both EURUSD windows.
            Assert.Equal(charts.OrderBy(h => (long)h), Mt4Service.GetWindowHandlesForOfflineChart(mdi, _chart).Where(h => h != IntPtr.Zero).OrderBy(h => (long)h));
            Assert.Contains(Mt4Service.GetWindowHandleForOfflineChart(mdi, _chart), charts);
            Assert.Contains(Mt4Service.GetFrameHandleForOfflineChart(mdi, _chart), frames);
            Assert.Equal(frames.OrderBy(h => (long)h), Mt4Service.GetFrameHandlesForOfflineChart(mdi, _chart).OrderBy(h => (long)h));
            var mainHandle = Ui.Do(() => main.Handle);
            Assert.True(Mt4Service.DoesControlExistWithTitleLike(mainHandle, "GBPUSD,M2"));
            Assert.False(Mt4Service.DoesControlExistWithTitleLike(mainHandle, "USDJPY"));
            Mt4Service.RefreshCharts(mdi, _chart);
            var controller = new CommonBase { Symbols = new System.Collections.Generic.List<Symbol>() };
            // Setting only the frame handle makes the controller report the main form, the chart
            // form holding that frame and the MdiClient.
            controller.ControllerHostFrameHandle = frames[0];
            Assert.Equal(new[] { mainHandle, charts[0], mdi }, new[] { controller.ApplicationWindowHandle, controller.ControllerHostWindowHandle, controller.MdiWindowHandle });
            var symbols = controller.Symbols;
            controller.Charts.Add(_chart);
            Mt4Service.Terminal(controller.MessageStack, frames[0], "hello");
            // Initialise empties Charts and the queued messages but keeps the same Symbols list
            // object.
            controller.Initialise();
            Assert.Empty(controller.Charts);
            Assert.Empty(controller.MessageStack.Messages);
            Assert.Same(symbols, controller.Symbols);
            // CloseCharts hides both EURUSD children while the GBPUSD child stays visible.
            Mt4Service.CloseCharts(mdi, _chart);
            Assert.False(Ui.Do(() => WindowsApiService.IsControlVisibleToUser(windows[1]) || WindowsApiService.IsControlVisibleToUser(windows[3])));
            Assert.True(Ui.Do(() => WindowsApiService.IsControlVisibleToUser(windows[2])));
            Ui.Do(main.Close);
        }
    }
}
