/*
 * Finds which known device is plugged in and loads its app list. FetchConnectedDevice downloads
 * the known-device list from BRAROZO_CONFIG_URL when that variable is set, and from the built-in
 * address otherwise. It then scans USB for each entry's VID/PID over up to MAX_RETRIES passes. For
 * the first match it downloads the device config, checked against the listed SHA-512 hash, and
 * turns each app into AppData. A null parse result becomes InstallerConfigException or
 * DeviceConfigException.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UIApplication.Models.ConfigUtils;
using UIApplication.Models.DownloadUtils;
using UIApplication.Models.Utils;
using UIApplication.Models.UsbUtils;
using UIApplication.Models.Installer;

namespace UIApplication.Models.Utils
{
    class DeviceSelectionUtils
    {
        public class DeviceSelected
        {
            public string Name { get; set; }
            public List<AppData> AppsData { get; set; }
            public string UrlToOpen { get; set; }

            public DeviceSelected(string name, List<AppData> appData, string urlToOpen)
            {
                Name = name;
                // A null app list becomes an empty one, so callers can enumerate AppsData without
                // a null check.
                AppsData = appData ?? new List<AppData>();
                UrlToOpen = urlToOpen;
            }
        }

        private const string HTTPS_INSTALLER_CONFIG_ADDRESS = "https://www.vendor-downloads.example/support/Softwaredownloadcenter/ScannersConfig";
        /// <summary>
        /// With 2 retries and a 100 ms delay, a device that is never found costs two full scans
        /// plus 200 ms. The delay also runs after the last failed pass.
        /// </summary>
        private const int MAX_RETRIES = 2;
        private const int DELAY = 100;

        private DownloaderUtil _downloaderUtil = new DownloaderUtil();
        private UsbDeviceDetector _usbDeviceDetector = new UsbDeviceDetector();

        public async Task<List<DeviceInfoShort>> GetKnownDevices()
        {
            // The ?? operator replaces only null, so an environment variable set to an empty
            // string is passed through as the URL.
            string httpsInstallerConfigString = await _downloaderUtil.DownloadConfigString(Environment.GetEnvironmentVariable("BRAROZO_CONFIG_URL") ?? HTTPS_INSTALLER_CONFIG_ADDRESS);
            List<DeviceInfoShort> devicesInfoShort = JsonConfigParser.ParseInstallerConfigJson(httpsInstallerConfigString);

            if (devicesInfoShort == null) throw new InstallerConfigException();

            return devicesInfoShort;
        }

        public async Task<DeviceSelected> GetDeviceConfig(string configLink, string hash)
        {
            // The listed hash is passed on with SHA512 as the algorithm, so the downloaded config
            // string is checked against it.
            string deviceInstallerConfig = await _downloaderUtil.DownloadConfigString(configLink, hash, HashType.SHA512);
            DeviceInfo? deviceConfig = JsonConfigParser.ParseDeviceConfigJson(deviceInstallerConfig);

            if (deviceConfig == null) throw new DeviceConfigException();

            // Convert ApplicationInfo to AppData
            List<AppData> appsData = new List<AppData>();
            // Both the raw default description and a DescriptionLocalization built from the same
            // ApplicationInfo are handed to AppData. After the loop, the stable descending sort
            // puts mandatory apps (true) first and keeps config order within each group.
            foreach (ApplicationInfo applicationInfo in deviceConfig.apps)
            {
                DescriptionLocalization descriptionLocalization = new DescriptionLocalization(applicationInfo);
                appsData.Add(new AppData(
                    name: applicationInfo.name,
                    description: applicationInfo.description,
                    localization: descriptionLocalization,
                    version: applicationInfo.version,
                    upgradeable: applicationInfo.upgradeable,
                    mandatory: applicationInfo.mandatory,
                    licenseType: applicationInfo.licenseType,
                    hash: applicationInfo.hash,
                    link: applicationInfo.link,
                    silentInstall: applicationInfo.silentInstallationPossible,
                    rebootRequired: applicationInfo.rebootRequired
                ));
            }

            // Prioritize mandatory apps
            appsData = appsData.OrderByDescending(a => a.Mandatory).ToList();

            return new DeviceSelected(deviceConfig.name, appsData, deviceConfig.successUrl);
        }

        public async Task<DeviceSelected?> FetchConnectedDevice()
        {
            List<DeviceInfoShort> devicesInfoShort = await GetKnownDevices();

            DeviceInfoShort? matchedDeviceInfoShort = null;

            for (int attempt = 1; attempt <= MAX_RETRIES; attempt++)
            {
                // Select is lazy and FirstOrDefault stops at the first non-null result. Entries
                // after the first connected one are not probed, so list order decides which device
                // wins when several are plugged in.
                matchedDeviceInfoShort = devicesInfoShort.Select(device => FindMatchingUSBDevice(device)).FirstOrDefault(deviceInfo => deviceInfo != null);
                if (matchedDeviceInfoShort != null) break;
                await Task.Delay(DELAY);
            }

            if (matchedDeviceInfoShort == null)
                return null;

            // GetDeviceConfig returns a value or throws. The method therefore returns null only
            // when no known device was detected.
            DeviceSelected? deviceSelected = await GetDeviceConfig(matchedDeviceInfoShort.configLink, matchedDeviceInfoShort.hash);

            return deviceSelected;
        }

		private DeviceInfoShort? FindMatchingUSBDevice(DeviceInfoShort device)
		{
			// A non-empty VID/PID match counts as present, whatever the number of devices. The
			// known-list entry itself is returned, not the detected device.
			int connectedDevicesCount = _usbDeviceDetector.GetDevices(device.vid, device.pid).Count;
			if (connectedDevicesCount < 1)
			{
				return null;
			}

            return device;
		}
	}
}
