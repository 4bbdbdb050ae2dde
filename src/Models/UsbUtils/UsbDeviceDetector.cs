/*
 * Finds connected devices by vendor and product ID using WMI. Every query re-reads all
 * Win32_PnPEntity objects through GetAllConnectedPnpDevices. GetMatchingDevices keeps those whose
 * DeviceID contains both padded IDs, and IsConnected and GetDevices build on it; the integer
 * overloads first format their IDs as four-digit upper-case hex. GetAllDevices instead keeps
 * entries whose DeviceID starts with USB and extracts their IDs from it.
 */
using System.Management;
using UIApplication.Models.Utils;

namespace UIApplication.Models.UsbUtils
{
    interface IUsbDeviceDetector
    {
        public bool IsConnected(string vid, string pid);
        public bool IsConnected(int vid, int pid);
        public List<USBDeviceInfo> GetDevices(string vid, string pid);
        public List<USBDeviceInfo> GetDevices(int vid, int pid);
        public List<USBDeviceInfo> GetAllDevices();
    }

    class UsbDeviceDetector : IUsbDeviceDetector
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Virtual, so a derived class can supply its own device objects instead of querying WMI.
        /// </summary>
        protected virtual List<IUSBDeviceObject> GetAllConnectedPnpDevices()
        {
            List<IUSBDeviceObject> pnpDevices = new List<IUSBDeviceObject>();
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
            using ManagementObjectCollection results = searcher.Get();

            foreach (ManagementObject obj in results.Cast<ManagementObject>())
            {
                pnpDevices.Add(new USBDeviceObject(obj));
            }

            return pnpDevices;
        }

        private List<IUSBDeviceObject> GetMatchingDevices(string vid, string pid)
        {
            // IDs that DeviceIdUtils rejects give an empty list, so IsConnected returns false and
            // GetDevices returns an empty list instead of throwing.
            if (!DeviceIdUtils.IsValidVID(vid) || !DeviceIdUtils.IsValidPID(pid))
            {
                return new List<IUSBDeviceObject>();
            }

            var matchingDevices = new List<IUSBDeviceObject>();

            foreach (var obj in GetAllConnectedPnpDevices())
            {
                string deviceId = obj.GetStringPropertyValue("DeviceID");
                // Both IDs are padded to 4 upper-case hex digits, e.g. "1a" becomes "VID_001A",
                // and are found as substrings of DeviceID, where Windows writes them in upper case.
                if (deviceId != "" && deviceId.Contains("VID_" + DeviceIdUtils.FormatHexString(vid, 4)) && deviceId.Contains("PID_" + DeviceIdUtils.FormatHexString(pid, 4)))
                {
                    matchingDevices.Add(obj);
                }
            }

            return matchingDevices;
        }

        public bool IsConnected(string vid, string pid)
        {
            return GetMatchingDevices(vid, pid).Any();
        }

        public bool IsConnected(int vid, int pid)
        {
            // Formats each ID as upper-case hex padded to four digits; for example, 26 becomes
            // "001A" and 4660 becomes "1234".
            return IsConnected($"{vid:X4}", $"{pid:X4}");
        }

        public List<USBDeviceInfo> GetDevices(string vid, string pid)
        {
            var usbDevices = new List<USBDeviceInfo>();
            foreach (var obj in GetMatchingDevices(vid, pid))
            {
                // Vid and pid are stored as the caller passed them, not in the padded form used
                // for matching; a missing Availability becomes 0.
                usbDevices.Add(new USBDeviceInfo(
                    obj.GetStringPropertyValue("Name")!,
                    obj.GetStringPropertyValue("DeviceID"),
                    obj.GetStringPropertyValue("PNPDeviceID"),
                    obj.GetStringPropertyValue("Description"),
                    obj.HasPropertyValue("Availability") ? obj.GetUInt16PropertyValue("Availability") : (ushort)0,
                    vid,
                    pid
                    ));
            }

            return usbDevices;
        }

        public List<USBDeviceInfo> GetDevices(int vid, int pid)
        {
            return GetDevices($"{vid:X4}", $"{pid:X4}");
        }

        public List<USBDeviceInfo> GetAllDevices()
        {
            var usbDevices = new List<USBDeviceInfo>();
            foreach (var obj in GetAllConnectedPnpDevices())
            {
                string? deviceId = obj.GetStringPropertyValue("DeviceID");
                // Only entries whose DeviceID begins with USB are considered, and the prefix test
                // is case-sensitive.
                if (deviceId is not null && deviceId.StartsWith("USB"))
                {
                    string vid = DeviceIdUtils.ExtractVIDFromDeviceId(deviceId);
                    string pid = DeviceIdUtils.ExtractPIDFromDeviceId(deviceId);
                    // An ID that cannot be extracted from a USB DeviceID comes back empty; such a
                    // device is logged and left out.
                    if (vid != "" && pid != "")
                    {
                        usbDevices.Add(new USBDeviceInfo(
                            obj.GetStringPropertyValue("Name")!,
                            obj.GetStringPropertyValue("DeviceID"),
                            obj.GetStringPropertyValue("PNPDeviceID"),
                            obj.GetStringPropertyValue("Description"),
                            obj.HasPropertyValue("Availability") ? obj.GetUInt16PropertyValue("Availability") : (ushort)0,
                            vid,
                            pid
                            ));
                    }
                    else
                    {
                        Logger.Error($"Invalid device identifier vid:{vid} pid:{pid}");
                    }
                }
            }
            return usbDevices;
        }
    }
}
