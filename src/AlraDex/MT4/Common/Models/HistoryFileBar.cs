/*
 * One bar of a history file as read back: start time, four prices, tick volume, spread and real
 * volume.
 */
using System;

namespace AlraDex.MT4.Common.Models
{
    public class HistoryFileBar
    {
        public DateTime StartTime { get; set; }
        public double Open { get; set; }
        public double Low { get; set; }
        public double High { get; set; }
        public double Close { get; set; }
        public ulong Volume { get; set; }
        public int Spread { get; set; }
        public ulong RealVolume { get; set; }
    }
}
