/*
 * Turns a list of ticks into one-minute bars priced on the bid, then rolls those bars up into 5,
 * 15, 30, 60, 240 and 1440 minute bars. Each coarser period is built from a finer list that was
 * already built, through BuildStandardBarsForPeriod, which aligns every bar to the start of its
 * period within the day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlraDex.MT4.Common.Models;

namespace AlraDex.MT4.Common
{
    public class BarBuilder
    {
        public void BuildStandardBars(List<Tick> ticks)
        {
            // Ticks are grouped by MinuteTimeStamp, and Open and Close come from the first and
            // last tick in each group, so the input must already be in time order.
            // Convert.ToUInt64 rounds the summed double volume and throws on a negative total.
            var oneMinuteStandardBars = ticks.GroupBy(t => t.MinuteTimeStamp).Select(g => new Bar()
            {
                Type = BarType.Standard
                ,
                Period = 1
                ,
                StartTime = g.First().MinuteTimeStamp
                ,
                Volume = Convert.ToUInt64(g.Sum(t => t.AskVolume + t.BidVolume))
                ,
                High = g.Max(t => t.Bid)
                ,
                Low = g.Min(t => t.Bid)
                ,
                Open = g.First().Bid
                ,
                Close = g.Last().Bid
            }).ToList();
            List<Bar> fiveMinuteStandardBars = BuildStandardBarsForPeriod(oneMinuteStandardBars, 5);
            List<Bar> fifteenMinuteStandardBars = BuildStandardBarsForPeriod(fiveMinuteStandardBars, 15);
            List<Bar> thirtyMinuteStandardBars = BuildStandardBarsForPeriod(fifteenMinuteStandardBars, 30);
            List<Bar> sixtyMinuteStandardBars = BuildStandardBarsForPeriod(thirtyMinuteStandardBars, 60);
            List<Bar> fourHourStandardBars = BuildStandardBarsForPeriod(thirtyMinuteStandardBars, 240);
            List<Bar> dailyStandardBars = BuildStandardBarsForPeriod(thirtyMinuteStandardBars, 1440);
        }

        private List<Bar> BuildStandardBarsForPeriod(List<Bar> sourceBars, int minutePeriod)
        {

            // The key drops seconds and milliseconds, then subtracts the minutes past midnight
            // modulo the period. For 10:37:20 with period 240, 637 % 240 = 157, which gives 08:00;
            // period 1440 always gives midnight.
            return sourceBars.GroupBy(t => t.StartTime.AddMilliseconds(-(t.StartTime.Millisecond + (1000 * t.StartTime.Second))).AddMinutes(-((t.StartTime.Hour * 60 + t.StartTime.Minute) % minutePeriod)))
                .Select(g => new Bar()
                {

                    Type = BarType.Standard,
                    Period = minutePeriod,
                    StartTime = g.Key,
                    Volume = Convert.ToUInt64(g.Sum(t => (long)t.Volume)),
                    High = g.Max(t => t.High),
                    Low = g.Min(t => t.Low),
                    Open = g.First().Open,
                    Close = g.Last().Close
                }).ToList();

        }

    }
}
