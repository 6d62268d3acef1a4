using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AlraDex.MT4.Common;
using AlraDex.MT4.Snapper;
using SnapperHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Opens a chart window with the snapper strip attached and checks how the strip lists, shows,
    /// saves and deletes PNG screenshots in a temporary folder. The constructor fills that folder
    /// before each test, and Open waits until the indicator instance is registered under the frame
    /// handle and the strip has finished opening. Private fields of that instance are read by
    /// reflection, and the pointer is moved and clicked for real.
    /// </summary>
    public class SnapperTests : IDisposable
    {
        /// <summary>
        /// The two names differ only in the day, so the newer screenshot sorts after the older one
        /// by name as well.
        /// </summary>
        private const string Older = "EURUSD_H1_2026-12-13_09-30-05.png", Newer = "EURUSD_H1_2026-12-14_09-30-05.png";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "snapper-" + Guid.NewGuid());
        private ChartWindow _window;

        public SnapperTests()
        {
            Directory.CreateDirectory(_folder);
            foreach (var name in new[] { Older, Newer })
            {
                using (var bitmap = new Bitmap(200, 120))
                    bitmap.Save(Path.Combine(_folder, name), ImageFormat.Png);
                // More than a second between the saves makes the two files' write times differ as
                // well.
                Thread.Sleep(1100);
            }
            // A file that is not a PNG, which must never show up in the strip.
            File.WriteAllText(Path.Combine(_folder, "notes.txt"), "not a screenshot");
        }

        public void Dispose()
        {
            if (_window != null) Ui.Do(_window.Close);
            // Moving the pointer away keeps hover state from carrying over into the next test.
            Ui.Xdotool("mousemove 1000 700");
        }

        private ThumbnailsContainer Open(int corner, string folder = null)
        {
            _window = Ui.Do(() => { var w = new ChartWindow("EURUSD", 60, folder ?? _folder, corner); w.Show(); return w; });
            // A width of 800 means the strip has finished sliding open.
            Ui.WaitFor(() => Global.IndicatorInstances.ContainsKey(_window.Frame.Handle) && Strip().Width == 800);
            return Strip();
        }

        private T Field<T>(string name) => Ui.Do(() => (T)typeof(IndicatorInstance)
            .GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Global.IndicatorInstances[_window.Frame.Handle]));

        private ThumbnailsContainer Strip() => Field<ThumbnailsContainer>("_thumbnailsContainer");

        private ThumbnailContainer[] Thumbnails() => Ui.Do(() => Strip().flowLayoutPanel.Controls.Cast<ThumbnailContainer>().ToArray());

        /// <summary>
        /// Each thumbnail's delete button carries the full path of its image in Tag.
        /// </summary>
        private string[] Listed() => Thumbnails().Select(t => Path.GetFileName((string)t.buttonDelete.Tag)).ToArray();

        [Fact]
        public void AttachSlidesTheStripOpenListingThePngsNewestFirst()
        {
            foreach (var corner in new[] { 0, 1 })
            {
                var strip = Open(corner);
                var frame = Ui.Rect(_window.Frame);
                var rect = Ui.Rect(strip);
                Assert.Equal(frame.Left, rect.Left);
                // Corner 0 puts the 140-pixel strip along the top of the frame, and corner 1 puts
                // it along the bottom.
                Assert.Equal(corner == 0 ? frame.Top : frame.Bottom - 140, rect.Top);
                Assert.Equal(140, rect.Height);
                Assert.EndsWith(" v1.00", Ui.Do(() => strip.linkLabelAlraDex.Text));
                Assert.Equal(new[] { Newer, Older }, Listed());
                Ui.Point(Thumbnails()[1].pictureBox);
                // Hovering over the older thumbnail opens a window titled with the file name,
                // underscores replaced by spaces and without the extension.
                Ui.WaitFor(() => WindowsApiService.FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, "EURUSD H1 2026-12-13 09-30-05") != IntPtr.Zero);
                // The window is closed inside the loop so the next corner starts with a fresh one.
                Dispose();
            }
        }

        [Fact]
        public void ScreenshotsSaveTheChartWithoutTheStripAndListItFirst()
        {
            var strip = Open(0);
            var pattern = new Regex(@"^EURUSD_H1_" + DateTime.Now.Year + @"-\d{1,2}-\d{2}_\d{2}-\d{2}-\d{2}\.png$");
            foreach (var takeScreenshot in new Action[] { () => Ui.Click(strip.buttonTakeScreenshot), () => Ui.Do(() => Indicator.TakeScreenshot(_window.Frame.Handle)) })
            {
                var count = Directory.GetFiles(_folder).Length;
                takeScreenshot();
                // The count taken before includes notes.txt: 3 files become 4, while the strip
                // lists only the 3 PNGs, which equals the old count.
                Ui.WaitFor(() => Directory.GetFiles(_folder).Length == count + 1 && strip.Visible && Strip().flowLayoutPanel.Controls.Count == count);
                var saved = Listed()[0];
                Assert.Matches(pattern, saved);
                using (var image = new Bitmap(Path.Combine(_folder, saved)))
                {
                    Assert.Equal(new Size(800, 500), image.Size);
                    // A black pixel at (700, 10) shows that the area under the strip was not
                    // captured.
                    Assert.Equal(Color.Black.ToArgb(), image.GetPixel(700, 10).ToArgb());
                }
                // Names have one-second resolution, so waiting keeps the second screenshot from
                // reusing the first one's name.
                Thread.Sleep(1100);
            }
        }

        [Fact]
        public void ClickingAThumbnailShowsItFullSizeUntilClicked()
        {
            Open(0);
            Ui.Click(Thumbnails()[0].pictureBox);
            var viewer = Field<FullSizeImageContainer>("_fullSizeImageContainer");
            Assert.Equal("EURUSD H1 2026-12-14 09-30-05", Ui.Do(() => viewer.labelTitle.Text));
            var rect = Ui.Rect(viewer);
            // The full-size viewer covers the chart frame exactly.
            Assert.Equal(Ui.Rect(_window.Frame), rect);
            Ui.Click(viewer.pictureBox);
            Assert.True(Ui.Do(() => viewer.IsDisposed));
        }

        private void Delete(ThumbnailContainer thumbnail, string answer)
        {
            Ui.Point(thumbnail.pictureBox);
            // Pointing at the first thumbnail shows only its own delete button.
            Assert.Equal(new[] { true, false }, Thumbnails().Select(t => Ui.Do(() => t.buttonDelete.Visible)));
            Ui.Click(thumbnail.buttonDelete);
            Form box = null;
            Ui.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Delete Image")) != null);
            // The message box text is read from its private msgbox_text field.
            Assert.Equal("Sure you want to delete this image?", Ui.Do(() => box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box)));
            Ui.Click(Ui.Do(() => box.Controls.Cast<Control>().First(c => c.Text == answer)));
        }

        [Fact]
        public void DeleteAsksAndRemovesTheFileOnlyOnOk()
        {
            Open(0);
            Delete(Thumbnails()[0], "Cancel");
            Assert.Equal(new[] { Newer, Older }, Listed());
            var before = Thumbnails();
            Delete(Thumbnails()[0], "OK");
            Ui.WaitFor(() => Strip().flowLayoutPanel.Controls.Count == 1);
            // After a delete the whole list is rebuilt, so every earlier thumbnail control is
            // disposed.
            Assert.All(before, thumbnail => Assert.True(Ui.Do(() => thumbnail.IsDisposed)));
            Assert.Equal(new[] { Older }, Listed());
            Assert.False(File.Exists(Path.Combine(_folder, Newer)));
        }

        [Fact]
        public void CloseSlidesTheStripShutAndTheCornerOpensItAgain()
        {
            foreach (var corner in new[] { 0, 1 })
            {
                var strip = Open(corner);
                Ui.Click(strip.buttonClose);
                Ui.WaitFor(() => strip.Width == 0);
                var frame = Ui.Rect(_window.Frame);
                // A pointer 30 pixels in and 10 from the edge is still near the corner but must
                // not reopen the strip.
                Ui.Xdotool("mousemove " + (frame.Left + 30) + " " + (corner == 0 ? frame.Top + 10 : frame.Bottom - 10));
                Thread.Sleep(500);
                Assert.Equal(0, Ui.Do(() => strip.Width));
                // A point 10 pixels in from the side and 40 from the edge reopens it.
                Ui.Xdotool("mousemove " + (frame.Left + 10) + " " + (corner == 0 ? frame.Top + 40 : frame.Bottom - 40));
                Ui.WaitFor(() => strip.Width == 800);
                Dispose();
            }
        }

        [Fact]
        public void FolderButtonStartsExplorerWithTheQuotedFolder()
        {
            var bin = Path.Combine(_folder, "bin");
            Directory.CreateDirectory(bin);
            // A script named explorer.exe placed first on PATH records the arguments it receives,
            // so the test can read what the button passed.
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\necho \"$@\" > " + bin + "/args\n");
            System.Diagnostics.Process.Start("chmod", "+x " + bin + "/explorer.exe").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                Ui.Click(Open(0).buttonOpenFileExplorer);
                Ui.WaitFor(() => File.Exists(bin + "/args"));
                Thread.Sleep(200);
                // The folder arrives as one argument, so the script writes it on a single line.
                Assert.Equal(_folder + "\n", File.ReadAllText(bin + "/args"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void RemovalTakesTheStripAwayAndLaterCallsOnlyLog()
        {
            var strip = Open(0);
            var handle = _window.Frame.Handle;
            var timer = Field<System.Windows.Forms.Timer>("_hoverTimer");
            // After DeInit the strip is disposed and the hover timer stops.
            Ui.Do(() => Indicator.DeInit(handle));
            Assert.True(Ui.Do(() => strip.IsDisposed));
            Assert.False(Ui.Do(() => timer.Enabled));
            var log = Logs.Length(Logs.Snapper);
            var files = Directory.GetFiles(_folder).Length;
            Ui.Do(() => Indicator.TakeScreenshot(handle));
            Thread.Sleep(500);
            // A later screenshot call for the removed handle only logs that the instance could not
            // be found, and saves no file.
            Assert.Contains("GetIndicatorInstance ERROR - could not find instance", Logs.Since(Logs.Snapper, log));
            Assert.Equal(files, Directory.GetFiles(_folder).Length);
        }

        [Fact]
        public void AMissingFolderOpensAnEmptyStripAndLogs()
        {
            var log = Logs.Length(Logs.Snapper);
            // The folder does not exist, so the strip opens with no thumbnails and the listing
            // failure is logged.
            Open(0, Path.Combine(_folder, "missing"));
            Assert.Empty(Thumbnails());
            Assert.Contains("ShowImageList failed!", Logs.Since(Logs.Snapper, log));
        }
    }
}
