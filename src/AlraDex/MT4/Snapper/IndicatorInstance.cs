/*
 * Adds a screenshot strip to one host chart window: thumbnails of the PNG files in a folder, with
 * buttons to capture, open the folder and collapse. The strip is collapsed by setting its Width to
 * 0 and opened by animating Width up to the host's width. A 200 ms hover timer reopens it when the
 * cursor nears the chosen left corner, and the paint handler keeps it docked while no animation
 * runs. Capturing hides the strip, waits on a second timer until it is off screen, saves the
 * bitmap, then rebuilds the thumbnails from disk, which also reopens the strip.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlraDex.MT4.Common;
using Transitions;
using TransitionTypes = Transitions.TransitionTypes;

namespace AlraDex.MT4.Snapper
{
    public class IndicatorInstance
    {
        /// <summary>
        /// Window handle of the host chart frame; every size, cursor conversion and capture is
        /// measured against it.
        /// </summary>
        private readonly IntPtr _hostFrameHandle;

        private ThumbnailsContainer _thumbnailsContainer;
        private FullSizeImageContainer _fullSizeImageContainer;

        private string _hostSymbolName;
        private string _screenshotsFilesPath;
        private bool _takeScreenshot;
        private Timer _captureTimer;
        private Timer _hoverTimer;

        /// <summary>
        /// 0 places the strip at the top of the host, any other value at the bottom; hover opening
        /// only reacts to 0 and 1.
        /// </summary>
        private int _corner;
        private string _hostPeriod;
        /// <summary>
        /// Height of the strip in pixels; with corner 1 and a host 600 high, Top becomes 460.
        /// </summary>
        private const int ContainerHeight = 140;
        /// <summary>
        /// Cursor position from the previous hover tick, in host client coordinates.
        /// </summary>
        private int _lastX;
        private int _lastY;
        /// <summary>
        /// True while a width animation runs; the paint handler and OpenContainer stay out of the
        /// way so they do not fight the transition.
        /// </summary>
        private bool _runningTransition;

        public IndicatorInstance(IntPtr hostFrameHandle, string hostSymbolName, int hostPeriod, string screenshotsFilesPath, int corner)
        {
            // Kept as text because it goes into screenshot file names.
            _hostPeriod = hostPeriod.ToPeriodText();

            _hostFrameHandle = hostFrameHandle;
            _hostSymbolName = hostSymbolName;
            _screenshotsFilesPath = screenshotsFilesPath;
            _corner = corner; 

            WindowsApiService.FixFlicker(hostFrameHandle);

            RECT rect;
            WindowsApiService.GetWindowRect(_hostFrameHandle, out rect);

            _thumbnailsContainer = new ThumbnailsContainer();
            _thumbnailsContainer.linkLabelAlraDex.Text += " v" + Global.FormattedVersionNumber;
            _thumbnailsContainer.Top = _corner == 0 ? 0 : rect.Height - ContainerHeight;

            WindowsApiService.SetControlWindowFrame(_thumbnailsContainer, hostFrameHandle);
            _thumbnailsContainer.flowLayoutPanel.Scroll += FlowLayoutPanelOnScroll;

            // Starting at Width 0 leaves the strip collapsed; ShowImageList below opens it with an
            // animation once the thumbnails are loaded.
            _thumbnailsContainer.Width = 0;
            _thumbnailsContainer.Height = ContainerHeight;
            _thumbnailsContainer.buttonTakeScreenshot.Click += ButtonScreenshotOnClick;
            _thumbnailsContainer.buttonOpenFileExplorer.Click += ButtonOpenFileExplorerOnClick;
            _thumbnailsContainer.buttonClose.Click += ButtonCloseOnClick;
            _thumbnailsContainer.CreateControl();
            
            // Stays off until TriggerScreenshot; then it polls every 200 ms until the hidden strip
            // is gone from the screen.
            _captureTimer = new Timer();
            _captureTimer.Tick += CaptureTimerOnTick;
            _captureTimer.Interval = 200;
            _captureTimer.Enabled = false;

            _thumbnailsContainer.Paint += ThumbnailsContainerOnPaint;

            // Builds the thumbnails before the hover timer exists, and ends by opening the strip.
            ShowImageList();

            // Polls the cursor every 200 ms for the hover-to-open check until RemoveUI disposes
            // it.
            _hoverTimer = new Timer();
            _hoverTimer.Tick += TimerOnTick;
            _hoverTimer.Interval = 200;
            _hoverTimer.Enabled = true;
        }

        private void ButtonOpenFileExplorerOnClick(object sender, EventArgs eventArgs)
        {
            // The folder path is quoted so a path with spaces reaches Explorer as one argument.
            System.Diagnostics.Process.Start("explorer.exe", "\"" + _screenshotsFilesPath + "\"");    
        }

        private void ThumbnailsContainerOnPaint(object sender, PaintEventArgs paintEventArgs)
        {
            // Skipped mid-animation, or the Width set here would override the transition's values.
            if (_runningTransition)
                return;

            RECT rect;
            WindowsApiService.GetWindowRect(_hostFrameHandle, out rect);

            // Only an open strip is re-docked, so a resized host keeps it full width at its corner
            // while a collapsed one stays at 0.
            if (_thumbnailsContainer.Width != 0)
            {
                _thumbnailsContainer.Top = _corner == 0 ? 0 : rect.Height - ContainerHeight;
                _thumbnailsContainer.Width = rect.Width;
            }

            // The viewer, when present, is kept covering the whole host.
            if (_fullSizeImageContainer != null)
            {
                _fullSizeImageContainer.Width = rect.Width;
                _fullSizeImageContainer.Height = rect.Height;
            }
        }

        private void ButtonCloseOnClick(object sender, EventArgs eventArgs)
        {
            // Shrinking to width 0 re-arms the hover-to-open check. As in OpenContainer, the paint
            // handler leaves Width alone until the transition completes.
            _runningTransition = true;
            var transition = new Transition(new TransitionTypes.EaseInEaseOut(200));
            transition.Add(_thumbnailsContainer, "Width", 0);
            transition.TransitionCompletedEvent += (object o, Transition.Args args) =>
            {
                _runningTransition = false;
            };
            transition.Run();
        }

        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            // Read in screen coordinates and converted to host client coordinates so it can be
            // compared with the host's width and height.
            WindowsApiService.POINT lpPoint;
            WindowsApiService.GetCursorPos(out lpPoint);
            WindowsApiService.ScreenToClient(_hostFrameHandle, ref lpPoint);
            
            RECT rect;
            WindowsApiService.GetWindowRect(_hostFrameHandle, out rect);
            // Both X and Y must have changed since the last tick and lie within the host; a purely
            // horizontal or vertical move, or an idle cursor, does nothing.
            if ((_lastX != lpPoint.X && lpPoint.X >= 0 && lpPoint.X < rect.Width) &&
                (_lastY != lpPoint.Y && lpPoint.Y >= 0 && lpPoint.Y < rect.Height))
            {
                _lastX = lpPoint.X;
                _lastY = lpPoint.Y;

                //bottom left
                if ((_corner == 1 && _thumbnailsContainer.Width == 0 && lpPoint.X < 20 && lpPoint.Y > rect.Height - 50) ||
                    (_corner == 0 && _thumbnailsContainer.Width == 0 && lpPoint.X < 20 && lpPoint.Y < 50)) //top left
                {
                    // Opens only while collapsed and within 20 px of the left edge and 50 px of
                    // the chosen edge: with a host 800 by 600 and corner 1, a cursor at (10, 570)
                    // opens it since 570 > 550; corner values other than 0 and 1 never open it
                    // here.
                    OpenContainer();
                }
            }
        }

        private void OpenContainer()
        {
            // Returns if already open or animating, so repeated hover ticks and list rebuilds
            // start at most one animation.
            if (_thumbnailsContainer.Width != 0 || _runningTransition)
                return;

            RECT rect;
            WindowsApiService.GetWindowRect(_hostFrameHandle, out rect);
            // Top is reset against the current host height before growing, so the strip opens at
            // its corner even after the host was resized while collapsed.
            _thumbnailsContainer.Top = _corner == 0 ? 0 : rect.Height - ContainerHeight;

            _runningTransition = true;
            var transition = new Transition(new TransitionTypes.EaseInEaseOut(200));
            // Animates Width from its current value to the host's width over 200 ms with easing.
            transition.Add(_thumbnailsContainer, "Width", rect.Width);

            transition.TransitionCompletedEvent += (object o, Transition.Args args) =>
            {
                _runningTransition = false;
            };

            transition.Run();
        }

        private void FlowLayoutPanelOnScroll(object sender, ScrollEventArgs e)
        {
            FlowLayoutPanel fl = (FlowLayoutPanel)sender;

            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                // The scroll event's new position is assigned to the matching scrollbar of the
                // panel.
                fl.HorizontalScroll.Value = e.NewValue;
            }
            else if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
            {
                fl.VerticalScroll.Value = e.NewValue;
            }
        }

        private void ShowImageList()
        {
            // Rebuilt from disk on each call, after every capture and delete; the old thumbnails are
            // disposed, and with them their tooltips and images.
            foreach (var old in _thumbnailsContainer.flowLayoutPanel.Controls.Cast<Control>().ToList())
                old.Dispose();
            _thumbnailsContainer.flowLayoutPanel.Controls.Clear();

            try
            {
                var directory = new DirectoryInfo(_screenshotsFilesPath);
                // Newest files by creation time come first; a missing or unreadable folder throws
                // and lands in the catch below.
                var files = directory.GetFiles().OrderByDescending(f => f.CreationTime);

                foreach (var file in files)
                {
                    // The extension test is an exact, case-sensitive match, so only files ending
                    // in lowercase .png are shown.
                    if (file.Extension != ".png")
                        continue;

                    var path = Path.Combine(_screenshotsFilesPath, file.Name);

                    var container = new ThumbnailContainer();

                    // The full path rides on the delete button's Tag for ButtonDeleteOnClick.
                    container.buttonDelete.Tag = path;
                    // LoadAsync loads in the background and sets ImageLocation, which
                    // ContainerOnClick reads back for the viewer title.
                    container.pictureBox.LoadAsync(path);
                    container.pictureBox.Click += ContainerOnClick;
                    // Delete buttons start hidden; the MouseEnter handler below shows only the one
                    // for the thumbnail under the cursor and hides the others.
                    container.buttonDelete.Hide();
                    container.buttonDelete.Click += ButtonDeleteOnClick;
                    container.Anchor = AnchorStyles.Top;
                    container.Top = 0;

                    container.pictureBox.MouseEnter += (sender, args) =>
                    {
                        var pictureBox = (PictureBox)sender;
                        foreach (ThumbnailContainer c in _thumbnailsContainer.flowLayoutPanel.Controls)
                        {
                            if (c.pictureBox == pictureBox)
                                c.buttonDelete.Show();
                            else
                                c.buttonDelete.Hide();
                        }
                    };
                    _thumbnailsContainer.flowLayoutPanel.Controls.Add(container);

                    // tool tip for date and time
                    var contextToolTip = new ToolTip();
                    contextToolTip.InitialDelay = 0;
                    contextToolTip.AutoPopDelay = 5000;
                    // Tooltip shows the file name with underscores as spaces and the extension
                    // removed.
                    contextToolTip.SetToolTip(container.pictureBox, ParseFilename(file.Name));
                    // The image open in the full-size viewer stays there.
                    container.Disposed += (sender, args) =>
                    {
                        contextToolTip.Dispose();
                        // The check compares references: ContainerOnClick hands the viewer this
                        // same Image object.
                        if (_fullSizeImageContainer == null || _fullSizeImageContainer.IsDisposed || _fullSizeImageContainer.pictureBox.Image != container.pictureBox.Image)
                            container.pictureBox.Image?.Dispose();
                    };
                }
            }
            catch (Exception e)
            {
                // Errors are logged without detail, and any thumbnails added before the failure
                // stay; the strip is still opened after.
                Logger.Write("ShowImageList failed!");
            }

            OpenContainer();
        }

        private void ButtonDeleteOnClick(object sender, EventArgs eventArgs)
        {
            // Nothing happens unless the user confirms with OK.
            var result = MessageBox.Show("Sure you want to delete this image?", "Delete Image", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
            if (result == DialogResult.OK)
            {
                var button = (Button) sender;
                File.Delete(button.Tag.ToString());
                // Rebuilding from disk drops the deleted file's thumbnail, and ShowImageList
                // disposes the old thumbnail controls.
                ShowImageList();
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void ContainerOnClick(object sender, EventArgs eventArgs)
        {
            var pictureBox = (PictureBox) sender;

            // Each click builds a new viewer sized to the host; clicking the viewer's image
            // disposes it.
            _fullSizeImageContainer = new FullSizeImageContainer();
            RECT rect;
            WindowsApiService.GetWindowRect(_hostFrameHandle, out rect);
            _fullSizeImageContainer.Width = rect.Width;
            _fullSizeImageContainer.Height = rect.Height;

            // Assigns the thumbnail's Image object itself, not a copy; the Disposed handler in
            // ShowImageList relies on this to leave it alone.
            _fullSizeImageContainer.pictureBox.Image = pictureBox.Image;
            WindowsApiService.SetControlWindowFrame(_fullSizeImageContainer, _hostFrameHandle);
            _fullSizeImageContainer.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            _fullSizeImageContainer.pictureBox.Click += (o, args) =>
            {
                _fullSizeImageContainer.Dispose();
            };
            // Title comes from the file path that LoadAsync recorded.
            _fullSizeImageContainer.labelTitle.Text = ParseFilename(Path.GetFileName(pictureBox.ImageLocation));
        }

        private void ButtonScreenshotOnClick(object sender, EventArgs eventArgs)
        {
            TriggerScreenshot();
        }

        private void TriggerScreenshot()
        {
            // The strip is hidden so it does not appear in the capture.
            _thumbnailsContainer.Visible = false;
            _takeScreenshot = true;
            _captureTimer.Enabled = true;
        }

        private void CaptureTimerOnTick(object sender, EventArgs eventArgs)
        {
            if (_takeScreenshot)
            {
                // Keeps polling while the hidden strip is still reported visible, so the capture
                // waits for the host to repaint without it.
                if (WindowsApiService.IsControlVisibleToUser(_thumbnailsContainer))
                    return;

                Logger.Write("_takeScreenshot");
                // Stopped before capturing, so one trigger yields one file.
                _captureTimer.Enabled = false;

                var bmp = ScreenCapturer.Capture(_hostFrameHandle);
                // Name is symbol_period_timestamp.png, with local time as yyyy-M-dd_HH-mm-ss
                // (month without a leading zero); ParseFilename later turns the underscores into
                // spaces for labels.
                var fileName = _hostSymbolName + "_" + _hostPeriod + "_" + DateTime.Now.ToString(@"yyyy-M-dd_HH-mm-ss") + ".png";

                try
                {
                    bmp.Save(Path.Combine(_screenshotsFilesPath, fileName), ImageFormat.Png);
                }
                catch (Exception e)
                {
                    // A failed save is logged; the strip is still restored and the list refreshed.
                    Logger.Write("Could not save screenshot! " + e.Message);
                }

                bmp.Dispose();
                _takeScreenshot = false;
                // Show restores visibility only; Width is untouched, and ShowImageList reopens the
                // strip if it had been collapsed.
                _thumbnailsContainer.Show();
                ShowImageList();
            }
        }

        private string ParseFilename(string filename)
        {
            // Every underscore becomes a space, including any within the symbol name, and every
            // ".png" occurrence is removed.
            var str = filename.Replace("_", " ");
            str = str.Replace(".png", "");
            return str;
        }

        /// <summary>
        /// Called when the instance is deregistered; disposing removes the controls from the chart
        /// and stops the timers.
        /// </summary>
        public void RemoveUI()
        {
            _hoverTimer.Dispose();
            _captureTimer.Dispose();
            _thumbnailsContainer.Dispose();
            if (_fullSizeImageContainer != null)
                _fullSizeImageContainer.Dispose();
        }

        public void TakeScreenshot()
        {
            // Entry point for a capture from outside, taking the same path as the camera button.
            TriggerScreenshot();
        }

    }
}
