/*
 * Helpers that every test class shares for talking to the running service at a fixed local address
 * and to its MySQL database. The repository root is found by walking up from the test binaries to
 * src/LansaLix/Web.config. That same file supplies app settings, such as the signing key, and the
 * connection string, so tests and service agree on them. Send builds JSON requests with an
 * optional X-ZUMO-AUTH token, and Json wraps it to demand 200 and parse the body. The account and
 * receipt helpers sit on top of Json. The assembly attribute turns off parallel test runs, so
 * tests take turns against the one service and database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LansaLix.Tests
{
    // The service as host/start.sh runs it, and the app's own Web.config, database and mail folder.
    public static class Service
    {
        public const string Url = "http://127.0.0.1:8080";
        /// <summary>
        /// One client is reused for every request.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// The walk starts from the directory the test assembly runs in.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly XDocument WebConfig = XDocument.Load(Path.Combine(Root, "src/LansaLix/Web.config"));

        /// <summary>
        /// Moves up one directory per call until src/LansaLix/Web.config exists there. Trimming the
        /// trailing slash makes GetDirectoryName return the parent instead of the same directory.
        /// If no ancestor holds the file, GetDirectoryName ends with null and Path.Combine throws.
        /// </summary>
        private static string FindRoot(string dir) =>
            File.Exists(Path.Combine(dir, "src/LansaLix/Web.config")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

        /// <summary>
        /// Single throws unless exactly one add element has this key.
        /// </summary>
        public static string AppSetting(string key) =>
            WebConfig.Descendants("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == key).Attribute("value").Value;

        public static HttpResponseMessage Send(string method, string path, object body = null, string token = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Url + path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            if (token != null)
            {
                request.Headers.Add("X-ZUMO-AUTH", token);
            }
            // Blocking on Result keeps every test synchronous.
            return Http.SendAsync(request).Result;
        }

        public static JToken Json(string method, string path, object body = null, string token = null)
        {
            var response = Send(method, path, body, token);
            string text = response.Content.ReadAsStringAsync().Result;
            // Any status other than 200 fails the test, with the method, path, status code and
            // body in the message.
            Assert.True(response.StatusCode == HttpStatusCode.OK, method + " " + path + ": " + (int)response.StatusCode + " " + text);
            // An empty body, such as from an action with no answer, gives null instead of a parse
            // error.
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        /// <summary>
        /// The "N" format has no dashes, so the first 12 characters are hex digits, making each
        /// address unique in practice.
        /// </summary>
        public static string NewEmail() => Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";

        public static JToken Register(string email, string password = "secret1") =>
            Json("POST", "/api/register", new { email, password, firstName = "Test", lastName = "User" });

        public static JToken Login(string email, string password = "secret1") =>
            Json("POST", "/.auth/login/custom", new { email, password });

        // A new registered user, logged in: (user id, token).
        public static (int id, string token) NewUser()
        {
            string email = NewEmail();
            int id = (int)Register(email)["UserId"];
            return (id, (string)Login(email)["authenticationToken"]);
        }

        /// <summary>
        /// The params items go out as a JSON array; with none given it is an empty array.
        /// </summary>
        public static JToken NewReceipt(string token, string storeName, DateTime date, params object[] items) =>
            Json("POST", "/api/receipt", new { storeName, purchaseMethod = "Visa", date, items }, token);

        public static List<object[]> Query(string sql, params object[] args)
        {
            // Single requires exactly one connection string in Web.config.
            string connection = WebConfig.Descendants("connectionStrings").Elements("add").Single().Attribute("connectionString").Value;
            using (var db = new MySqlConnection(connection))
            using (var command = new MySqlCommand(sql, db))
            {
                db.Open();
                for (int i = 0; i < args.Length; i++)
                {
                    // Arguments bind by position: the first to @0, the second to @1, and so on.
                    command.Parameters.AddWithValue("@" + i, args[i]);
                }
                var rows = new List<object[]>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row is copied into its own array of column values, so rows outlive
                        // the reader; NULL columns come back as DBNull.Value.
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }

        // The messages the SMTP stand-in stored for an address.
        public static List<string> MailTo(string email) =>
            Directory.GetFiles(Path.Combine(Root, "run/mail/new")).Select(File.ReadAllText)
                .Where(m => m.Contains("X-RcptTo: " + email)).ToList();
    }
}
