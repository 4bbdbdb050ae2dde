/*
 * Holds the details of one detected device as read from WMI, with vendor and product IDs as text;
 * values are set once in the constructor and can only be read from outside.
 */
namespace UIApplication.Models.UsbUtils
{
    public class USBDeviceInfo
    {
        public USBDeviceInfo(string name, string? deviceID, string? pnpDeviceID, string? description, ushort availability, string vid, string pid)
        {
            Name = name;
            DeviceID = deviceID;
            PnpDeviceID = pnpDeviceID;
            Description = description;
            // Zero when the device reports no Availability value, as UsbDeviceDetector passes it.
            Availability = availability;
            Vid = vid;
            Pid = pid;
        }

        public string Name { get; private set; }
        public string? DeviceID { get; private set; }
        public string? PnpDeviceID { get; private set; }
        public string? Description { get; private set; }
        public ushort Availability { get; private set; }
        public string Pid { get; private set; }
        public string Vid { get; private set; }
    }
}
