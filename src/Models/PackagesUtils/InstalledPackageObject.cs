/*
 * Wraps a WMI ManagementObject behind IInstalledPackageObject, so package code reads properties as
 * strings through an interface that can be replaced.
 */
using System.Management;

namespace UIApplication.Models.PackagesUtils
{
    internal interface IInstalledPackageObject
    {
        string? GetStringPropertyValue(string property);
    }

    class InstalledPackageObject : IInstalledPackageObject
    {
        private ManagementObject mgmtObject;

        private InstalledPackageObject() { }

        public InstalledPackageObject(ManagementObject managementObject)
        {
            mgmtObject = managementObject;
        }

        public string? GetStringPropertyValue(string property)
        {
            // A null property value casts to null; a value that is not a string makes the cast
            // throw InvalidCastException.
            return (string)mgmtObject.GetPropertyValue(property);
        }
    }
}
