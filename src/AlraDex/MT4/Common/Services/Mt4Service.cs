/*
 * Drives a MetaTrader 4 terminal from outside in three ways. It finds and closes offline chart
 * windows by title and posts refresh messages to their frames. It queues typed text messages per
 * chart frame, which PopMessage hands out one at a time. It also reads and writes .hst history
 * files and the symbols.sel list in the history folder. Queued messages live in a shared
 * MessageStack guarded by locking on the stack object. History writes use each Bar's
 * OfflineFilePosition to know where its record sits, so CreateHistoryFile must run before
 * WriteHistoryFileBars, whose record positions can later go to WriteHistoryFileLiveBarPrice.
 */
using AlraDex.MT4.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using System.Runtime.Remoting;

namespace AlraDex.MT4.Common.Services
{
    public static class Mt4Service
    {
        /// <summary>
        /// Message type codes; PopMessage emits the code before the '|', so an OPEN_CHART message
        /// comes out starting with "5|".
        /// </summary>
        public static int REQUEST_RATES = 1;
        public static int BUTTON_CLICK = 2;
        public static int TERMINAL_MESSAGE = 3;
        public static int OPEN_CHART = 5;
        public static int CLOSE_CHART = 6;

        /// <summary>
        /// History format version written into new headers; ReadHistoryFile uses it to pick the
        /// 44-byte bar layout, and any other version gets a 60-byte stride.
        /// </summary>
        private const int DbVersion = 400;
            
        /// <summary>
        /// Finds the first child of the MDI window whose title is exactly
        /// "&lt;symbol&gt;,M&lt;offline minutes&gt; (offline)", e.g. "EURUSD,M2 (offline)";
        /// FindWindowEx gives IntPtr.Zero when none matches.
        /// </summary>
        public static IntPtr GetWindowHandleForOfflineChart(IntPtr mdiWindowHandle, Chart chart)
        {
            string match = chart.Symbol.Name + ",M" + chart.OfflinePeriodMinutes + " (offline)";
            IntPtr chartWindowHandle = WindowsApiService.FindWindowEx(mdiWindowHandle, IntPtr.Zero, null, match);
            return chartWindowHandle;
        }

        /// <summary>
        /// Returns the first child of the matching chart window, which is the frame RefreshCharts
        /// posts to; with no matching window the zero handle is passed straight to GetWindow.
        /// </summary>
        public static IntPtr GetFrameHandleForOfflineChart(IntPtr mdiWindowHandle, Chart chart)
        {
            IntPtr windowHandle = GetWindowHandleForOfflineChart(mdiWindowHandle, chart);
            IntPtr frameHandle = WindowsApiService.GetWindow(windowHandle, (int)WindowsApiService.GetWindow_Cmd.GW_CHILD);
            return frameHandle;
        }

        /// <summary>
        /// Returns true as soon as any window from GetChildWindows has a title containing the text
        /// (ordinal, case-sensitive), and false when there are no children.
        /// </summary>
        public static bool DoesControlExistWithTitleLike(IntPtr parentHandle, string match)
        {
            List<IntPtr> childHandles = WindowsApiService.GetChildWindows(parentHandle);
            foreach (var childHandle in childHandles)
            {
                string title = WindowsApiService.GetWindowTitleText(childHandle);
                if (title.Contains(match))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Collects every chart window with the exact offline title by asking FindWindowEx again
        /// and again for the next match after the previous one.
        /// </summary>
        public static List<IntPtr> GetWindowHandlesForOfflineChart(IntPtr mdiWindowHandle, Chart chart)
        {
            List<IntPtr> windowHandles = new List<IntPtr>();
            string match = chart.Symbol.Name + ",M" + chart.OfflinePeriodMinutes + " (offline)";
            IntPtr chartWindowHandle = WindowsApiService.FindWindowEx(mdiWindowHandle, IntPtr.Zero, null, match);
            windowHandles.Add(chartWindowHandle);

            // The loop ends when FindWindowEx returns IntPtr.Zero, and that zero is added too, so
            // the list always ends with IntPtr.Zero; when nothing matches, the list is just that
            // single zero.
            while (chartWindowHandle != IntPtr.Zero)
            {
                chartWindowHandle = WindowsApiService.FindWindowEx(mdiWindowHandle, chartWindowHandle, null, match);
                windowHandles.Add(chartWindowHandle);
            }
            return windowHandles;
        }

        public static List<IntPtr> GetFrameHandlesForOfflineChart(IntPtr mdiWindowHandle, Chart chart)
        {
            List<IntPtr> frameHandles = new List<IntPtr>();
            List<IntPtr> windowHandles = GetWindowHandlesForOfflineChart(mdiWindowHandle, chart);
            foreach (var windowHandle in windowHandles)
            {
                IntPtr frameHandle = WindowsApiService.GetWindow(windowHandle, (int)WindowsApiService.GetWindow_Cmd.GW_CHILD);
                // Windows without a child are skipped, which also drops the trailing zero handle
                // from the window list.
                if (frameHandle != IntPtr.Zero)
                    frameHandles.Add(frameHandle);
            }

            return frameHandles;
        }

        /// <summary>
        /// Calls CloseWindow on each handle returned for the chart's offline title.
        /// </summary>
        public static void CloseCharts(IntPtr mdiWindowHandle, Chart chart)
        {
            List<IntPtr> windowHandles = GetWindowHandlesForOfflineChart(mdiWindowHandle, chart);
            foreach (var windowHandle in windowHandles)
                WindowsApiService.CloseWindow(windowHandle);
        }

        /// <summary>
        /// Queues an OPEN_CHART message whose value is "&lt;symbol&gt;,&lt;offline minutes&gt;",
        /// e.g. "EURUSD,2", for the given frame.
        /// </summary>
        public static void OpenChart(IntPtr hostFrameHandle, MessageStack stack, Chart chart)
        {
            AddMessage(stack, hostFrameHandle, Mt4Service.OPEN_CHART, chart.Symbol.Name + "," + chart.OfflinePeriodMinutes.ToString());
        }

        /// <summary>
        /// Appends a message unless one with the same handle, type and value is already queued, so
        /// repeated requests collapse into one until it is popped.
        /// </summary>
        public static void AddMessage(MessageStack messageStack, IntPtr hostFrameHandle, int type, string value)
        {
            // Every access to Messages here locks the stack object itself; code elsewhere touching
            // Messages must lock the same object to stay consistent.
            lock (messageStack)
            {
                if (messageStack.Messages.Any(m => m.HostFrameHandle == hostFrameHandle && m.Type == type && m.Value == value))
                    return;

                messageStack.Messages.Add(new Message()
                {
                    HostFrameHandle = hostFrameHandle,
                    Type = type,
                    Value = value
                });
            }
        }

        /// <summary>
        /// Removes and returns the first queued message for this frame as "type|value", e.g.
        /// "3|hello" for terminal text; returns an empty string when nothing is queued for that
        /// frame.
        /// </summary>
        public static string PopMessage(MessageStack messageStack, IntPtr hostFrameHandle)
        {
            lock (messageStack)
            {
                if (messageStack.Messages.Count == 0)
                    return "";

                // Messages for other frames stay queued; the first match in the collection's
                // enumeration order is taken.
                Message message = messageStack.Messages.FirstOrDefault(m => m.HostFrameHandle == hostFrameHandle);

                if (message == null)
                    return "";

                string value = message.Type + "|" + message.Value;

                messageStack.Messages.Remove(message);

                return value;
            }
        }

        /// <summary>
        /// Queues text as a TERMINAL_MESSAGE; the same text for the same frame is queued only once
        /// until popped.
        /// </summary>
        public static void Terminal(MessageStack messageStack, IntPtr hostFrameHandle, string message)
        {
            AddMessage(messageStack, hostFrameHandle, Mt4Service.TERMINAL_MESSAGE, message);
        }

        /// <summary>
        /// Posts two window messages to every frame of the chart's offline windows: a fixed numeric
        /// one first, then the registered MetaTrader4_Internal_Message when registration succeeded.
        /// </summary>
        public static void RefreshCharts(IntPtr mdiWindowHandle, Chart chart)
        {
            List<IntPtr> frameHandles = GetFrameHandlesForOfflineChart(mdiWindowHandle, chart);

            foreach (var frameHandle in frameHandles)
            {
                // RegisterWindowMessage returns the same id for the same name system-wide and 0 on
                // failure, hence the check before the second post.
                uint updateChartMessageId = WindowsApiService.RegisterWindowMessage("MetaTrader4_Internal_Message");
                WindowsApiService.PostMessage(frameHandle, 273, 33324, 0);

                if (updateChartMessageId != 0)
                    WindowsApiService.PostMessage(frameHandle, updateChartMessageId, 2, 1);
            }
        }

        public static long CreateHistoryFile(string historyFolderPath, Chart chart)
        {
            long filePosition = 0;
            string filePath = historyFolderPath + chart.OfflineFilename;
            Logger.Write("CreateHistoryFile: " + filePath, "");

            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                // The encoding has no effect on the output here, because only integers and byte
                // arrays are written.
                using (BinaryWriter bw = new BinaryWriter(fs, Encoding.Unicode))
                {
                    bw.Write(DbVersion);
                    bw.Write(Utilities.StringToByteArray("AlraDex", 64));
                    bw.Write(Utilities.StringToByteArray(chart.Symbol.Name, 12));
                    bw.Write(chart.OfflinePeriodMinutes);
                    bw.Write(chart.Digits);
                    bw.Write(0);
                    bw.Write(0);
                    bw.Write(new byte[52]); // reserved
                    bw.Flush();
                    filePosition = bw.BaseStream.Position;
                }
            }

            return filePosition; // because next write will be where the bars begin (if no initial bars)            
        }

        /// <summary>
        /// Drops the last bar record by cutting 44 bytes, the size of one version-400 bar, from the
        /// end; a file shorter than that makes SetLength throw.
        /// </summary>
        public static void RemoveHistoryFileBar(string historyFolderPath, Chart chart)
        {
            string filePath = historyFolderPath + chart.OfflineFilename;
            Logger.Write("RemoveHistoryFileBar: " + filePath, "");

            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                fs.SetLength(fs.Length - 44);
            }            
        }

        /// <summary>
        /// Writes the bars not yet in the file and rewrites the last bar that already is, so a bar
        /// changed after being written gets its latest values. A position of 0 marks an unwritten
        /// bar; no real record can sit there because the header fills the first 148 bytes. Example:
        /// bars at 148 and 192 followed by two unwritten ones. Writing starts at 192, puts the new
        /// bars at 236 and 280, and returns 324.
        /// </summary>
        public static long WriteHistoryFileBars(string historyFolderPath, Chart chart)
        {
            long newPosition;
            string filePath = historyFolderPath + chart.OfflineFilename;

            Bar lastWrittenBar = chart.Bars.LastOrDefault(b => b.OfflineFilePosition != 0);

            // Where keeps list order, so the rewritten bar comes first and the unwritten ones
            // follow it in their list order.
            List<Bar> barsToWrite = chart.Bars.Where(b => b == lastWrittenBar || b.OfflineFilePosition == 0).ToList();

            // With nothing written yet, writing starts right after the 148-byte header.
            long startingPosition = lastWrittenBar != null ? lastWrittenBar.OfflineFilePosition : 148; // header size

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.BaseStream.Seek(startingPosition, SeekOrigin.Begin);

                    foreach (Bar bar in barsToWrite)
                    {
                        // Each bar records where its 44-byte record starts (int Unix time, then
                        // open, low, high, close and volume as doubles) and where the next one
                        // would start.
                        bar.OfflineFilePosition = bw.BaseStream.Position;
                        bw.Write(Convert.ToInt32(Utilities.DateTimeToUnix(bar.StartTime)));                        
                        bw.Write(bar.Open);
                        bw.Write(bar.Low);
                        bw.Write(bar.High);
                        bw.Write(bar.Close);
                        bw.Write(Convert.ToDouble(bar.Volume));

                        bar.OfflineFileNextPosition = bw.BaseStream.Position;
                    }

                    bw.Flush();
                    // The returned position is just past the last record written.
                    newPosition = bw.BaseStream.Position;
                }
            }
            
            return newPosition;
        }

        /// <summary>
        /// Writes one 44-byte bar record at pos, overwriting or extending the file, and returns pos
        /// + 44. Fields go in the same order as WriteHistoryFileBars, low before high, even though
        /// the parameters list high first.
        /// </summary>
        public static long WriteHistoryFileLiveBarPrice(string historyFolderPath, Chart chart, long pos, DateTime barOpenTime, double open, double high, double low, double close, ulong volume)
        {
            long newPosition;
            string filePath = historyFolderPath + chart.OfflineFilename;

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.BaseStream.Position = pos;
                    bw.Write(Convert.ToInt32(Utilities.DateTimeToUnix(barOpenTime)));                    
                    bw.Write(open);
                    bw.Write(low);
                    bw.Write(high);
                    bw.Write(close);
                    bw.Write(Convert.ToDouble(volume));
                    bw.Flush();
                    newPosition = bw.BaseStream.Position;
                }
            }

            return newPosition;
        }

        /// <summary>
        /// Parses a .hst file: the header first, then bars until the bar bytes run out or maxBars
        /// bars are read (-1 means no limit). Errors are logged, not thrown. The result can
        /// therefore have a null header, or only the bars read before the failure, so callers check
        /// the header.
        /// </summary>
        public static HistoryFile ReadHistoryFile(string filepath, int maxBars = -1)
        {
            Logger.Write("ReadHistoryFile=" + filepath, "");
            
            HistoryFile historyFile = new HistoryFile();

            try
            {  

                historyFile.HistoryFileBars = new List<HistoryFileBar>();

                using (FileStream file = new FileStream(filepath, FileMode.Open))
                {
                    HistoryFileHeader historyFileHeader = new HistoryFileHeader();

                    using (BinaryReader binReader = new BinaryReader(file))
                    {
                        historyFileHeader.Version = binReader.ReadInt32();
                        // ReadChars decodes with the reader's default UTF-8, so each field
                        // consumes 64 or 12 bytes when the text is single-byte; padding nulls are
                        // stripped.
                        historyFileHeader.Copyright = new string(binReader.ReadChars(64)).Replace("\0", string.Empty);
                        historyFileHeader.Symbol = new string(binReader.ReadChars(12)).Replace("\0", string.Empty);
                        historyFileHeader.Period = binReader.ReadInt32();
                        historyFileHeader.Digits = binReader.ReadInt32();
                        historyFileHeader.TimeSign = Utilities.UnixToDateTime(binReader.ReadUInt32());
                        historyFileHeader.LastSync = Utilities.UnixToDateTime(binReader.ReadUInt32());
                        binReader.ReadBytes(52);

                        historyFile.HistoryFileHeader = historyFileHeader;

                        // Version 400 bars take 44 bytes (4-byte time and five doubles). Other
                        // versions step 60 bytes, matching the 401 layout: 8-byte time, four
                        // doubles, 8-byte volume, 4-byte spread and 8-byte real volume.
                        int stride = historyFileHeader.Version == DbVersion ? 44 : 60;
                        
                        int i = 0;
                        int size = (int)binReader.BaseStream.Length;

                        // i counts bar bytes consumed and is compared with the length minus the
                        // 148-byte header. Example: a version-400 file of 236 bytes holds 88 bar
                        // bytes, so two bars are read; with maxBars 1 the loop stops after the
                        // first.
                        while (i < size - 148 && (maxBars == -1 || historyFile.HistoryFileBars.Count() < maxBars))
                        {
                            HistoryFileBar bar = new HistoryFileBar();

                            if (historyFileHeader.Version == DbVersion)
                            {
                                bar.StartTime = Utilities.UnixToDateTime(binReader.ReadUInt32());
                                bar.Open = binReader.ReadDouble();
                                bar.Low = binReader.ReadDouble();
                                bar.High = binReader.ReadDouble();
                                bar.Close = binReader.ReadDouble();
                                bar.Volume = Convert.ToUInt64(binReader.ReadDouble());
                            }

                            // Version 401 stores high before low, the reverse of the 400 layout.
                            // For a version that is neither 400 nor 401, no fields are read and an
                            // empty bar is added for every 60 bytes.
                            if (historyFileHeader.Version == 401)
                            {
                                bar.StartTime = Utilities.UnixToDateTime(binReader.ReadUInt64());
                                bar.Open = binReader.ReadDouble();
                                bar.High = binReader.ReadDouble();
                                bar.Low = binReader.ReadDouble();
                                bar.Close = binReader.ReadDouble();
                                bar.Volume = binReader.ReadUInt64();
                                bar.Spread = binReader.ReadInt32();
                                bar.RealVolume = binReader.ReadUInt64();
                            }
                                                        
                            historyFile.HistoryFileBars.Add(bar);
                            i += stride;
                        }

                        binReader.Close();
                    }
                }                
            }
            catch (Exception ex)
            {
                // A truncated last record throws at end of stream and lands here, keeping the bars
                // read before it.
                Logger.Write("Error reading " + filepath + ": " + ex.ToString(), "");
            }
            return historyFile;
        }

        private static class HistoryFileWithTimeframe
        {
            internal static string filename;
            internal static string symbol;
            internal static int period;
        }

        /// <summary>
        /// Builds the symbol list from symbols.sel: a 4-byte header, then 128-byte records with the
        /// name in the first 12 bytes. It can also add offline charts found as .hst files, then
        /// returns everything sorted by name and then period. A failure reading symbols.sel is
        /// logged and the offline scan still runs.
        /// </summary>
        public static List<Symbol> GetSymbols(string historyFolderPath, bool includeOfflineCharts)
        {
            string path = historyFolderPath + "symbols.sel";

            Logger.Write("ReadSymbolsFile=" + path, "");

            List<Symbol> symbols = new List<Symbol>();

            try
            {
                using (FileStream file = new FileStream(path, FileMode.Open))
                {
                    // Integer division ignores a partial record at the end; e.g. a 516-byte file
                    // gives (516 - 4) / 128 = 4 symbols.
                    int stride = 128;

                    // data area of the "symbols.sel" file
                    long symbolsTotal = (file.Length - 4) / stride;

                    Logger.Write("symbolsTotal=" + symbolsTotal, "");

                    // skip the file header
                    file.Seek(4, SeekOrigin.Begin);

                    using (BinaryReader binReader = new BinaryReader(file))
                    {
                        for (int i = 0; i < symbolsTotal; i++)
                        {
                            // Digits is set to 5 for every symbol from this file rather than read
                            // from the record.
                            string symbolName = new string(binReader.ReadChars(12)).Replace("\0", string.Empty);

                            Symbol symbol = new Symbol()
                            {
                                Name = symbolName,
                                IsOffline = false,
                                Digits = 5
                            };

                            // After this, the remaining 116 bytes of the 128-byte record are
                            // skipped.
                            symbols.Add(symbol);

                            // skip the rest of the stride
                            binReader.ReadBytes(116);
                        }

                        binReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error reading " + path + ": " + ex.ToString(), "");
            }


            // Unlike the symbols.sel read, the folder scan below is not inside a try, so an error
            // listing the .hst files propagates to the caller.
            if (includeOfflineCharts)
            {
                // now, add offline history files
                string[] offlineHistoryFilenames = Directory.GetFiles(historyFolderPath, "*.hst");

                Logger.Write("GetOfflineChartsList found = " + offlineHistoryFilenames.Length, "");

                foreach (string offlineHistoryFilename in offlineHistoryFilenames)
                {
                    // Only the header and at most one bar are read per file; a file that failed
                    // before its header was parsed is skipped.
                    HistoryFile historyFile = ReadHistoryFile(offlineHistoryFilename, 1);

                    if (historyFile.HistoryFileHeader == null)
                        continue;

                    // Files whose period is one of these minute counts are skipped; each continue
                    // applies to the foreach, so only files with other periods become offline
                    // symbols.
                    switch (historyFile.HistoryFileHeader.Period)
                    {
                        case  1:
                        case 5:
                        case 15:
                        case 30:
                        case 60:
                        case 240:
                        case 1440:
                        case 10080:
                        case 43200:
                            continue;
                    }

                    Symbol symbol = new Symbol()
                    {
                        PeriodInMinutes = historyFile.HistoryFileHeader.Period,
                        Name = historyFile.HistoryFileHeader.Symbol,
                        OfflineFilename = Path.GetFileName(offlineHistoryFilename),
                        IsOffline = true
                    };

                    Logger.Write("Found offline symbol: " + symbol.Name, "");

                    symbols.Add(symbol);
                }
            }

            // OrderBy and ThenBy sort by name, then by period, so entries sharing a name end up
            // next to each other.
            symbols = symbols.OrderBy(s => s.Name).ThenBy(s => s.PeriodInMinutes).ToList();

            return symbols;
        }

        /// <summary>
        /// Replaces the symbol's tick list with a new empty one; anything still holding the old
        /// list keeps its contents.
        /// </summary>
        public static void ClearBarData(Chart chart)
        {
            chart.Symbol.Ticks = new List<Tick>();
        }

        /// <summary>
        /// Sets the chart's status text and queues a REQUEST_RATES message "&lt;symbol&gt;
        /// &lt;period minutes&gt; &lt;from&gt; &lt;to&gt;", with both times converted by
        /// DateTimeToUnix. It uses PeriodMinutes, not the offline period, and an identical pending
        /// request is not queued twice.
        /// </summary>
        public static void RequestRates(MessageStack messageStack, IntPtr hostFrameHandle, Chart chart, DateTime fromDateTime, DateTime toDateTime)
        {
            Logger.Write("RequestRates", "");

            chart.StatusText = "Requesting history...";

            long from = Utilities.DateTimeToUnix(fromDateTime);
            long to = Utilities.DateTimeToUnix(toDateTime);

            AddMessage(messageStack, hostFrameHandle, Mt4Service.REQUEST_RATES, chart.Symbol.Name + " " + chart.PeriodMinutes + " " + from + " " + to);
        }
    }
}
