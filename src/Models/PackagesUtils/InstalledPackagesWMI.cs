/*
 * Defines the installed-package lookup interface and an implementation that queries WMI's
 * Win32_Product class. Each lookup builds a WQL query, and GetInstalledPackages runs it and wraps
 * the results. MapPackages converts them to Package objects, keeping only entries that have both a
 * Name and an IdentifyingNumber and leaving the uninstall string empty.
 */
using System.Management;

namespace UIApplication.Models.PackagesUtils
{
    interface IInstalledPackages
    {
        List<Package> GetAllInstalledPackages();
        Package? GetPackageByGuid(string guid);
        Package? GetPackageByName(string name);
    }

    class InstalledPackagesWMI : IInstalledPackages
    {
        /// <summary>
        /// Virtual, so a derived class can replace the WMI query with its own source of
        /// IInstalledPackageObject values.
        /// </summary>
        protected virtual List<IInstalledPackageObject> GetInstalledPackages(string query)
        {
            List<IInstalledPackageObject> installedPackages = new List<IInstalledPackageObject>();
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            using ManagementObjectCollection results = searcher.Get();

            foreach (ManagementObject obj in results.Cast<ManagementObject>())
            {
                installedPackages.Add(new InstalledPackageObject(obj));
            }

            return installedPackages;
        }

        private List<Package> MapPackages(List<IInstalledPackageObject> installedPackages)
        {
            List<Package> mappedPackages = new List<Package>();

            foreach (var obj in installedPackages)
            {
                string? name = obj.GetStringPropertyValue("Name");
                string? version = obj.GetStringPropertyValue("Version");
                string? installDate = obj.GetStringPropertyValue("InstallDate");
                string? guid = obj.GetStringPropertyValue("IdentifyingNumber");

                // Entries that lack a name or identifying number are dropped, so GetPackageByGuid
                // or GetPackageByName can return null even when WMI matched a product.
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(guid))
                {
                    // A null, single-part or non-numeric version is kept as unknown, as the registry
                    // listing does, so one such product does not abort the whole mapping.
                    mappedPackages.Add(new Package(name, Version.TryParse(version, out Version? parsed) ? parsed : null, "", installDate, guid));
                }
            }

            return mappedPackages;
        }

        private static string? EscapeWqlString(string? value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again; for example, O'Neil\x becomes O\'Neil\\x. Null stays
            // null, and the interpolated query renders it as an empty string.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public List<Package> GetAllInstalledPackages()
        {

            string query = "SELECT * FROM Win32_Product";
            var installed_packages = GetInstalledPackages(query);
            return MapPackages(installed_packages);
        }

        public Package? GetPackageByGuid(string guid)
        {
            string query = $"SELECT * FROM Win32_Product WHERE IdentifyingNumber = '{EscapeWqlString(guid)}'";
            var installed_packages = GetInstalledPackages(query);
            // Only the first mapped result is returned; any later matches are ignored.
            return MapPackages(installed_packages).FirstOrDefault();
        }

        public Package? GetPackageByName(string packageName)
        {
            string query = $"SELECT * FROM Win32_Product WHERE Name = '{EscapeWqlString(packageName)}'";
            var installed_packages = GetInstalledPackages(query);
            return MapPackages(installed_packages).FirstOrDefault();
        }

    }
}
