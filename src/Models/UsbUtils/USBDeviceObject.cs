/*
 * Wraps a WMI ManagementObject behind IUSBDeviceObject, so the detector reads device properties as
 * strings or ushorts through an interface that can be replaced.
 */
using System.Management;

namespace UIApplication.Models.UsbUtils
{
    interface IUSBDeviceObject
    {
        string GetStringPropertyValue(string property);

        ushort GetUInt16PropertyValue(string property);

        bool HasPropertyValue(string property);
    }

    class USBDeviceObject : IUSBDeviceObject
    {
        private ManagementObject mgmtObject;

        private USBDeviceObject() {}

        public USBDeviceObject(ManagementObject managementObject)
        {
            mgmtObject = managementObject;
        }

        public string GetStringPropertyValue(string property)
        {
            return (string)mgmtObject.GetPropertyValue(property);
        }

        public ushort GetUInt16PropertyValue(string property)
        {
            // Unboxing needs a boxed ushort: a null value throws NullReferenceException and any
            // other type throws InvalidCastException, so callers check HasPropertyValue first.
            return (ushort)mgmtObject.GetPropertyValue(property);
        }

        public bool HasPropertyValue(string property)
        {
            return mgmtObject.GetPropertyValue(property) is not null;
        }
    }
}
