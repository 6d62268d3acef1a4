/*
 * Shared test plumbing: a single background UI thread with its own message loop, helpers that move
 * and click the real pointer on the X display, a process wrapper that collects a script's output
 * lines, and helpers that read only the new text in the log files. Every window and control access
 * in the tests goes through Ui.Do, which runs the work synchronously on that thread through
 * Invoke. Click relies on Rect to find a control's screen centre before it presses the button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AlraDex.MT4.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One UI thread with a running message loop for every window of the tests; the pointer is
    /// moved and clicked on the X display with xdotool.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Any control created on the UI thread can be passed to Invoke and BeginInvoke to run work
        /// on that thread.
        /// </summary>
        private static readonly Control Marshal;

        static Ui()
        {
            Control control = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                control = new Control();
                // The handle is created before the event is set, so Invoke works as soon as the
                // constructor returns.
                control.CreateControl();
                ready.Set();
                // Application.Run without a form keeps the message loop running for the life of
                // the process; IsBackground lets the process exit regardless.
                Application.Run();
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment on the thread that owns its windows.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            Marshal = control;
        }

        public static T Do<T>(Func<T> func) => (T)Marshal.Invoke(func);
        public static void Do(Action action) => Marshal.Invoke(action);
        public static void Post(Action action) => Marshal.BeginInvoke(action);

        public static void WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var clock = Stopwatch.StartNew();
            // The condition is checked on the UI thread every 50 ms, and a TimeoutException is
            // thrown once the limit has passed.
            while (!Do(condition))
            {
                if (clock.ElapsedMilliseconds > milliseconds) throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        public static RECT Rect(Control control) => Do(() =>
        {
            RECT rect;
            // GetWindowRect gives screen coordinates, which is what xdotool expects.
            WindowsApiService.GetWindowRect(control.Handle, out rect);
            return rect;
        });

        public static void Xdotool(string arguments) =>
            Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }).WaitForExit();

        public static void Point(Control control)
        {
            var rect = Rect(control);
            Xdotool("mousemove " + (rect.Left + rect.Width / 2) + " " + (rect.Top + rect.Height / 2));
            // The pause gives hover handlers time to react before the caller checks the result.
            Thread.Sleep(300);
        }

        public static void Click(Control control)
        {
            Point(control);
            Xdotool("click 1");
            Thread.Sleep(300);
        }
    }

    /// <summary>
    /// A stand-in server of stubs/, started on a free port and stopped after the tests that use it.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly Process _process;
        public readonly List<string> Lines = new List<string>();
        public int Port;

        public StandIn(string script, string arguments)
        {
            var path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs", script));
            _process = Process.Start(new ProcessStartInfo("python3", path + " " + arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // Output lines arrive on another thread, so the list is locked while a line is added.
            _process.OutputDataReceived += (sender, args) => { lock (Lines) Lines.Add(args.Data); };
            _process.BeginOutputReadLine();
        }

        public void Dispose()
        {
            // Dispose returns early if the process has already exited, so it can be called more
            // than once.
            if (_process.HasExited) return;
            _process.Kill();
            _process.WaitForExit();
        }
    }

    public static class Logs
    {
        public static string Path(string name) =>
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);

        public static string Common => Path("AlraDex.Common.log");
        public static string Snapper => Path("AlraDex.Snapper.log");

        /// <summary>What a log gained since its length was taken.</summary>
        public static string Since(string path, long length)
        {
            var text = File.Exists(path) ? File.ReadAllText(path) : "";
            // If the file is now shorter than the saved length, for example after it was cleared
            // or started again, the whole text is returned.
            return text.Length >= length ? text.Substring((int)length) : text;
        }

        public static long Length(string path) => File.Exists(path) ? new FileInfo(path).Length : 0;
    }
}
