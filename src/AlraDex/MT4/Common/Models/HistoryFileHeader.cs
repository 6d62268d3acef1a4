/*
 * Fixed header fields of a history file as the reader parses them, with both Unix timestamps
 * turned into DateTime values.
 */
using System;

namespace AlraDex.MT4.Common.Models
{
    public class HistoryFileHeader
    {
        public int Version { get; set; }
        public string Copyright { get; set; }
        public string Symbol { get; set; }
        public int Period { get; set; }
        public int Digits { get; set; }
        public DateTime TimeSign { get; set; }
        public DateTime LastSync { get; set; }
    }
}
