/*
 * Turns a symbol's stored ticks into time, range, renko or tick-volume bars, writes them to a
 * history file through Mt4Service and refreshes the charts. Builds are incremental: each takes
 * only ticks newer than the live bar's last tick, so Start must first empty Bars and recreate the
 * file before a full rebuild. In replay mode a timer moves a cutoff forward, and each timer tick
 * builds up to it. Transport commands step a bar back or forward, play, pause or jump to a time.
 * The lock on the chart instance, taken by the synchronized methods and by the timer through
 * Monitor, keeps builds from overlapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Newtonsoft.Json;
using AlraDex.MT4.Common.Services;

namespace AlraDex.MT4.Common.Models
{
    /// <summary>
    /// With opt-in serialization only the [JsonProperty] settings are written. Bars, ticks, replay
    /// state and window handles are not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Chart : INotifyPropertyChanged
    {
        public const string BarsChangedEvent = "BarsChangedEvent";
        public const string TimeChangedEvent = "TimeChangedEvent";
        public const string StatusTextChangedEvent = "StatusTextChangedEvent";

        /// <summary>
        /// Replay cutoff: in replay mode, ticks stamped after it are held back unless the last bar
        /// is being closed.
        /// </summary>
        private DateTime _buildBarsToDateTime;
        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// Timer period in milliseconds. Each tick moves the cutoff by interval × ReplaySpeed, so
        /// at the speed of 30 that Start sets, 3,000 ms of tick time pass per 100 ms of real time.
        /// </summary>
        private int interval = 100;
        private bool buildingBars;
        private string _statusText;
        private bool _isReplayMode;
        private DateTime _savedBuildBarsToDateTime;

        [JsonProperty]
        public Symbol Symbol { get; set; }
        [JsonProperty]
        public int PeriodMinutes { get; set; }
        [JsonProperty]
        public int OfflinePeriodMinutes { get; set; }

        [JsonProperty]
        public string PeriodText { get; set; }
        [JsonProperty]
        public int Digits { get; set; }
        [JsonProperty]
        public ChartType ChartType { get; set; }
        [JsonProperty]
        public double RangeSize { get; set; }
        [JsonProperty]
        public double RenkoBrickSize { get; set; }
        [JsonProperty]
        public bool RenkoShowWicks { get; set; }
        [JsonProperty]
        public double TickVolumeSize { get; set; }

        public Tick LastTickAdded { get; set; }
        public Tick PreviousTickAdded { get; set; }
        public List<Bar> Bars { get; set; }

        /// <summary>
        /// Null while Bars is empty. Each builder treats that as "open the first bar from this
        /// tick".
        /// </summary>
        public Bar LiveBar => Bars.LastOrDefault();
        public DateTime BuildBarsToDateTime => _buildBarsToDateTime;
        public bool IsTransportMaster { get; set; }
        public bool IsReplayMode => _isReplayMode;
        public int ReplaySpeed { get; set; }
        /// <summary>
        /// Playing state is just whether the replay timer is enabled.
        /// </summary>
        public bool IsPlaying => _timer.Enabled;
        public IntPtr MdiWindowHandle { get; set; }
        public string HistoryFolderPath { get; set; }

        public Chart()
        {
            ReplaySpeed = 1;
            Bars = new List<Bar>();
            // The timer is created stopped, and Elapsed fires on a thread-pool thread, not the UI
            // thread.
            _timer = new System.Timers.Timer(interval);
            _timer.Elapsed += TimerOnTick;
        }

        public void Start()
        {
            Start(IsReplayMode, BuildBarsToDateTime);
        }

        public void Start(bool replayMode)
        {
            Start(replayMode, BuildBarsToDateTime);
        }

        /// <summary>
        /// Discards all bars and recreates the history file, then rebuilds from every stored tick
        /// up to the cutoff. Replay speed is forced to 30 on every start, overriding the default of
        /// 1. Like TransportCommand and BuildBars it holds the chart's lock, so it never runs
        /// beside a build on the replay timer's thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Start(bool replayMode, DateTime buildBarsToDateTime)
        {
            // Mode and cutoff are set before the bar list is replaced and the build runs, so the
            // build's tick filter sees the new values.
            _buildBarsToDateTime = buildBarsToDateTime;
            _isReplayMode = replayMode;
            ReplaySpeed = 30;
            Bars = new List<Bar>();

            Mt4Service.CreateHistoryFile(HistoryFolderPath, this);
            BuildBarsAsync();
        }

        public enum TransportCommandValue
        {
            BackBar = 1,
            StartStop = 2,
            ForwardBar = 3,
            SetDateTime = 4,
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void TransportCommand(TransportCommandValue transportCommand, DateTime? dateTime = null)
        {
            // Outside replay mode every command is ignored.
            if (!IsReplayMode) return;

            if (transportCommand == TransportCommandValue.SetDateTime)
            {
                // A null time means no cutoff, so the rebuild takes every stored tick.
                Start(true, dateTime ?? DateTime.MaxValue);
            }
            // With one bar or none there is no bar to step back to, and the command does nothing.
            if (transportCommand == TransportCommandValue.BackBar && Bars.Count > 1)
            {
                StopReplay();
                Bars.Remove(LiveBar);
                // After removal the live bar is the previous one, so the cutoff moves back to its
                // last tick.
                _buildBarsToDateTime = LiveBar.LastTickTimeStamp;
                Mt4Service.RemoveHistoryFileBar(HistoryFolderPath, this);
                Mt4Service.RefreshCharts(MdiWindowHandle, this);
            }
            if (transportCommand == TransportCommandValue.StartStop)
            {
                if(!IsPlaying)
                    StartReplay();
                else
                    StopReplay();
            }
            if (transportCommand == TransportCommandValue.ForwardBar)
            {
                // Closing the last bar lifts the cutoff, so the build goes past it until a new bar
                // has opened. The cutoff then moves to the last tick of that bar, and later timer
                // ticks continue from there.
                StopReplay();
                BuildBars(true);
                _buildBarsToDateTime = Bars.Last().LastTickTimeStamp;
            }
        }

        /// <summary>
        /// Runs the build on the caller's thread with the cutoff applied and no early stop.
        /// </summary>
        public void BuildBarsAsync()
        {
            BuildBars(false);
        }

        /// <summary>
        /// The chart's lock keeps one build at a time, and a timer tick that comes while a build or
        /// a transport command holds it is dropped. The flag drops reentrant calls on the same
        /// thread, and is cleared however the build ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void BuildBars(bool closeLastBar)
        {
            if (buildingBars) return;
            Logger.Write("BuildBars Start");
            buildingBars = true;
            try
            {
                // skip if no ticks
                if (!Symbol.Ticks.Any())
                    return;
                // Start point of the incremental build. With no bars every tick qualifies. A tick
                // stamped the same as the live bar's last tick is not picked up again.
                var lastTickTimeStamp = Bars.Any() ? Bars.Last().LastTickTimeStamp : DateTime.MinValue;
                // The upper bound is the replay cutoff only when replaying and not closing the
                // last bar. Otherwise every newer tick is taken. Where clauses keep list order, so
                // ticks are consumed in the order they were added.
                var ticks = Symbol.Ticks.Where(t => t.TimeStamp > lastTickTimeStamp && t.TimeStamp <= ((IsReplayMode && !closeLastBar) ? BuildBarsToDateTime : DateTime.MaxValue)).ToList();

                // skip if no new ticks
                if (!ticks.Any())
                    return;
                // Each builder returns the last tick it consumed, which becomes LastTickAdded. The
                // earlier value is kept as PreviousTickAdded.
                PreviousTickAdded = LastTickAdded;
                // If ChartType matches none of the four, no builder runs, but the event, file
                // write and refresh below still happen.
                if (ChartType == ChartType.Time) LastTickAdded = TimePeriod(ticks, closeLastBar);
                if (ChartType == ChartType.Range) LastTickAdded = Range(ticks, closeLastBar);
                if (ChartType == ChartType.Renko) LastTickAdded = Renko(ticks, closeLastBar);
                if (ChartType == ChartType.TickVolume) LastTickAdded = TickVolume(ticks, closeLastBar);

                OnPropertyChanged(BarsChangedEvent);
                Mt4Service.WriteHistoryFileBars(HistoryFolderPath, this);
                Mt4Service.RefreshCharts(MdiWindowHandle, this);
            }
            finally
            {
                buildingBars = false;
            }
            Logger.Write("BuildBars End");
        }


        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            if (!IsReplayMode) return;
            // The cutoff advances even when this tick is then dropped, so the next tick that gets
            // the lock builds the skipped span as well.
            _buildBarsToDateTime = BuildBarsToDateTime.AddMilliseconds(interval * ReplaySpeed);
            // Start, TransportCommand and BuildBars lock the chart itself (MethodImplOptions.Synchronized);
            // a tick that finds it locked is dropped, and the next one builds its ticks.
            if (!Monitor.TryEnter(this)) return;
            try { BuildBarsAsync(); }
            finally { Monitor.Exit(this); }
        }

        /// <summary>
        /// Bars are aligned to period boundaries. A tick whose minute reaches the live bar's minute
        /// plus PeriodMinutes opens a bar stamped at the rounded-down boundary. With
        /// exitAtFirstCloseBar, the first new bar is filled with its ticks, and the loop stops at
        /// the next boundary without opening another.
        /// </summary>
        internal Tick TimePeriod(List<Tick> ticks, bool exitAtFirstCloseBar)
        {
            var barCount = Bars.Count();
            Tick lastTick = null;
            foreach (var tick in ticks)
            {
                if (LiveBar != null)
                {
                    if (tick.MinuteTimeStamp >= LiveBar.MinuteTimeStamp.AddMinutes(PeriodMinutes))
                    {
                        if (exitAtFirstCloseBar && Bars.Count() > barCount) { break; }
                        // For example, with PeriodMinutes 5 a tick at 10:07:30 opens a bar stamped
                        // 10:05:00.
                        AddBar(tick.Bid, tick.Volume, RoundDown(tick.TimeStamp, TimeSpan.FromMinutes(PeriodMinutes)));
                    }
                    else
                    {
                        UpdateLiveBar(tick);
                    }
                }
                else
                {
                    AddBar(tick.Bid, tick.Volume, RoundDown(tick.TimeStamp, TimeSpan.FromMinutes(PeriodMinutes)));
                }
                LiveBar.LastTickTimeStamp = tick.TimeStamp;
                lastTick = tick;
            }
            return lastTick;
        }

        public static DateTime RoundDown(DateTime dt, TimeSpan d)
        {
            // For example, 10:07:30 with a 5-minute span leaves 2.5 minutes of excess ticks,
            // giving 10:05:00 with the same Kind. A zero span divides by zero and throws.
            long excessTicks = dt.Ticks % d.Ticks;
            return new DateTime(dt.Ticks - excessTicks, dt.Kind);
        }

        /// <summary>
        /// Counts every tick as volume 1 and closes a bar once its volume reaches TickVolumeSize.
        /// With a size of 3, ticks 1 to 3 fill one bar and tick 4 opens the next. With
        /// exitAtFirstCloseBar, the check runs before each tick is placed, so the loop stops on the
        /// tick after a new bar opens, leaving that bar with only its first tick.
        /// </summary>
        public Tick TickVolume(List<Tick> ticks, bool exitAtFirstCloseBar)
        {
            var barCount = Bars.Count();
            Tick lastTick = null;
            foreach (var tick in ticks)
            {
                // This overwrites Volume on the Tick object held in Symbol.Ticks, not on a copy.
                tick.Volume = 1;
                if (LiveBar != null)
                {
                    if (exitAtFirstCloseBar && Bars.Count() > barCount) { break; }
                    if (LiveBar.Volume >= TickVolumeSize) AddBar(tick);
                    else UpdateLiveBar(tick);
                }
                else
                {
                    AddBar(tick);
                }
                lastTick = tick;
            }
            return lastTick;
        }

        /// <summary>
        /// Each bar spans at most RangeSize from low to high. The loops below handle a jump wider
        /// than one range by closing several bars at their boundaries. For example, with RangeSize
        /// 10, low 100 and a tick at 125, bars close at 110 and 120, and the live bar opened at 120
        /// then takes the tick as its high and close.
        /// </summary>
        public Tick Range(List<Tick> ticks, bool exitAtFirstCloseBar)
        {
            var barCount = Bars.Count();
            Tick lastTick = null;
            foreach (var tick in ticks)
            {
                if (LiveBar != null)
                {
                    while (tick.Bid >= LiveBar.Low + RangeSize)
                    {
                        LiveBar.Close = LiveBar.Low + RangeSize;
                        LiveBar.High = LiveBar.Close;
                        // Returning here leaves the live bar closed at the boundary without opening
                        // a new one.
                        if (exitAtFirstCloseBar && Bars.Count() > barCount) { return lastTick; }
                        // New boundary bars open at the boundary price with volume 0. The tick's
                        // own volume goes to the last bar opened.
                        AddBar(LiveBar.Close, 0, tick.TimeStamp);
                    }
                    while (tick.Bid <= LiveBar.High - RangeSize)
                    {
                        LiveBar.Close = LiveBar.High - RangeSize;
                        LiveBar.Low = LiveBar.Close;
                        if (exitAtFirstCloseBar && Bars.Count() > barCount) { return lastTick; }
                        AddBar(LiveBar.Close, 0, tick.TimeStamp);
                    }
                    // After the loops the tick is within one range of the live bar, so it only
                    // extends the high or low and sets the close.
                    if (tick.Bid > LiveBar.High) LiveBar.High = tick.Bid;
                    if (tick.Bid < LiveBar.Low) LiveBar.Low = tick.Bid;
                    LiveBar.Close = tick.Bid;
                    LiveBar.Volume += tick.Volume;
                    LiveBar.LastTickTimeStamp = tick.TimeStamp;
                }
                else
                {
                    AddBar(tick);
                }
                lastTick = tick;
            }
            return lastTick;
        }

        /// <summary>
        /// Builds bricks of RenkoBrickSize measured from the previous brick's top or bottom. The up
        /// loop runs first, and the down loop is tried only if no up brick formed. A reversal must
        /// pass the far edge of the previous brick, so it needs a move of two brick sizes. The
        /// early-exit check comes after the whole tick is handled, so one tick still makes every
        /// brick it crosses.
        /// </summary>
        public Tick Renko(List<Tick> ticks, bool exitAtFirstCloseBar)
        {
            var barCount = Bars.Count();
            Tick lastTick = null;
            foreach (var tick in ticks)
            {
                if (LiveBar != null)
                {
                    var isUpTrend = false;
                    // For example, with a size of 10 and a previous bull brick from 100 to 110, a
                    // tick at 120 turns the live bar into a 110 to 120 brick and opens a new bar
                    // at 120. The loop then measures from that brick.
                    while (tick.Bid >= (LiveBar.PreviousBar.IsBull ? LiveBar.PreviousBar.Close : LiveBar.PreviousBar.Open) + RenkoBrickSize)
                    {
                        LiveBar.Open = LiveBar.PreviousBar.IsBull ? LiveBar.PreviousBar.Close : LiveBar.PreviousBar.Open;
                        LiveBar.Close = LiveBar.Open + RenkoBrickSize;
                        LiveBar.High = LiveBar.Open + RenkoBrickSize;
                        if (!RenkoShowWicks) LiveBar.Low = LiveBar.Open;

                        LiveBar.LastTickTimeStamp = tick.TimeStamp;
                        AddBar(LiveBar.Close, 1, tick.TimeStamp);
                        isUpTrend = true;
                    }
                    if (!isUpTrend)
                    {
                        // With the same bull brick from 100 to 110, a tick must reach 90 or lower:
                        // the brick's open minus one size. The live bar becomes a 100 to 90 brick.
                        while (tick.Bid <= (LiveBar.PreviousBar.IsBull ? LiveBar.PreviousBar.Open : LiveBar.PreviousBar.Close) - RenkoBrickSize)
                        {
                            LiveBar.Open = LiveBar.PreviousBar.IsBull ? LiveBar.PreviousBar.Open : LiveBar.PreviousBar.Close;
                            LiveBar.Close = LiveBar.Open - RenkoBrickSize;
                            LiveBar.Low = LiveBar.Open - RenkoBrickSize;
                            if (!RenkoShowWicks) LiveBar.High = LiveBar.Open;

                            LiveBar.LastTickTimeStamp = tick.TimeStamp;
                            AddBar(LiveBar.Close, 1, tick.TimeStamp);
                        }
                    }
                    // The forming bar's open snaps to the previous brick's edge that price has
                    // reached: its top when at or above it, its bottom when at or below it.
                    var lastBarHighOrOpen = LiveBar.PreviousBar.IsBull ? LiveBar.PreviousBar.Close : LiveBar.PreviousBar.Open;
                    if (tick.Bid >= lastBarHighOrOpen) LiveBar.Open = lastBarHighOrOpen;
                    var lastBarLowOrClose = LiveBar.PreviousBar.IsBull ? LiveBar.PreviousBar.Open : LiveBar.PreviousBar.Close;
                    if (tick.Bid <= lastBarLowOrClose) LiveBar.Open = lastBarLowOrClose;
                    if (tick.Bid > LiveBar.High) LiveBar.High = tick.Bid;
                    if (tick.Bid < LiveBar.Low) LiveBar.Low = tick.Bid;
                    LiveBar.Close = tick.Bid;
                    LiveBar.Volume += tick.Volume;
                    LiveBar.LastTickTimeStamp = tick.TimeStamp;
                }
                else
                {
                    // The seeded previous brick runs from bid − size up to bid. The first up brick
                    // needs a rise of one size, and the first down brick needs a fall of two
                    // sizes.
                    AddBar(tick);
                    LiveBar.PreviousBar = new Bar // Renko requires availabale Previous Bar at start
                    {
                        Low = tick.Bid - RenkoBrickSize,
                        High = tick.Bid,
                        Open = tick.Bid - RenkoBrickSize,
                        Close = tick.Bid,
                    };
                }
                lastTick = tick;
                if (exitAtFirstCloseBar && Bars.Count() > barCount) { break; }
            }
            return lastTick;
        }

        /// <summary>
        /// Links the new bar to the current live bar through PreviousBar before adding it, so the
        /// bars form a backward chain that Renko reads.
        /// </summary>
        public void AddBar(Tick tick)
        {
            var bar = new Bar
            {
                Open = tick.Bid,
                High = tick.Bid,
                Low = tick.Bid,
                Close = tick.Bid,
                Volume = tick.Volume,
                StartTime = tick.TimeStamp,
                PreviousBar = LiveBar,
                MinuteTimeStamp = tick.MinuteTimeStamp,
                LastTickTimeStamp = tick.TimeStamp,
            };
            Bars.Add(bar);
        }
        /// <summary>
        /// Like the tick overload, but the minute stamp is computed from timeStamp. The builders
        /// use it to open bars at a rounded time or a boundary price.
        /// </summary>
        public void AddBar(double bid, ulong volume, DateTime timeStamp)
        {
            var bar = new Bar
            {
                Open = bid,
                High = bid,
                Low = bid,
                Close = bid,
                Volume = volume,
                StartTime = timeStamp,
                PreviousBar = LiveBar,
                MinuteTimeStamp = Utilities.MinuteDateTime(timeStamp),
                LastTickTimeStamp = timeStamp,
            };
            Bars.Add(bar);
        }
        public void UpdateLiveBar(Tick tick)
        {
            LiveBar.Volume += tick.Volume;
            LiveBar.Close = tick.Bid;
            // A low of zero is treated as unset, so the first tick always replaces it.
            if (tick.Bid < LiveBar.Low || LiveBar.Low == 0) LiveBar.Low = tick.Bid;
            if (tick.Bid > LiveBar.High) LiveBar.High = tick.Bid;
            LiveBar.LastTickTimeStamp = tick.TimeStamp;
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                // The change is raised under the StatusTextChangedEvent name, not the property's
                // own name.
                _statusText = value;
                OnPropertyChanged(StatusTextChangedEvent);
            }
        }

        public Control OverlayChartInfoLabel { get; set; }

        /// <summary>
        /// For example, symbol "EURUSD" with OfflinePeriodMinutes 2 gives "EURUSD2.hst".
        /// </summary>
        public string OfflineFilename => Symbol.Name + OfflinePeriodMinutes + ".hst";

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a listener leaving between the null check
            // and the call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only stops the timer. Mode, cutoff and bars are left as they are.
        /// </summary>
        public void StopReplay()
        {
            _timer.Stop();
        }

        public void StartReplay()
        {
            _timer.Start();
        }
    }
}
