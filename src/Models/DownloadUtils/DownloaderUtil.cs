using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security.Authentication;
using System.Net.Security;
using UIApplication.Models.Utils;
using NLog;

namespace UIApplication.Models.DownloadUtils
{
    /// <summary>
    /// Contains methods which allow program to connect to online servers
    /// </summary>
    public class DownloaderUtil {
        //Logger
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        //Setting up objects needed for file downloads
        private HttpClientHandler clientHandler;
        private HttpClient httpClient;
        private const int BUFFER_SIZE = 1024 * 16;
        /// <summary>
        /// Not used by the requests shown, so HttpClient keeps its default timeout.
        /// </summary>
        private const uint TIMEOUT_S   = 10;

        //Validates SSL certificate
        private bool CertificateValidation(HttpRequestMessage requestMessage, X509Certificate2? certificate, X509Chain? chain, SslPolicyErrors sslErrors) {
            Logger.Trace("Checking certificate validation...");
            //Checks for errors with certificate
            if (sslErrors != System.Net.Security.SslPolicyErrors.None) {
                System.Diagnostics.Trace.WriteLine($"Certificate error: [{sslErrors}]");
                Logger.Error($"Certificate error: [{sslErrors}]");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Once cancelled the token stays cancelled, so every later request of this instance fails
        /// at once.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new();
        private FSUtils fsUtils = new();

        /// <summary>
        /// Builder method for DownloaderUtil class. Sets up SSL certificate validation.
        /// </summary>
        public DownloaderUtil() {
            clientHandler = new HttpClientHandler() {
                ServerCertificateCustomValidationCallback = CertificateValidation
            };
            httpClient = new HttpClient(clientHandler);
        }

        //Check if url is valid - must use https://
        private static bool IsAddressValid(string address) {
            Logger.Trace("Checking validity of url: [" + address + "]");
            // Plain prefix test, case-sensitive; a null address throws here instead of returning
            // false.
            if (!address.StartsWith("https://")) {
                Logger.Warn("Invalid address provided for file download.");
                return false;
            }
            return true;
        }

        //Checks hash of input with passed expected string. If they don't match, method returns false.
        private static bool VerifyHash(string input, string expected,
            HashType hashType = HashType.SHA256) {
            Logger.Trace("Verifying hash of downloaded file..");
            switch (hashType) {
                case HashType.SHA256: {
                    return SHA256HashCheck.ValidateStringHash(input, expected);
                }
                case HashType.SHA512: {
                    
                    return SHA512HashCheck.ValidateStringHash(input, expected);
                }
                default:
                    throw new InvalidHashAlgorithmException();
            }
        }

        /// <summary>
        /// Downloads predefined BRAROZO configuration file.
        /// </summary>
        /// <param name="address">HTTPS web URL of the config file.</param>
        /// <returns>If successful, returns config file contents as string. If failed, method throws exception.</returns>
        public virtual async Task<string?> DownloadConfigString(string? address) {
            Logger.Info("Trying to download config file");
            Logger.Trace("Address for config file download: [" + address + "]");
            
            if (!await NetworkUtils.IsNetworkAvailable()) { //Check if network is available - throws exception if not
                Logger.Trace("Network not available, throwing exception...");
                throw new NetworkNotAvailableException();
            }
            else if (!IsAddressValid(address)) { //Check if address is valid - throws exception if not
                throw new InvalidConfigAddressException();
            }
            //Variable with downloaded JSON file contents
            try {
                using HttpResponseMessage response = await httpClient.GetAsync(address, cancellationTokenSource.Token);
                // A non-success status fails here like any other download, so an error page body
                // never passes as config text.
                response.EnsureSuccessStatusCode();
                var configFile = await response.Content.ReadAsStringAsync();
                Logger.Info("Config file has been downloaded succesfully");
                return configFile;
            }
            catch (Exception e) {
                Logger.Error($"Config file download has crashed with exception: {e}");
                throw new DownloadFileException();
            }
        }

        /// <summary>
        /// Downloads BRAROZO configuration file, and runs a SHA hash check
        /// </summary>
        /// <param name="address">HTTPS web URL of the config file.</param>
        /// <param name="expectedHash">Expected hash</param>
        /// <returns>If successful, returns config file contents as string. If failed, raises an exception.</returns>
        public async Task<string?> DownloadConfigString(string address, string expectedHash,
            HashType hashType = HashType.SHA256) {
            var configFile = await DownloadConfigString(address);
            // The default hash type is SHA256 unless the caller names another.
            if (!VerifyHash(configFile, expectedHash, hashType)) {
                Logger.Error($"{hashType} from downloaded config file does not match expected hash.");
                throw new FileHashException();
            }
            return configFile;
        }

        /// <summary>
        /// Method used to check file name based on the url.
        /// </summary>
        /// <param name="url">Address where app exe is hosted.</param>
        /// <param name="directory">Local file directory.</param>
        /// <returns>Returns file path of the file on the drive, based on url context.</returns>
        public async Task<string> CheckOnlineFileName(string url, string directory) {
            string path = "";
            try {
                using HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token);
                // The last path segment becomes the file name, for example "/apps/setup.exe" gives
                // "setup.exe".
                path = Path.Combine(directory, response.RequestMessage.RequestUri.Segments.Last());
            }
            catch (Exception) {
                Logger.Error("Failed online check for file name");
            };
            return path;
        }
        
        /// <summary>
        /// Downloads app file from web.
        /// </summary>
        /// <param name="url">Address where the file is hosted.</param>
        /// <param name="path">Specified file path on the drive including the file name.</param>
        /// <returns>When the file is downloaded, the method returns a task finished. When failed, the method throws an exception.</returns>
        public async Task DownloadFile(string url, string path) {
            Logger.Trace("Trying to download file from url: [" + url + "]");
            try {
                using HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead, cancellationTokenSource.Token);
                Logger.Trace($"Download file GetAsync response code : {response.StatusCode} {response.ReasonPhrase}");
                // Rejects non-success responses before anything is written to disk.
                response.EnsureSuccessStatusCode();

                Logger.Trace("Download file before create dir");
                string directory = Path.GetDirectoryName(path);
                fsUtils.CreateDir(directory);
                Logger.Trace("Download file after create dir");

                // Create a buffer for reading
                byte[] buffer = new byte[BUFFER_SIZE];
                long? totalBytes = response.Content.Headers.ContentLength;
                long totalBytesRead = 0;
                
                using Stream contentStream = await response.Content.ReadAsStreamAsync();
                using Stream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, BUFFER_SIZE, true);
                Logger.Trace("Download file after read as stream");

                // Copy the response stream directly to the file stream.
                await contentStream.CopyToAsync(fileStream);
                Logger.Trace("Download file after copy to");
            }
            catch (Exception) {
                Logger.Warn("File download has failed.");
                throw;
            }
            //Method completed. Return completed task.
            return;
        }

        /// <summary>
        /// Stops all ongoing connections of the Downloader class.
        /// </summary>
        public void AbortConnections() {
            cancellationTokenSource.Cancel();
        }
    }
}
