using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web.Http;
using BILLING.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BILLING.API.Tests
{
    // The program as it joins itself: WebApiConfig on an in-memory HttpServer, the real controllers and
    // CpsEntities, SqlClient and the SQL Server stand-in on a fresh database (App.config points at it).
    public class ApiFixture : IDisposable
    {
        public static readonly string Root = FindRoot();
        public HttpClient Client { get; }
        readonly Process sqlServer;

        public ApiFixture()
        {
            // Set before the server is built so every thread that has no culture of its own,
            // request threads included, formats and parses with en-IN. The vouchers in these tests
            // post dd-MM-yyyy dates.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-IN");
            // Each fixture gets its own database file, named by a new GUID, so one run never sees
            // another run's vouchers.
            var db = Path.Combine(Path.GetTempPath(), "cps-test-" + Guid.NewGuid().ToString("N") + ".db");
            // The port is the part after the comma in Data Source, so "host,1433" gives "1433". A
            // Data Source without a comma throws IndexOutOfRangeException here.
            var port = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["constr"].ConnectionString).DataSource.Split(',')[1];
            // Start blocks until the server prints "listening", so no request reaches the port
            // before it accepts connections.
            sqlServer = Start("dotnet", $"\"{Root}/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll\" {port} \"{db}\" \"{Root}/src/App_Data/Cps.sql\"", "listening");
            // With error details always included, the assertion message in Send carries the
            // server's exception text.
            var config = new HttpConfiguration { IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always };
            WebApiConfig.Register(config);
            // HttpServer is the client's handler, so requests never leave the process. BaseAddress
            // only completes the relative URLs the tests pass.
            Client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        /// <summary>
        /// Runs file with args and gathers stdout and stderr into one log. Returns once a stdout
        /// line contains ready, leaving the process running. Throws with the whole log after 120
        /// seconds.
        /// </summary>
        public static Process Start(string file, string args, string ready)
        {
            var p = new Process { StartInfo = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            var started = new ManualResetEventSlim();
            var log = new StringBuilder();
            // A null Data marks the end of the stream.
            p.OutputDataReceived += (s, e) => { if (e.Data == null) return; log.AppendLine(e.Data); if (e.Data.Contains(ready)) started.Set(); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) log.AppendLine(e.Data); };
            p.Start();
            // Asynchronous reading can only begin after Start.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            if (!started.Wait(TimeSpan.FromSeconds(120))) throw new Exception(file + " did not start: " + log);
            return p;
        }

        /// <summary>
        /// Walks up from the test binaries to the first folder that holds stubs. If no ancestor has
        /// one, dir becomes null and the loop throws NullReferenceException.
        /// </summary>
        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            Client.Dispose();
            // Kill on a process that has already exited throws, hence the check.
            if (!sqlServer.HasExited) sqlServer.Kill();
        }
    }

    /// <summary>
    /// One ApiFixture, and so one server and one database, serves every class in this collection.
    /// Those classes run one after another against the same data. That is why each test uses its
    /// own voucher numbers and measures balances as differences.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture> { }

    // Calls the program as its clients do: JSON in, JSON out.
    [Collection("api")]
    public abstract class ApiTest
    {
        protected readonly HttpClient Client;
        protected ApiTest(ApiFixture fixture) { Client = fixture.Client; }

        protected JToken Get(string url) => Send(HttpMethod.Get, url, null);
        protected JToken Post(string url, object body = null) => Send(HttpMethod.Post, url, body);

        protected HttpResponseMessage Raw(HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Client.SendAsync(request).Result;
        }

        /// <summary>
        /// Fails the test on any non-success status, putting method, URL, code and body in the
        /// message. An empty body gives null rather than a parse error.
        /// </summary>
        JToken Send(HttpMethod method, string url, object body)
        {
            var response = Raw(method, url, body);
            var text = response.Content == null ? "" : response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, method + " " + url + " -> " + (int)response.StatusCode + " " + text);
            return text.Length == 0 ? null : JToken.Parse(text);
        }
    }
}
