/*
 * Checks that update and licence calls to the server service leave log lines and never open an
 * update box. xUnit builds a new instance for each test, so every test starts its own web service
 * process and points both proxy variables at it, and Dispose removes them again. The results are
 * asynchronous, so WaitForLog polls the common log from a saved length for the expected text.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlraDex.MT4.Common.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Against the web service stand-in on 127.0.0.1:50190, which is also the proxy for the update address,
    /// https://alradex.example, and answers it over TLS only.
    /// </summary>
    public class ServerServiceTests : IDisposable
    {
        private readonly StandIn _webService = new StandIn("webservice/webservice.py", "");

        public ServerServiceTests()
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:50190");
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:50190");
            // The pause gives the service process time to start listening before the first
            // request.
            Thread.Sleep(500);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("http_proxy", null);
            Environment.SetEnvironmentVariable("https_proxy", null);
            _webService.Dispose();
        }

        private static string WaitForLog(long from, string text)
        {
            // The wait is up to 300 × 100 ms = 30 seconds, and the later 500 ms lets any follow-up
            // window or log line appear before the checks.
            for (var i = 0; i < 300 && !Logs.Since(Logs.Common, from).Contains(text); i++) Thread.Sleep(100);
            Thread.Sleep(500);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "Software Update Available");
            return Logs.Since(Logs.Common, from);
        }

        [Fact]
        public void AnUpToDateOrFailedUpdateCheckIsLoggedWithoutABox()
        {
            IServerService service = new ServerService();
            var log = Logs.Length(Logs.Common);
            service.CheckForUpdates(1, 1.1);
            Assert.Contains("CheckForUpdate ResponseText=No update available Latest Version=1.1", WaitForLog(log, "CheckForUpdate ResponseText="));
            // With the service stopped, the second check finds nothing listening and must log the
            // refused connection.
            _webService.Dispose();
            log = Logs.Length(Logs.Common);
            service.CheckForUpdates(1, 1.0);
            var text = WaitForLog(log, "CheckForUpdate failed");
            Assert.Contains("HttpRequestException: Connection refused", text);
            Assert.DoesNotContain("CheckForUpdate ResponseText=", text);
        }

        [Fact]
        public void ALicenceKeyIsRefused()
        {
            var log = Logs.Length(Logs.Common);
            new ServerService().ValidateLicenceKey(1, "ANY-KEY");
            Assert.Contains("ValidateLicenceKey ResponseText=Licence key refused", WaitForLog(log, "ValidateLicenceKey ResponseText="));
        }
    }
}
