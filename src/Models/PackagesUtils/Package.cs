/*
 * A plain record of one installed program as found by a package lookup; every field may be null
 * and can be changed after construction.
 */
namespace UIApplication.Models.PackagesUtils
{
    public class Package
    {
        public string? Name { get; set; }
        public Version? Version { get; set; }
        public string? UninstallString { get; set; }
        public string? InstallDate { get; set; }
        public string? Guid { get; set; }

        public Package(string? name, Version? version, string? uninstallString, string? installDate, string? guid)
        {
            Name = name;
            Version = version;
            InstallDate = installDate;
            Guid = guid;
            UninstallString = uninstallString;
        }
    }
}
