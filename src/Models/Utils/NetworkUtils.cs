/*
 * Decides whether the installer can reach its server by checking in three stages: a network
 * interface must be up, a ping must succeed within 3 seconds, and an HTTP GET to the portal must
 * return a success status. The BRAROZO_PING_HOST and BRAROZO_PORTAL_URL environment variables can
 * override the ping host and portal address. Each stage returns false as soon as it fails.
 */
using System.Net.Http;
using System.Net.NetworkInformation;

namespace UIApplication.Models.Utils
{
    internal class NetworkUtils
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private const string BRAROZO_URL = "https://www.vendor-portal.example/";

        public static async Task<bool> IsNetworkAvailable()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                Logger.Error("Network connection isn't available.");
                return false;
            }

            try
            {
                // Ping.Send blocks, so this method runs synchronously up to the HTTP request; a
                // host that cannot be resolved throws and is caught below.
                Ping ping = new Ping();
                PingReply reply = ping.Send(Environment.GetEnvironmentVariable("BRAROZO_PING_HOST") ?? "8.8.8.8", 3000);
                if (reply == null || reply.Status != IPStatus.Success)
                {
                    Logger.Error("Network connection isn't available. Failed ping request.");
                    return false;
                }
            }
            catch
            {
                Logger.Error("Network connection isn't available. Failed ping request.");
                return false;
            }

            //ping succeded, check brarozo server,
            return await IsWebsiteAccessible(Environment.GetEnvironmentVariable("BRAROZO_PORTAL_URL") ?? BRAROZO_URL);
        }

        /// <summary>
        /// Tests if an BRAROZO server accessible
        /// </summary>
        /// <param name="url"> url to website </param>
        /// <returns> boolean </returns>
        private static async Task<bool> IsWebsiteAccessible(string url)
        {
            HttpClient client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                // Status codes outside 200–299 give false without being logged; connection
                // failures throw and are logged in the catch.
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                Logger.Error("Network connection isn't available. Failed to access BRAROZO network.");
                return false;
            }
        }
    }
}
