/*
 * Holds one parsed history file: its header and the bar records read after it.
 */
using System.Collections.Generic;

namespace AlraDex.MT4.Common.Models
{
    public class HistoryFile
    {
        public HistoryFileHeader HistoryFileHeader { get; set; }
        public List<HistoryFileBar> HistoryFileBars { get; set; }
    }
}
