using System;
using System.Globalization;
using System.IO;
using AlraDex.MT4.Common;
using AlraDex.MT4.Common.Models;
using AlraDex.MT4.Common.Services;

namespace ChartExample
{
    /// <summary>
    /// Loads a symbol's ticks, builds an offline chart of them as an MT4 history file, and prints
    /// the file as it reads back.
    /// Start: ChartExample SYMBOL FROM TO Time|Range|Renko|TickVolume SIZE OFFLINE_PERIOD HISTORY_FOLDER
    /// (dates as yyyy-MM-dd; SIZE is the period in minutes, range, brick or ticks a bar)
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var from = DateTime.Parse(args[1], CultureInfo.InvariantCulture);
            var to = DateTime.Parse(args[2], CultureInfo.InvariantCulture);
            var size = double.Parse(args[4], CultureInfo.InvariantCulture);
            var folder = args[6].TrimEnd('/') + "/";

            var controller = new Controller();
            controller.LoadTicks(args[0], from.Year, from.Month, from.Day, to.Year, to.Month, to.Day);
            var symbol = new Symbol { Name = args[0], Digits = 5 };
            foreach (var tick in controller.GetTicks(args[0], from, to))
                symbol.AddTick(tick.TimeStamp, tick.Bid, tick.Ask, tick.Volume);

            var chart = new Chart
            {
                Symbol = symbol,
                Digits = symbol.Digits,
                ChartType = (ChartType)Enum.Parse(typeof(ChartType), args[3]),
                PeriodMinutes = (int)size,
                RangeSize = size,
                RenkoBrickSize = size,
                TickVolumeSize = size,
                OfflinePeriodMinutes = int.Parse(args[5]),
                HistoryFolderPath = folder,
            };
            chart.Start(false);

            var file = Mt4Service.ReadHistoryFile(folder + chart.OfflineFilename);
            var header = file.HistoryFileHeader;
            Console.WriteLine("{0} ticks; {1}: version {2}, {3}, {4} period {5}, {6} digits, {7} bars", symbol.Ticks.Count, folder + chart.OfflineFilename,
                header.Version, header.Copyright, header.Symbol, header.Period, header.Digits, file.HistoryFileBars.Count);
            foreach (var bar in file.HistoryFileBars)
                Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} O {1} H {2} L {3} C {4} V {5}", bar.StartTime, bar.Open.PriceToString(5),
                    bar.High.PriceToString(5), bar.Low.PriceToString(5), bar.Close.PriceToString(5), bar.Volume);
        }
    }
}
