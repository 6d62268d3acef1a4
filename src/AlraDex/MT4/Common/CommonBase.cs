/*
 * Holds shared MT4-side state: charts, symbols, a message stack, file paths, host chart settings
 * and a set of window handles. Setting ControllerHostFrameHandle is the only way the other three
 * handles change, and it finds the application, host and MDI windows by walking up from the frame.
 * The constructor creates the message stack and an empty chart list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using AlraDex.MT4.Common.Enums;
using AlraDex.MT4.Common.Models;


namespace AlraDex.MT4.Common
{
    /// <summary>
    /// With opt-in serialization, Json.NET writes only members marked JsonProperty, and none of the
    /// members declared here carry it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommonBase
    {
        private IntPtr _mdiWindowHandle;
        private IntPtr _applicationWindowHandle;
        private IntPtr _controllerHostWindowHandle;
        private IntPtr _controllerHostFrameHandle;

        public List<Chart> Charts { get; set; }
        public List<Symbol> Symbols { get; set; }
        public string LicenceKey { get; set; }
        public MessageStack MessageStack { get; set; }
        public string HistoryFolderPath{ get; set; }
        public string DataFilePath { get; set; }
        public string HostSymbol { get; set; }
        public int HostPeriod { get; set; }
        public int OfflinePrefix { get; set; }
        public IntPtr MdiWindowHandle
        {
            get
            {
                return this._mdiWindowHandle;
            }
        }
        public IntPtr ApplicationWindowHandle
        {
            get
            {
                return this._applicationWindowHandle;
            }
        }
        public IntPtr ControllerHostWindowHandle
        {
            get
            {
                return this._controllerHostWindowHandle;
            }
        }
        public IntPtr ControllerHostFrameHandle
        {
            get
            {
                return this._controllerHostFrameHandle;
            }
            set
            {
                Logger.Write("Setting HostFrameHandle");
                this._controllerHostFrameHandle = value;
                Logger.Write("hostFrameHandle=" + this._controllerHostFrameHandle.ToString("x"));
                // The root ancestor is the top-level application window that contains the frame.
                this._applicationWindowHandle = WindowsApiService.GetAncestor(this._controllerHostFrameHandle, WindowsApiService.GetAncestorFlags.GetRoot);
                Logger.Write("applicationWindowHandle=" + this._applicationWindowHandle.ToString("x"));
                this._controllerHostWindowHandle = WindowsApiService.GetAncestor(this._controllerHostFrameHandle, WindowsApiService.GetAncestorFlags.GetParent);
                Logger.Write("hostWindowHandle=" + this._controllerHostWindowHandle.ToString("x"));
                // This uses the host window handle assigned just above, so the MDI window is the
                // frame's grandparent. Swapping these assignments would read an old handle.
                this._mdiWindowHandle = WindowsApiService.GetAncestor(this._controllerHostWindowHandle, WindowsApiService.GetAncestorFlags.GetParent);
                Logger.Write("mdiWindowHandle=" + this._mdiWindowHandle.ToString("x"));
            }
        }
        public CommonBase()
        {
            this.Initialise();
        }
        /// <summary>
        /// Replaces MessageStack and Charts with new empty instances, so calling it again drops
        /// existing charts and messages. Symbols is left untouched and stays null until it is
        /// assigned.
        /// </summary>
        public void Initialise()
        {
            this.MessageStack = new MessageStack();
            this.Charts = new List<Chart>();
        }
    }
}
