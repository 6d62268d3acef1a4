/*
 * Holds one trading symbol's settings and the in-memory tick list that charts build bars from.
 * AddTick rounds both prices to Digits, stamps the tick's minute and appends it. It then moves the
 * last-added reference into PreviousTickAdded and records the new tick as LastTickAdded. Only Name
 * is serialized, because the class is opt-in.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlraDex.MT4.Common.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Symbol
    {
        public Symbol()
        {
            Ticks = new List<Tick>();
        }

        public List<Tick> Ticks { get; set; }
        public bool IsBulkLoading { get; set; }
        [JsonProperty]
        public string Name { get; set; }
        public string BaseCurrency { get; set; }
        public string QuoteCurrency { get; set; }
        public int Digits { get; set; }
        public int Leverage { get; set; }
        public double Point { get; set; }
        public double MaxLot { get; set; }
        public double MinLot { get; set; }
        public double LotStep { get; set; }
        public double LotSize { get; set; }
        public double TickSize { get; set; }
        public double TickValue { get; set; }
        public bool IsOffline { get; set; }
        public int PeriodInMinutes { get; set; }
        public string OfflineFilename { get; set; }
        public Tick LastTickAdded { get; set; }
        public Tick PreviousTickAdded { get; set; }


        public Tick AddTick(DateTime tickDateTime, double bid, double ask, ulong volume)
        {
            // With Digits 5, 1.234567 becomes 1.23457. Math.Round uses banker's rounding at exact
            // midpoints and throws if Digits is outside 0 to 15.
            bid = Math.Round(bid, Digits);
            ask = Math.Round(ask, Digits);
            var tick = new Tick
            {
                TimeStamp = tickDateTime,
                Ask = ask,
                Bid = bid,
                Volume = volume,
                MinuteTimeStamp = Utilities.MinuteDateTime(tickDateTime),
            };
            // Ticks are appended in call order and are not sorted. Chart's builders consume them
            // in this order.
            Ticks.Add(tick);
            PreviousTickAdded = LastTickAdded;
            LastTickAdded = tick;
            return tick;
        }
    }
}
