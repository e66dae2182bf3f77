using System;
using System.Net.Http;
using System.Text.Json;
using Bindings;

namespace Utility
{
    /// <summary>
    /// Asks the licence server for this product's licence: an HTTP GET of
    /// http://{server}/license?id=..&amp;product=..&amp;version=.., answered with the LicenseItem as
    /// JSON. No answer, or an answer that can't be read, gives a LicenseItem with Success false.
    /// </summary>
    public static class LicenseUtility
    {
        public static LicenseItem RequestLicense(string server, string id, string productName, string productVersion)
        {
            LicenseItem license = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    string uri = string.Format("http://{0}/license?id={1}&product={2}&version={3}", server,
                        Uri.EscapeDataString(id), Uri.EscapeDataString(productName), Uri.EscapeDataString(productVersion));
                    string answer = client.GetStringAsync(uri).GetAwaiter().GetResult();
                    license = JsonSerializer.Deserialize<LicenseItem>(answer);
                }
            }
            catch (Exception)
            {
                license = null;
            }

            if (license == null)
            {
                license = new LicenseItem { Success = false };
            }
            // A licence whose end has passed is expired, whatever the answer's own flag says.
            license.Expired = license.Expired || license.ExpiredTime <= DateTime.Now;
            return license;
        }
    }
}
