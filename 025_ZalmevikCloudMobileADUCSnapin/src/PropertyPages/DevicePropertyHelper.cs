/*
 * Turns numeric device state codes into localized display strings and decides what a device record
 * should look like for a given computer. Two enums define the known codes, and each is backed by a
 * static lookup table that the parse methods read, falling back to an "unknown" string for any
 * other number. GetDeviceDisplayInfo keeps a device record only when its container is in the same
 * domain as the computer's DN, and otherwise replaces it with a bare record marked Unenrolled.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    internal class DevicePropertyHelper
    {
        /// <summary>
        /// The numeric values must match the keys in s_deviceStates, because callers pass raw
        /// integers rather than enum values.
        /// </summary>
        public enum DeviceState
        {
            Unknown = 0,
            Profiling = 1,
            Live = 2,
            GPApplied = 3,
            Terminated = 4
        };

        public static string ParseDeviceState(int deviceState)
        {
            string state = Resources.DEVICE_STATE_UNKNOWN;
            // TryGetValue sets the out variable to null when the key is missing, so the unknown
            // string has to be assigned again here; for example, 7 maps to DEVICE_STATE_UNKNOWN.
            if (!s_deviceStates.TryGetValue(deviceState, out state))
                state = Resources.DEVICE_STATE_UNKNOWN;

            return state;
        }

        public enum DeviceDisplayState
        {
            Unknown = 0,
            Enrolling = 1,
            Enrolled = 2,
            Unreachable = 3,
            Unenrolled = 4
        };

        /// <summary>
        /// Lookup table for ParseDeviceState, with one localized string per DeviceState value.
        /// </summary>
        private static readonly Dictionary<int, string> s_deviceStates = new Dictionary<int, string>
        {
            { (int)DeviceState.Unknown, Resources.DEVICE_STATE_UNKNOWN },
            { (int)DeviceState.Profiling, Resources.DEVICE_STATE_PROFILING },
            { (int)DeviceState.Live, Resources.DEVICE_STATE_LIVE },
            { (int)DeviceState.GPApplied, Resources.DEVICE_STATE_GP_APPLIED },
            { (int)DeviceState.Terminated, Resources.DEVICE_STATE_TERMINATED }
        };

        public static string ParseDeviceDisplayState(int deviceState)
        {
            string state = Resources.DEVICE_DISPLAY_STATE_UNKNOWN;
            // The same fallback as ParseDeviceState: any code outside 0 to 4 gives
            // DEVICE_DISPLAY_STATE_UNKNOWN rather than null.
            if (!s_deviceDisplayStates.TryGetValue(deviceState, out state))
                state = Resources.DEVICE_DISPLAY_STATE_UNKNOWN;

            return state;
        }

        private static readonly Dictionary<int, string> s_deviceDisplayStates = new Dictionary<int, string>
        {
            { (int) DeviceDisplayState.Unknown, Resources.DEVICE_DISPLAY_STATE_UNKNOWN },
            { (int) DeviceDisplayState.Enrolling, Resources.DEVICE_DISPLAY_STATE_ENROLLING },
            { (int) DeviceDisplayState.Enrolled, Resources.DEVICE_DISPLAY_STATE_ENROLLED },
            { (int) DeviceDisplayState.Unreachable, Resources.DEVICE_DISPLAY_STATE_UNREACHABLE },
            { (int) DeviceDisplayState.Unenrolled, Resources.DEVICE_DISPLAY_STATE_UNENROLLED }
        };

        /// <summary>
        /// A null deviceInfo is returned unchanged as null. When the domains differ, the container
        /// is null or parsing fails, the result is a new object whose other fields keep their
        /// defaults, not the caller's object.
        /// </summary>
        public static GetDeviceActionResult GetDeviceDisplayInfo(GetDeviceActionResult deviceInfo, string computerDn)
        {
            if (null != deviceInfo)
            {
                bool found = false;
                if (deviceInfo.Container != null)
                {
                    try
                    {
                        var domain1 = ADUtility.DomainFromDN(computerDn);
                        var domain2 = ADUtility.DomainFromDN(deviceInfo.Container);
                        // Domains are compared ordinally and without regard to case, so domains
                        // that differ only in letter case count as the same domain.
                        if (StringComparer.OrdinalIgnoreCase.Equals(domain1, domain2))
                            found = true;
                    }
                    catch (Exception ex)
                    {
                        // A DN that cannot be parsed is only logged; found stays false, so the
                        // device is reported as Unenrolled.
                        Log.Warning($"Invalid device information for { computerDn }, Exception: { ex }");
                    }
                }
                else
                {
                    Log.Warning($"Device container is null");
                }

                if (!found)
                {
                    //device deleted in my org but enrolled in other org
                    deviceInfo = new GetDeviceActionResult
                    {
                        DisplayState = (int)DeviceDisplayState.Unenrolled
                    };
                }
            }
            return deviceInfo; 
        }
    }
}
