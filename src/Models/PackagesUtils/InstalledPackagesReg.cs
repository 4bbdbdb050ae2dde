/*
 * Lists installed programs from the Windows Uninstall registry keys. GetAllInstalledPackages reads
 * the native and WOW6432Node keys under HKEY_LOCAL_MACHINE and then the current user's key. Each
 * subkey that has a DisplayName becomes a Package with a parsed version and its UninstallString.
 * GetPackageByName rescans the registry on each call and returns the first exact, case-sensitive
 * name match, so a program listed under several keys resolves to its earliest listing in that
 * order.
 */
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace UIApplication.Models.PackagesUtils
{
    class InstalledPackagesReg : IInstalledPackages
    {
        static private Package? ProcessRegSubkey(RegistryKey subKey)
        {
            Package? package = null;

            string? displayName = subKey.GetValue("DisplayName") as string;
            // Subkeys without a non-empty DisplayName yield null and are left out of the list.
            if (!string.IsNullOrEmpty(displayName))
            {
                string? displayVersion = subKey.GetValue("DisplayVersion") as string;
                Version? ver = null;

                if (!string.IsNullOrEmpty(displayVersion))
                {
                    // Detect version patterns like 2.4.4, 2.4, 2.4.4.2020, etc.
                    string versionPattern = @"\b\d+\.\d+\.\d+(\.\d+)?\b";

                    string numericVersion = "";
                    // Only the first version-like run is used; for example, DisplayVersion "10.2.3
                    // (x64)" gives "10.2.3", and text with no match leaves ver null.
                    Match match = Regex.Match(displayVersion, versionPattern, RegexOptions.None, TimeSpan.FromSeconds(1)); // Protect against regex DoS
                    if (match.Success)
                    {
                        numericVersion = match.Value;

                        // Attempt to parse as Version, if it looks like a standard version format
                        try
                        {
                            // A part too large for an int makes the constructor throw; the empty
                            // catch then keeps ver null, so the package is still listed, only
                            // without a version.
                            ver = new System.Version(numericVersion);
                        }
                        catch { }
                    }
                }

                string? uninstallString = subKey.GetValue("UninstallString") as string;
                package = new Package(displayName, ver, uninstallString, "", "");
            }
            return package;
        }

        static private List<Package> ListAppsForRegRootKey(RegistryKey rootKey, string subKeyPath)
        {
            var installedPackages = new List<Package>();
            // A key that does not exist makes OpenSubKey return null, which gives an empty list
            // rather than an error.
            using (RegistryKey? uninstallKey = rootKey.OpenSubKey(subKeyPath))
            {
                if (uninstallKey != null)
                {
                    foreach (string subkeyName in uninstallKey.GetSubKeyNames())
                    {
                        // Each subkey is disposed after reading; one that cannot be opened is
                        // skipped.
                        using (RegistryKey? subKey = uninstallKey.OpenSubKey(subkeyName))
                        {
                            if (subKey != null)
                            {
                                Package? package = ProcessRegSubkey(subKey);

                                if (package != null)
                                    installedPackages.Add(package);
                            }
                        }
                    }
                }
            }
            return installedPackages;
        }

        public List<Package> GetAllInstalledPackages()
        {
            var installedPackages = new List<Package>();
            foreach (var root in new string[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            })
            {
                installedPackages.AddRange(ListAppsForRegRootKey(Registry.LocalMachine, root));
            }
            // The current user's key is read last, so its entries come after the machine-wide
            // ones.
            installedPackages.AddRange(ListAppsForRegRootKey(Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"));

            return installedPackages;

        }

        public Package? GetPackageByGuid(string guid)
        {
            return null;
        }

        public Package? GetPackageByName(string name)
        {
            return GetAllInstalledPackages()
            .FirstOrDefault(package => package.Name == name);
        }
    }
}
