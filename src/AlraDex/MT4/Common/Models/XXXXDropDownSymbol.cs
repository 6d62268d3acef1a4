/*
 * Holds plain data: a symbol choice with its period in minutes and whether it comes from an
 * offline file, and SymbolRate, a packed sequential struct whose name is marshalled as an inline
 * fixed 50-character string.
 */
using System;
using System.Runtime.InteropServices;

namespace AlraDex.MT4.Common.Models
{
    public class XXXXDropDownSymbol
    {
        public bool IsOffline { get; set; }
        public string Symbol { get; set; }
        public int PeriodInMinutes { get; set; }
        public string OfflineFilename { get; set; }

        public XXXXDropDownSymbol()
        {
        }
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SymbolRate
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string SymbolName;

        public ulong LastTickDateTime { get; set; }
        public double LastBid { get; set; }
        public double LastAsk { get; set; }
    }
}
