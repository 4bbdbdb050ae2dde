using System;
using System.Management;
using System.Globalization;

namespace UIApplication.Models.Utils
{
    class DeviceIdUtils
    {
        /// <summary>
        /// An ID must be exactly four hex digits in either case, such as "04B8". Whitespace-only
        /// input, null, and other lengths are rejected.
        /// </summary>
        public static bool IsValidIdString(string id)
        {
            if ((id == null) || (id.Trim().Length < 1))
                return false;

            return id.Length == 4 && UInt16.TryParse(id, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);
        }

        public static bool IsValidPID(string pid)
        {
            return IsValidIdString(pid);
        }

        public static bool IsValidVID(string vid)
        {
            return IsValidIdString(vid);
        }

        /// <summary>
        /// Example: "USB\VID_04B8&amp;PID_0142\5" gives "04B8". Text after VID_ runs to the next
        /// '&amp;' or to the end of the string, and anything that is not four hex digits yields "".
        /// </summary>
        public static string ExtractVIDFromDeviceId(string deviceId)
        {
            string vid = "";

            if (String.IsNullOrEmpty(deviceId))
                return vid;

            // Find the "VID_XXXX" section
            int vidIndex = deviceId.IndexOf("VID_");
            if (vidIndex >= 0)
            {
                // Extract the substring that follows "VID_"
                int startIndex = vidIndex + "VID_".Length;
                int endIndex = deviceId.IndexOf('&', startIndex);

                // If the '&' isn't found, just use the rest of the string
                int trueEndIndex = endIndex < 0 ? deviceId.Length : endIndex;

                if (trueEndIndex >= 0 && trueEndIndex > startIndex)
                {
                    vid = deviceId.Substring(startIndex, trueEndIndex - startIndex);
                }
            }

            if (!IsValidVID(vid))
            {
                vid = "";
            }

            return vid;
        }

        /// <summary>
        /// Example: "USB\VID_04B8&amp;PID_0142\5" gives "0142". The PID ends at the first '&amp;' or
        /// '\', else at the end of the string, which drops the trailing instance path.
        /// </summary>
        public static string ExtractPIDFromDeviceId(string deviceId)
        {
            string pid = "";

            if (String.IsNullOrEmpty(deviceId))
                return pid;

            // Find the "PID_XXXX" section
            int pidIndex = deviceId.IndexOf("PID_");
            if (pidIndex >= 0)
            {
                // Extract the substring that follows "PID_"
                int startIndex = pidIndex + "PID_".Length;
                int endIndex = deviceId.IndexOf('&', startIndex);
                int delimiterIndex = deviceId.IndexOf('\\', startIndex);
                // The next '\' ends the PID when no '&' comes before it, since the instance path
                // after it may hold '&' as well
                if (endIndex < 0 || (delimiterIndex >= 0 && delimiterIndex < endIndex))
                {
                    endIndex = delimiterIndex;
                }

                // If no delimiter is found, just use the rest of the string
                int trueEndIndex = endIndex < 0 ? deviceId.Length : endIndex;

                if (trueEndIndex >= 0 && trueEndIndex > startIndex)
                {
                    pid = deviceId.Substring(startIndex, trueEndIndex - startIndex);
                }
            }

            if (!IsValidPID(pid))
            {
                pid = "";
            }

            return pid;
        }

        /// <summary>
        /// Pads on the left and upper-cases, as Windows writes IDs in a PnP DeviceID:
        /// FormatHexString("1a", 4) gives "001A". Longer input is only upper-cased.
        /// </summary>
        public static string FormatHexString(string hexString, int width)
        {
            return hexString.PadLeft(width, '0').ToUpperInvariant();
        }
    }
}
