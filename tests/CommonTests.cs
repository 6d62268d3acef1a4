/*
 * Tests for the shared trading models, UI controls, utilities and loggers, all exercised directly
 * in process. Each Transaction test starts from the same one-lot trade opened at 1.1000, with
 * stops 50 points either side and a point size of 0.0001. Windows are built and read only through
 * Ui, so every control access runs on the single UI thread. The logger test rewrites the real log
 * files under the user's local application data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AlraDex.MT4.Common;
using AlraDex.MT4.Common.Models;
using AlraDex.MT4.Common.Responses;
using SuperFlatUI;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        [Fact]
        public void TransportPlayButtonTogglesBetweenPlayAndStop()
        {
            // The form is created and shown on the UI thread, so the later Ui.Click presses a real
            // on-screen button.
            var form = Ui.Do(() => { var f = new Form(); f.Controls.Add(new Transport()); f.Show(); return f; });
            var transport = (Transport)form.Controls[0];
            Assert.Equal(new[] { "<", "Play", ">" }, Ui.Do(() => new[] { transport.buttonBack.Text, transport.buttonStartStop.Text, transport.buttonForward.Text }));
            Ui.Click(transport.buttonStartStop);
            // IsButtonPlayMode is true while the button reads "Stop", so each click flips the text
            // and the flag together.
            Assert.True(Ui.Do(() => transport.buttonStartStop.Text == "Stop" && transport.IsButtonPlayMode));
            Ui.Click(transport.buttonStartStop);
            Assert.True(Ui.Do(() => transport.buttonStartStop.Text == "Play" && !transport.IsButtonPlayMode));
            Ui.Do(form.Close);
        }

        /// <summary>
        /// With Point 0.0001 and TickValue 10, a one-lot trade is worth 10 per point; a buy's stop
        /// is below the open price and a sell's is above.
        /// </summary>
        private static Transaction Trade(OrderType type) => new Transaction
        {
            OrderType = type, OpenPrice = 1.1000, LotSize = 1, StopLoss = type == OrderType.OP_BUY ? 1.0950 : 1.1050,
            TakeProfit = type == OrderType.OP_BUY ? 1.1050 : 1.0950, Symbol = new Symbol { Point = 0.0001, TickValue = 10 },
        };

        [Fact]
        public void TransactionProfitValuesBuysAtBidAndSellsAtAsk()
        {
            var buy = Trade(OrderType.OP_BUY);
            buy.Bid = 1.1010;
            buy.Ask = 1.1012;
            // The expected 100 is (1.1010 - 1.1000) / 0.0001 = 10 points at 10 each, taken from
            // the bid; the ask of 1.1012 would give 120.
            Assert.Equal(100, buy.Profit);
            var sell = Trade(OrderType.OP_SELL);
            sell.Bid = 1.0980;
            sell.Ask = 1.0990;
            // The sell gains (1.1000 - 1.0990) / 0.0001 = 10 points at the ask; the bid of 1.0980
            // would give 200.
            Assert.Equal(100, sell.Profit);
        }

        [Fact]
        public void TransactionTickClosesAtStopLossAndTakeProfit()
        {
            var time = new DateTime(2014, 3, 13, 10, 0, 0);
            // Each case gives the order type, the ask, the bid and the expected closing comment.
            // Buys are checked against the bid and sells against the ask: the buy stop case has
            // bid 1.0950, and the sell stop case has ask 1.1050.
            var cases = new[]
            {
                Tuple.Create(OrderType.OP_BUY, 1.0960, 1.0950, "Stop loss hit"),
                Tuple.Create(OrderType.OP_BUY, 1.1060, 1.1050, "Take profit hit"),
                Tuple.Create(OrderType.OP_SELL, 1.1050, 1.1040, "Stop loss hit"),
                Tuple.Create(OrderType.OP_SELL, 1.0950, 1.0940, "Take profit hit"),
            };
            foreach (var c in cases)
            {
                var trade = Trade(c.Item1);
                // Prices near the open price hit neither level, so the trade stays open before the
                // real check.
                trade.Tick(time, 1.1002, 1.1000);
                Assert.True(trade.IsOpenOrder);
                trade.Tick(time, c.Item2, c.Item3);
                Assert.Equal(c.Item4, trade.ClosingComment);
                Assert.Equal(time, trade.CloseDateTime);
                // A stop loss and take profit of zero are not set.
                trade = Trade(c.Item1);
                // With both levels cleared, the same prices that closed the trade above must leave
                // it open.
                trade.StopLoss = trade.TakeProfit = 0;
                trade.Tick(time, c.Item2, c.Item3);
                Assert.True(trade.IsOpenOrder);
            }
        }

        [Fact]
        public void OrderCloseClosesAtTheSidesPriceAndFreezesTheAmount()
        {
            var time = new DateTime(2014, 3, 13, 11, 0, 0);
            var buy = Trade(OrderType.OP_BUY);
            buy.Commission = 7;
            buy.Swap = 3;
            // Tick takes the ask and then the bid, so the bid here is 1.1010.
            buy.Tick(time.AddHours(-1), 1.1012, 1.1010);
            // Price 0 with slippage 0 closes the whole lot at market.
            var response = buy.OrderClose(time, 1, 0, 0, "");
            Assert.Equal(ResponseCode.NoError, response.ResponseCode);
            Assert.Equal(1.1010, buy.ClosePrice);
            Assert.Equal(time, buy.CloseDateTime);
            Assert.False(buy.IsOpenOrder);
            buy.Bid = 1.2;
            // The amount is fixed at 10 points times 10 when the trade closes, and the later bid
            // of 1.2 leaves it unchanged; the net of 90 equals 100 less the commission of 7 and
            // the swap of 3.
            Assert.Equal(100, buy.Amount);
            Assert.Equal(90, buy.Net);
            var sell = Trade(OrderType.OP_SELL);
            sell.Tick(time, 1.1012, 1.1010);
            sell.OrderClose(time, 1, 0, 0, "");
            Assert.Equal(1.1012, sell.ClosePrice);

            // A price beyond the slippage is a requote; fewer lots close only those.
            var part = Trade(OrderType.OP_BUY);
            part.Commission = 10;
            part.Tick(time, 1.1012, 1.1010);
            // A requested 1.1007 is 3 points from the bid of 1.1010, beyond the 2-point slippage,
            // so nothing closes.
            Assert.Equal(ResponseCode.Requote, part.OrderClose(time, 0.4, 1.1007, 2, "").ResponseCode);
            Assert.True(part.IsOpenOrder);
            // A requested 1.1009 is 1 point away, within the slippage, so 0.4 of the lot closes.
            var rest = part.OrderClose(time, 0.4, 1.1009, 2, "").Transaction;
            // The closed part keeps 0.4 lots, an amount of 10 points times 10 times 0.4 = 40, and
            // 4 of the commission of 10.
            Assert.Equal(new object[] { false, 0.4, 40.0, 4.0 }, new object[] { part.IsOpenOrder, part.LotSize, part.Amount, part.Commission });
            // The returned transaction stays open with the other 0.6 lots and the other 6 of the
            // commission, and points back to the closed trade through Parent.
            Assert.Equal(new object[] { true, 0.6, part, 6.0 }, new object[] { rest.IsOpenOrder, rest.LotSize, rest.Parent, rest.Commission });
        }

        [Fact]
        public void CurrencyCodeMapperGivesSymbolsAndRefusesUnknownCodes()
        {
            Assert.Equal("$", CurrencyCodeMapper.GetSymbol("USD"));
            // An unknown code throws from the lookup instead of returning a default symbol.
            Assert.Throws<KeyNotFoundException>(() => CurrencyCodeMapper.GetSymbol("QQQ"));
        }

        [Fact]
        public void JsonFileKeepsOnlyJsonPropertiesOfAChart()
        {
            var path = Path.GetTempFileName();
            var symbol = new Symbol { Name = "EURUSD", Digits = 5 };
            symbol.AddTick(DateTime.Now, 1.1, 1.2, 1);
            // The chart carries ticks, a digit count and a folder path only so the test can
            // confirm they are not written to the file.
            Utilities.SaveObjectToJsonFile(new Chart { Symbol = symbol, PeriodMinutes = 5, ChartType = ChartType.Renko, RenkoBrickSize = 0.001, HistoryFolderPath = "/x/" }, path);
            var chart = Utilities.LoadJsonFileIntoObject<Chart>(path);
            Assert.Equal("EURUSD", chart.Symbol.Name);
            Assert.Equal(5, chart.PeriodMinutes);
            Assert.Equal(ChartType.Renko, chart.ChartType);
            Assert.Equal(0.001, chart.RenkoBrickSize);
            // Ticks, Digits and HistoryFolderPath come back empty, zero and null, so only the
            // name, period, type and brick size are persisted.
            Assert.Empty(chart.Symbol.Ticks);
            Assert.Equal(0, chart.Symbol.Digits);
            Assert.Null(chart.HistoryFolderPath);
            File.Delete(path);
            // A file that no longer exists loads as null rather than throwing.
            Assert.Null(Utilities.LoadJsonFileIntoObject<Chart>(path));
        }

        [Fact]
        public void UtilitiesAndExtensionsConvert()
        {
            // MinuteDateTime drops both the seconds and the milliseconds.
            Assert.Equal(new DateTime(2014, 3, 13, 10, 15, 0), Utilities.MinuteDateTime(new DateTime(2014, 3, 13, 10, 15, 42, 500)));
            Assert.Equal(new DateTime(2014, 3, 13, 0, 0, 0, DateTimeKind.Utc), Utilities.UnixToDateTime(1394668800));
            // The 900 milliseconds are dropped, so whole-second input gives the same value that
            // UnixToDateTime reads back.
            Assert.Equal(1394668800, Utilities.DateTimeToUnix(new DateTime(2014, 3, 13, 0, 0, 0, 900)));
            // The two character codes are padded with zero bytes up to the requested length of 4.
            Assert.Equal(new byte[] { 65, 66, 0, 0 }, Utilities.StringToByteArray("AB", 4));
            // The 1440-minute period is not given a named form and comes back as the number
            // itself.
            Assert.Equal(new[] { "M5", "H1", "H4", "1440" }, new[] { 5.ToPeriodText(), 60.ToPeriodText(), 240.ToPeriodText(), 1440.ToPeriodText() });
            Assert.Equal("1.23450", 1.2345.PriceToString(5));
            Assert.Equal(15f, 10f.Lerp(20f, 0.5f));
            // Each channel is halfway between its two values: (0+100)/2 = 50, (0+200)/2 = 100 and
            // (100+200)/2 = 150.
            Assert.Equal(Color.FromArgb(50, 100, 150), Color.FromArgb(0, 0, 100).Lerp(Color.FromArgb(100, 200, 200), 0.5f));
        }

        [Fact]
        public void LoggersAppendClearAndStartAgainPastTwentyMegabytes()
        {
            // Each entry gives the log path, a write action and a clear action, so both loggers
            // are checked by the same steps.
            var loggers = new[]
            {
                Tuple.Create(Logs.Common, (Action<string>)(line => Logger.Write(line)), (Action)(() => Logger.Clear())),
                Tuple.Create(Logs.Snapper, (Action<string>)(line => AlraDex.MT4.Snapper.Logger.Write(line)), (Action)(() => AlraDex.MT4.Snapper.Logger.Clear())),
            };
            foreach (var logger in loggers)
            {
                // Clearing first leaves a known start, with a "Log Cleared" line and the process
                // id ahead of the first write.
                logger.Item3();
                logger.Item2("first line");
                var lines = File.ReadAllLines(logger.Item1);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(" PID:" + Process.GetCurrentProcess().Id + " Log Cleared", lines[0]);
                Assert.EndsWith(" PID:" + Process.GetCurrentProcess().Id + " first line", lines[1]);
                // Each line begins with a timestamp that DateTime.Parse can read, followed by "
                // PID:".
                Assert.True(DateTime.Now - DateTime.Parse(lines[1].Substring(0, lines[1].IndexOf(" PID:"))) < TimeSpan.FromMinutes(1));
                // 20 * 1024 * 1024 + 1 = 20,971,521 zero bytes puts the file just over the limit,
                // so the next write starts the file again with one line.
                File.WriteAllBytes(logger.Item1, new byte[20 * 1024 * 1024 + 1]);
                logger.Item2("after");
                Assert.Single(File.ReadAllLines(logger.Item1));
            }
        }
    }
}
