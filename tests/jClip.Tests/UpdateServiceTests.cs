/*
 * Runs the client against the in-process update service on a free loopback port. An older version
 * must be told an update exists and receive the latest version and its download URL. The latest
 * version must be reported up to date, and a malformed version must come back as a SOAP fault.
 */
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;
using jClip.jclip_WebService;
using Xunit;

namespace jClip.Tests
{
    public class UpdateServiceTests
    {
        private static string FreePrefix()
        {
            // Binding to port 0 makes the system pick an unused port, which is read back and then
            // released for the service.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://localhost:" + port + "/";
        }

        [Fact]
        public void OlderVersionIsOfferedTheLatestAndTheLatestIsUpToDate()
        {
            string prefix = FreePrefix();
            HttpListener service = UpdateService.Program.Start(prefix, "2.1.0.0", "http://localhost/download/jClip-2.1.0.0.zip");
            try
            {
                jClip_WebService webService = new jClip_WebService();
                // The listener answers any path under the prefix, so this .asmx name only mirrors
                // a usual service address.
                webService.Url = prefix + "jclip_WebService.asmx";

                Assert.True(webService.CheckForUpdates("2.0.0.0"));
                string latestVersion = webService.GetLatestVersion("2.0.0.0");
                Assert.Equal("2.1.0.0", latestVersion);
                Assert.Equal("http://localhost/download/jClip-2.1.0.0.zip", webService.GetUpdateUrl("2.0.0.0", latestVersion));
                Assert.False(webService.CheckForUpdates("2.1.0.0"));

                Assert.ThrowsAny<SoapException>(() => webService.CheckForUpdates("not a version"));
            }
            finally
            {
                service.Close();
            }
        }
    }
}
