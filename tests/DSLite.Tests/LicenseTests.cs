using System.Net;
using System.Net.Sockets;
using Bindings;
using Utility;
using Xunit;

namespace DSLite.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port, and stopping the probe frees that
        /// port again for the test's own server.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void StandInServerRefusesTheEditorsRequest()
        {
            int port = FreePort();
            HttpListener server = LicenseServer.Program.Start(port);
            try
            {
                LicenseItem license = LicenseUtility.RequestLicense("127.0.0.1:" + port, "PC-1", "Easy Signage", "1.0.0.0");
                Assert.False(license.Success);
                Assert.True(license.Expired);
                Assert.Equal("Easy Signage", license.ProductName);
            }
            finally
            {
                // The server is stopped in finally so its listener is released even when an
                // assertion fails.
                server.Stop();
            }
        }

        [Fact]
        public void NoAnswerGivesNoLicence()
        {
            LicenseItem license = LicenseUtility.RequestLicense("127.0.0.1:" + FreePort(), "PC-1", "Easy Signage", "1.0.0.0");
            Assert.False(license.Success);
            Assert.True(license.Expired);
        }
    }
}
