/*
 * Sets up the one environment that every test class in the app collection shares, plus the helpers
 * they call. Parallel test runs are turned off for the assembly, so tests run one at a time over
 * the same database and see each other's rows. Web adds form, JSON, page, PDF and sheet calls to
 * HttpClient. Db runs SQL straight against the program's connection string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using KakaoApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using SmsRelay;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Point.MVC6.Tests
{
    // The program as it runs: the schema loaded afresh, a second store with one staff member,
    // the relay's log tables, the Kakao API stand-in, and the program pointed at it.
    public sealed class App : IDisposable
    {
        public readonly WebApplicationFactory<Program> Factory;
        private readonly WebApplication _kakao;

        public App()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Point.slnx"))) root = Path.GetDirectoryName(root);
            // The schema and the two inserts go to one Exec, so they run as one command. The store
            // row is inserted by column position, and Sawon_Conr 2 ties the staff member to that
            // store.
            Db.Exec(File.ReadAllText(Path.Combine(root, "src", "schema.sql")) + @"
                INSERT INTO PointShop.Code_Conr VALUES (2, '강남점', 1000, 10, 1000, 5, '0233334444', 'store2-key', '강남점', '0');
                INSERT INTO PointShop.Code_Sawon (Sawon_ID, Sawon_Pass, Sawon_Name, Sawon_Level, Sawon_Conr) VALUES ('kim', 'kim', '김사원', '1', 2);");
            Relay.Pass(Relay.ConnectionString);
            // Port 0 lets the system pick a free port; the real address can be read from Urls only
            // after StartAsync.
            _kakao = KakaoApiStub.Build(new[] { "--urls", "http://127.0.0.1:0" });
            _kakao.StartAsync().Wait();
            var api = _kakao.Urls.First() + "/api/";
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) =>
                c.AddInMemoryCollection(new Dictionary<string, string> { ["KakaoApi"] = api })));
        }

        /// <summary>
        /// Redirects are not followed, so tests can check 302s and Location. Each call makes a new
        /// client with its own cookies, which is how tests hold separate sessions.
        /// </summary>
        public HttpClient Client() =>
            Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        // A client logged in through the login form.
        public async Task<HttpClient> Login(string sawon = "admin", string pass = "admin")
        {
            var client = Client();
            var answer = await client.Form("/Account/Login", ("CS_ID", "partner"), ("CS_Pass", "partner"), ("Sawon_ID", sawon), ("Sawon_Pass", pass));
            // A rejected login fails here, rather than handing back a client without a session.
            Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
            return client;
        }

        public void Dispose()
        {
            Factory.Dispose();
            _kakao.StopAsync().Wait();
        }
    }

    /// <summary>
    /// xUnit creates one App for all classes marked Collection("app") and disposes it after the
    /// last of them.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<App> { }

    public static class Web
    {
        public static Task<HttpResponseMessage> Form(this HttpClient client, string url, params (string, string)[] fields) =>
            client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

        /// <summary>
        /// There is no status check, and a body that is not a JSON object makes JObject.Parse
        /// throw.
        /// </summary>
        public static async Task<JObject> Json(this HttpClient client, string url, params (string, string)[] fields) =>
            JObject.Parse(await (await client.Form(url, fields)).Content.ReadAsStringAsync());

        public static async Task<string> Page(this HttpClient client, string url)
        {
            var answer = await client.GetAsync(url);
            // A redirect to the login fails here, so pages need a logged-in client.
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            return await answer.Content.ReadAsStringAsync();
        }

        // A PDF's text, through pdftotext from poppler-utils.
        public static async Task<string> PdfText(this HttpClient client, string url)
        {
            var answer = await client.GetAsync(url);
            Assert.Equal("application/pdf", answer.Content.Headers.ContentType?.MediaType);
            var file = Path.GetTempFileName();
            await File.WriteAllBytesAsync(file, await answer.Content.ReadAsByteArrayAsync());
            // The "-" argument sends the text to standard output. The output is read to the end
            // before WaitForExit, so a full pipe cannot stall the tool.
            using var tool = Process.Start(new ProcessStartInfo("pdftotext", $"-layout {file} -") { RedirectStandardOutput = true });
            var text = await tool.StandardOutput.ReadToEndAsync();
            tool.WaitForExit();
            File.Delete(file);
            return text;
        }

        // The rows of an .xlsx's first sheet, as EPPlus reads them back.
        public static async Task<List<string[]>> Sheet(this HttpClient client, string url)
        {
            var bytes = await (await client.GetAsync(url)).Content.ReadAsByteArrayAsync();
            using var package = new OfficeOpenXml.ExcelPackage(new MemoryStream(bytes));
            var sheet = package.Workbook.Worksheets[0];
            // Rows and columns count from 1 over the used range, so every array has the same
            // length. Cells are given as their formatted Text.
            return Enumerable.Range(1, sheet.Dimension.Rows)
                .Select(r => Enumerable.Range(1, sheet.Dimension.Columns).Select(c => sheet.Cells[r, c].Text).ToArray()).ToList();
        }
    }

    public static class Db
    {
        private static readonly string Server = Point.DataContext.DbManager.Server;

        private static MySqlCommand Command(MySqlConnection db, string sql, object[] values)
        {
            var cmd = new MySqlCommand(sql, db);
            // The i-th value binds to @p{i}, so Scalar(sql, id) fills @p0 with id.
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        public static void Exec(string sql, params object[] values)
        {
            using var db = new MySqlConnection(Server);
            db.Open();
            using var cmd = Command(db, sql, values);
            cmd.ExecuteNonQuery();
        }

        public static object Scalar(string sql, params object[] values)
        {
            using var db = new MySqlConnection(Server);
            db.Open();
            using var cmd = Command(db, sql, values);
            // ExecuteScalar answers the first column of the first row, or null when no row
            // matches. MySQL's COUNT(*) arrives as a long, hence the 0L in the tests.
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// The unboxing cast needs CS_AmtQty to come back as a double. A missing partner row gives
        /// null, and the cast then throws NullReferenceException.
        /// </summary>
        public static double Balance() => (double)Scalar("SELECT CS_AmtQty FROM PointSMS.RenvoLorSMS WHERE CS_ID = 'partner'");
    }
}
