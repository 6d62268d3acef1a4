/*
 * Keeps a process-wide registry of IndicatorInstance objects keyed by host window handle. Adding
 * for a handle already present first removes the old entry and tears down its UI, so each handle
 * maps to at most one live instance. Looking up an unknown handle logs an error and returns null.
 */
using System;
using System.Collections.Generic;

namespace AlraDex.MT4.Snapper
{
    public static class Global
    {
        public const double VersionNumber = 1; 
        /// <summary>
        /// Formatted with two decimals, so version 1 reads "1.00".
        /// </summary>
        public static string FormattedVersionNumber => VersionNumber.ToString("0.00");

        public static Dictionary<IntPtr, IndicatorInstance> IndicatorInstances = new Dictionary<IntPtr, IndicatorInstance>();

        public static IndicatorInstance GetIndicatorInstance(IntPtr hostFrameHandle)
        {
            IndicatorInstance instance;
            if (IndicatorInstances.TryGetValue(hostFrameHandle, out instance)) 
                return instance;

            Logger.Write("GetIndicatorInstance ERROR - could not find instance");
            return null;
        }

        /// <summary>
        /// Replacing an existing entry tears down the old instance's UI before the new one is
        /// stored, so Add never meets a duplicate key.
        /// </summary>
        public static void AddIndicatorInstance(IntPtr hostFrameHandle, IndicatorInstance instance)
        {
            RemoveIndicatorInstance(hostFrameHandle);
            IndicatorInstances.Add(hostFrameHandle, instance);
        }

        public static void RemoveIndicatorInstance(IntPtr hostFrameHandle)
        {
            IndicatorInstance instance;
            if (IndicatorInstances.TryGetValue(hostFrameHandle, out instance))
            {
                IndicatorInstances.Remove(hostFrameHandle);
                instance.RemoveUI();
            }
        }
    }
}
