/*
 * Data models for price ticks and OHLC bars. Tick carries SQLite index attributes and is what
 * BarBuilder groups into bars.
 */
using System;
using SQLite;

namespace AlraDex.MT4.Common.Models
{
    public enum BarType
    {
        Standard,
        LastX,
        EveryX,
    }

    public class Tick
    {
        /// <summary>
        /// Symbol and TimeStamp become indexed columns when this class is mapped to a SQLite table.
        /// </summary>
        [Indexed]
        public string Symbol { get; set; }
        [Indexed]
        public DateTime TimeStamp { get; set; }
        public DateTime MinuteTimeStamp { get; set; }
        public double Ask { get; set; }
        public double Bid { get; set; }
        public double AskVolume { get; set; }
        public double BidVolume { get; set; }
        public ulong Volume { get; set; }
        public bool ProcessedByBarBuilder { get; set; }
    }

    public class Bar
    {
        private Bar _previousBar;

        public BarType Type { get; set; }
        public int Period { get; set; }
        public DateTime StartTime { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public ulong Volume { get; set; }
        /// <summary>
        /// Never returns null: when no previous bar is set, the bar returns itself, so a first bar
        /// compares against its own values.
        /// </summary>
        public Bar PreviousBar
        {
            get
            {
               return this._previousBar ?? this;
            }
            set
            {
                this._previousBar = value;
            }
        }
        /// <summary>
        /// A bar whose close equals its open counts as bull.
        /// </summary>
        public bool IsBull
        {
            get
            {
                return (this.Close >= this.Open);
            }
        }
        public long OfflineFilePosition { get; set; }
        public long OfflineFileNextPosition { get; set; }
        public DateTime MinuteTimeStamp { get; set; }
        public DateTime LastTickTimeStamp { get; set; }
    }
}
