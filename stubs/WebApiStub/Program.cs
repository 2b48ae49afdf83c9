// WebApiStub: a STAND-IN for the product's web API server, which can't be had. It is not that
// server. It listens on http://127.0.0.1:<port>/ and answers the paths that WebAPIClient and
// WebClientProducts send, from the plain files in its data folder:
//   users.json     accounts (AccountName, Password, UserID, FullName, Email, DateCreated)
//   products.json  products (ProductInfo fields)
//   features.json  features (ProductID, Name, DisplayName)
//   versions.json  released versions (ProductID, Platform, Version, DateCreated, ReleaseNotes,
//                  File, PatchFile); File and PatchFile name files in files/
//   servers.json   game servers (ServerSession fields)
//   bootstrapper.txt  the name of the bootstrapper file in files/
//   files/         the files served; reports/ receives the bug reports.
// Usage: WebApiStub.exe <port> [dataFolder]   (dataFolder defaults to WebApiData beside the exe)
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SelmeTix.WebFrontend;
using SelmeTix.WebFrontend.Models;

namespace SelmeTix.Stubs.WebApi
{
    public static class Program
    {
        private static string s_data;
        // login cookie value -> account
        private static readonly ConcurrentDictionary<string, JObject> s_sessions = new ConcurrentDictionary<string, JObject>();

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: WebApiStub.exe <port> [dataFolder]");
                return 2;
            }

            s_data = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebApiData"));
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("WebApiStub (stand-in web API server) listening on http://127.0.0.1:{0}/, data in {1}", port, s_data);
            while (true)
            {
                Handle(listener.GetContext());
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            bool xml = request.AcceptTypes != null && request.AcceptTypes.Any(t => t.StartsWith("application/xml"));
            try
            {
                Answer(context, xml, Route(context));
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is JsonException || ex is System.Xml.XmlException)
            {
                Answer(context, xml, new StubAnswer(400, "The request is invalid: " + ex.Message));
            }
            catch (Exception ex)
            {
                Answer(context, xml, new StubAnswer(500, ex.Message));
            }

            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, context.Response.StatusCode);
        }

        private static object Route(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            var query = request.QueryString;
            string rawPath = request.Url.AbsolutePath.Trim('/');
            string path = rawPath.ToLowerInvariant();
            Cookie loginCookie = request.Cookies[WebAPIClient.ApplicationLoginCookieName];
            JObject account;
            s_sessions.TryGetValue(loginCookie != null ? loginCookie.Value : string.Empty, out account);
            if ((path.StartsWith("api/v1/launcher/") || path.StartsWith("api/v1/servers/")) && account == null)
            {
                return new StubAnswer(401, "Authorization has been denied for this request.");
            }

            switch (path)
            {
                case "account/login":
                    JObject login = ReadBody(request);
                    account = Rows("users.json").Cast<JObject>().FirstOrDefault(u =>
                        string.Equals((string)u["AccountName"], (string)login["UserName"], StringComparison.OrdinalIgnoreCase) &&
                        (string)u["Password"] == (string)login["Password"]);
                    if (account == null)
                    {
                        return new AccountResult { Status = AccountResult.ERRSTATUS_FAIL, Reason = "Invalid user name or password." };
                    }

                    string session = NewToken();
                    s_sessions[session] = account;
                    context.Response.AppendHeader("Set-Cookie", WebAPIClient.ApplicationLoginCookieName + "=" + session + "; path=/; HttpOnly");
                    return new AccountResult { Status = AccountResult.ERRSTATUS_OK };

                case "api/v1/launcher/identity":
                    return account.ToObject<AccountInfo>();

                case "api/v1/servers/authenticateuser":
                    return new ServerUserTokenIdentity { UserID = (int)account["UserID"], EncryptedToken = NewToken() };

                case "api/v1/launcher/reportbug":
                    JObject report = JObject.FromObject(ReadBody(request).ToObject<BugReportRequest>());
                    report["AccountName"] = account["AccountName"];
                    report["DateReported"] = DateTime.UtcNow;
                    Directory.CreateDirectory(Path.Combine(s_data, "reports"));
                    File.WriteAllText(Path.Combine(s_data, "reports", DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + NewToken().Substring(0, 8) + ".json"), report.ToString());
                    return new AccountResult { Status = AccountResult.ERRSTATUS_OK };

                case "api/v1/servers/index":
                    return ForProduct("servers.json", query["productID"]).Select(r => r.ToObject<ServerSession>()).ToArray();

                case "api/v1/products/index":
                    return Rows("products.json").Select(r => r.ToObject<ProductInfo>()).ToArray();

                case "api/v1/products/features":
                    return ForProduct("features.json", query["productID"]).Select(r => r.ToObject<ProductFeature>()).ToArray();

                case "api/v1/products/news":
                    return Versions(query).OrderByDescending(r => (DateTime)r["DateCreated"])
                        .Skip(int.Parse(query["offset"])).Take(int.Parse(query["count"])).Select(ToPatchEntry).ToArray();

                case "api/v1/products/latestversion":
                case "api/v1/products/download":
                    JToken latest = Versions(query).OrderByDescending(r => Version.Parse((string)r["Version"])).FirstOrDefault();
                    if (latest == null)
                    {
                        return new StubAnswer(404, string.Format("No version of product {0} for platform {1}.", query["productID"], query["platform"]));
                    }

                    if (path.EndsWith("latestversion"))
                    {
                        return ToPatchEntry(latest);
                    }

                    string file = (string)latest[bool.Parse(query["isPatch"]) ? "PatchFile" : "File"];
                    return file == null ? (object)new StubAnswer(404, "No such file for version " + latest["Version"] + ".") : File.ReadAllBytes(DataFile(file));

                case "api/v1/products/patches":
                    Version current = Version.Parse(query["currentVersion"]);
                    return Versions(query).Where(r => Version.Parse((string)r["Version"]) > current)
                        .OrderBy(r => Version.Parse((string)r["Version"])).Select(ToPatchEntry).ToArray();

                case "api/v1/products/installationbootstrapper":
                    return new BootstrapperInstallationInfo { Url = "files/" + Uri.EscapeDataString(File.ReadAllText(Path.Combine(s_data, "bootstrapper.txt")).Trim()) };
            }

            if (path.StartsWith("files/") && File.Exists(DataFile(Uri.UnescapeDataString(rawPath.Substring(6)))))
            {
                return File.ReadAllBytes(DataFile(Uri.UnescapeDataString(rawPath.Substring(6))));
            }

            return new StubAnswer(404, "No HTTP resource was found that matches the request URI '" + request.Url + "'.");
        }

        private static JArray Rows(string fileName)
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(s_data, fileName)));
        }

        private static JToken[] ForProduct(string fileName, string productID)
        {
            int id = int.Parse(productID);
            return Rows(fileName).Where(r => (int)r["ProductID"] == id).ToArray();
        }

        private static JToken[] Versions(System.Collections.Specialized.NameValueCollection query)
        {
            int platform = int.Parse(query["platform"]);
            return ForProduct("versions.json", query["productID"]).Where(r => (int)r["Platform"] == platform).ToArray();
        }

        /// <summary>
        /// A files/ entry; the name is taken without any directory part.
        /// </summary>
        private static string DataFile(string name)
        {
            return Path.Combine(s_data, "files", Path.GetFileName(name));
        }

        private static PatchEntry ToPatchEntry(JToken row)
        {
            var entry = row.ToObject<PatchEntry>();
            entry.ProductName = (string)Rows("products.json").First(p => (int)p["ProductID"] == entry.ProductID)["Name"];
            byte[] package = File.ReadAllBytes(DataFile((string)row["File"]));
            entry.PackageFileHash = Hash(package);
            entry.PackageSizeInBytes = package.Length;
            if (row["PatchFile"] != null && row["PatchFile"].Type != JTokenType.Null)
            {
                byte[] patch = File.ReadAllBytes(DataFile((string)row["PatchFile"]));
                entry.PatchFileHash = Hash(patch);
                entry.PatchSizeInBytes = patch.Length;
            }

            return entry;
        }

        private static string Hash(byte[] data)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(data));
            }
        }

        private static string NewToken()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The request body, JSON or (by its content type) XML, as name/value pairs.
        /// </summary>
        private static JObject ReadBody(HttpListenerRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                text = reader.ReadToEnd();
            }

            if (request.ContentType != null && request.ContentType.StartsWith("application/xml"))
            {
                return new JObject(XElement.Parse(text).Elements().Select(e => new JProperty(e.Name.LocalName, e.Value)));
            }

            return text.Length == 0 ? new JObject() : JObject.Parse(text);
        }

        private static void Answer(HttpListenerContext context, bool xml, object body)
        {
            var error = body as StubAnswer;
            byte[] bytes = body as byte[];
            context.Response.StatusCode = error != null ? error.Status : 200;
            if (bytes != null)
            {
                context.Response.ContentType = "application/octet-stream";
            }
            else
            {
                string text;
                if (error != null)
                {
                    text = xml ? new XElement("Error", new XElement("Message", error.Message)).ToString() : JsonConvert.SerializeObject(new { error.Message });
                }
                else if (xml)
                {
                    using (var writer = new StringWriter())
                    {
                        using (var xmlWriter = new System.Xml.XmlTextWriter(writer))
                        {
                            new DataContractSerializer(body.GetType()).WriteObject(xmlWriter, body);
                        }

                        text = writer.ToString();
                    }
                }
                else
                {
                    text = JsonConvert.SerializeObject(body);
                }

                context.Response.ContentType = (xml ? "application/xml" : "application/json") + "; charset=utf-8";
                bytes = Encoding.UTF8.GetBytes(text);
            }

            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
