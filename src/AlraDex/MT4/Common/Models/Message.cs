/*
 * One queued message: the target frame handle, a numeric type code and a text payload.
 */
using System;

namespace AlraDex.MT4.Common.Models
{
    public class Message
    {
        public IntPtr HostFrameHandle { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
    }
}
