// Stand-in for ArcGIS Server and Portal for ArcGIS: serves the REST requests of the configurers from a data folder.
// services/ is the catalog (a subfolder is a folder, <Name>.<ServiceType>.json a service), users.json the users
// ({"name": "password"}; with it every catalog and portal request needs a token), webtier.json the users of web-tier
// authentication (the same form; with it every request needs their HTTP Basic sign-in), portal.json the portal
// ({"id": org id, "items": [{id, title, type, url, orgid, data}]}). Every answer is computed from those files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ArcGisServer
{
    /// <summary>
    ///     The stand-in server, listening on a loopback address until disposed.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private const string ServicesPath = "/arcgis/rest/services";
        private const string PortalPath = "/portal/sharing/rest";
        private const int MaxInvalidLogins = 3;

        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_servicesFolder;
        private readonly Dictionary<string, string> m_users;
        private readonly Dictionary<string, string> m_webTierUsers;
        private readonly JObject m_portal;
        private readonly ConcurrentDictionary<string, string> m_tokens = new ConcurrentDictionary<string, string>();
        private readonly Dictionary<string, int> m_invalidLogins = new Dictionary<string, int>();

        private StandInServer(string dataFolder, string url)
        {
            m_servicesFolder = Path.Combine(dataFolder, "services");
            m_users = ReadFile(Path.Combine(dataFolder, "users.json"))?.ToObject<Dictionary<string, string>>();
            m_webTierUsers = ReadFile(Path.Combine(dataFolder, "webtier.json"))?.ToObject<Dictionary<string, string>>();
            m_portal = ReadFile(Path.Combine(dataFolder, "portal.json"));
            Url = url.TrimEnd('/');
        }

        /// <summary>
        ///     The server's address, such as http://127.0.0.1:5080.
        /// </summary>
        public string Url { get; }

        /// <summary>
        ///     Starts the server on the given address; port 0 takes a free port.
        /// </summary>
        public static StandInServer Start(string dataFolder, string url)
        {
            var uri = new Uri(url);
            for (var attempt = 1; ; attempt++)
            {
                var server = new StandInServer(dataFolder, uri.Port == 0 ? $"{uri.Scheme}://{uri.Host}:{FreePort()}" : url);
                server.m_listener.Prefixes.Add(server.Url + "/");
                try
                {
                    server.m_listener.Start();
                }
                catch (HttpListenerException) when (uri.Port == 0 && attempt < 5)
                {
                    // Another process took the free port first.
                    server.m_listener.Close();
                    continue;
                }

                Task.Run(server.Listen);
                return server;
            }
        }

        /// <summary>
        ///     A loopback port that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private static JObject ReadFile(string path)
        {
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
        }

        private static JObject Error(int code, string message, params string[] details)
        {
            return new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message, ["details"] = new JArray(details) } };
        }

        private async Task Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception) when (!m_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            if (m_webTierUsers != null && !SignedIn(request.Headers["Authorization"]))
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"ArcGIS\"");
                context.Response.Close();
                return;
            }

            var parameters = HttpUtility.ParseQueryString(request.Url.Query);
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    parameters.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }

            JToken answer;
            try
            {
                answer = Route(Uri.UnescapeDataString(request.Url.AbsolutePath).TrimEnd('/'), parameters);
            }
            catch (Exception exception)
            {
                answer = Error(500, exception.Message);
            }

            // ArcGIS answers its errors as JSON with status 200.
            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        ///     Whether an Authorization header holds the HTTP Basic sign-in of a web-tier user.
        /// </summary>
        private bool SignedIn(string authorization)
        {
            var sign = authorization?.StartsWith("Basic ") == true
                ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2)
                : null;
            return sign?.Length == 2 && m_webTierUsers.TryGetValue(sign[0], out var password) && password == sign[1];
        }

        private JToken Route(string path, NameValueCollection parameters)
        {
            // ArcGIS Server answers its /rest address with the services directory's root.
            path = path.Equals("/arcgis/rest", StringComparison.OrdinalIgnoreCase) ? ServicesPath : path;
            switch (path)
            {
                case "/arcgis/rest/info":
                    return Info("/arcgis/tokens/generateToken");
                case PortalPath + "/info":
                    return Info(PortalPath + "/generateToken");
                case "/arcgis/tokens/generateToken":
                case PortalPath + "/generateToken":
                    return GenerateToken(parameters["username"], parameters["password"]);
                case PortalPath + "/portals/self" when m_portal != null:
                    var user = UserOf(parameters["token"]);
                    return new JObject { ["id"] = m_portal["id"], ["user"] = user == null ? null : new JObject { ["username"] = user } };
            }

            var isService = path.StartsWith(ServicesPath, StringComparison.OrdinalIgnoreCase);
            var isPortal = path.StartsWith(PortalPath + "/", StringComparison.OrdinalIgnoreCase) && m_portal != null;
            if (!isService && !isPortal)
            {
                return Error(404, "Not found.");
            }

            if (m_users != null && UserOf(parameters["token"]) == null)
            {
                return string.IsNullOrEmpty(parameters["token"]) ? Error(499, "Token Required") : Error(498, "Invalid Token");
            }

            return isService ? Catalog(path.Substring(ServicesPath.Length)) : Portal(path.Substring(PortalPath.Length + 1), parameters);
        }

        private JObject Info(string tokenServicePath)
        {
            // This stub always reports currentVersion 10.9, while a real ArcGIS Server or Portal
            // reports the version it runs.
            return new JObject
            {
                ["currentVersion"] = 10.9,
                ["authInfo"] = new JObject { ["isTokenBasedSecurity"] = m_users != null, ["tokenServicesUrl"] = Url + tokenServicePath }
            };
        }

        private string UserOf(string token)
        {
            return token != null && m_tokens.TryGetValue(token, out var user) ? user : null;
        }

        private JObject GenerateToken(string username, string password)
        {
            if (m_users == null || string.IsNullOrEmpty(username))
            {
                return Error(400, "Unable to generate token.", "Invalid username or password.");
            }

            lock (m_invalidLogins)
            {
                m_invalidLogins.TryGetValue(username, out var invalidLogins);
                if (invalidLogins >= MaxInvalidLogins)
                {
                    return Error(400, "Too many invalid logins.", "Please try again later.");
                }

                if (!m_users.TryGetValue(username, out var expected) || expected != password)
                {
                    m_invalidLogins[username] = invalidLogins + 1;
                    return Error(400, "Unable to generate token.", "Invalid username or password.");
                }

                m_invalidLogins[username] = 0;
            }

            var token = Guid.NewGuid().ToString("N");
            m_tokens[token] = username;
            // This stub never drops a token: it stays in m_tokens until the process ends, whatever
            // "expires" says, and any requested expiration is ignored. A real server rejects a
            // token once it has expired.
            return new JObject { ["token"] = token, ["expires"] = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds(), ["ssl"] = false };
        }

        #region Catalog

        private JToken Catalog(string path)
        {
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Any(i => i == "." || i == ".."))
            {
                return Error(404, "Not found.");
            }

            // Leading segments that are folders lead down the tree; the rest name a service and its resource.
            var folder = m_servicesFolder;
            var depth = 0;
            while (depth < segments.Length && Directory.Exists(Path.Combine(folder, segments[depth])))
            {
                folder = Path.Combine(folder, segments[depth++]);
            }

            if (depth == segments.Length)
            {
                return Listing(folder, depth == 0 ? string.Empty : segments[depth - 1] + "/");
            }

            var rest = segments.Skip(depth).ToArray();
            var file = rest.Length >= 2 ? Path.Combine(folder, $"{rest[0]}.{rest[1]}.json") : null;
            // Only a service's root and its "layers" resource are answered here. Other resources
            // that a real map or feature service offers, such as a single layer by its id, give
            // "Service not found." in this stub.
            if (file == null || !File.Exists(file) || rest.Length > 3 || (rest.Length == 3 && rest[2] != "layers"))
            {
                return Error(404, "Service not found.");
            }

            var service = JObject.Parse(File.ReadAllText(file));
            // The layers resource gives only the file's "layers" array, while the real resource
            // also lists the service's tables.
            return rest.Length == 2 ? service : new JObject { ["layers"] = service["layers"] ?? new JArray() };
        }

        private static JObject Listing(string folder, string prefix)
        {
            var folders = Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(i => i, StringComparer.Ordinal);
            var services = Directory.GetFiles(folder, "*.*.json").Select(Path.GetFileName).OrderBy(i => i, StringComparer.Ordinal)
                .Select(i => i.Split('.'))
                .Select(i => new JObject { ["name"] = prefix + i[0], ["type"] = i[1] });
            return new JObject { ["currentVersion"] = 10.9, ["folders"] = new JArray(folders), ["services"] = new JArray(services) };
        }

        #endregion

        #region Portal

        private JToken Portal(string path, NameValueCollection parameters)
        {
            var items = (m_portal["items"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (path == "search")
            {
                return Search(items, parameters);
            }

            var match = Regex.Match(path, "^content/items/([^/]+)(/data)?$");
            var item = match.Success ? items.FirstOrDefault(i => (string)i["id"] == match.Groups[1].Value) : null;
            if (item == null)
            {
                return Error(400, "Item does not exist or is inaccessible.");
            }

            return match.Groups[2].Success ? WithAbsoluteUrls(item["data"] ?? new JObject()) : Describe(item);
        }

        /// <summary>
        ///     Keeps the items whose type holds one of the types quoted in q's type clause before NOT and none
        ///     after it, and whose orgid is q's; sorts them by sortField and sortOrder and gives at most num.
        /// </summary>
        private JObject Search(List<JObject> items, NameValueCollection parameters)
        {
            var query = parameters["q"] ?? string.Empty;
            // This stub reads only the type clause and the orgid clause of q and ignores every
            // other term. The real portal search takes the full query syntax over any field.
            var typeClause = Regex.Match(query, @"type:\(([^)]*)\)").Groups[1].Value;
            var notAt = typeClause.IndexOf(" NOT ", StringComparison.Ordinal);
            var wanted = Quoted(notAt < 0 ? typeClause : typeClause.Substring(0, notAt));
            var unwanted = Quoted(notAt < 0 ? string.Empty : typeClause.Substring(notAt));
            var orgId = Regex.Match(query, @"orgid:\(""([^""]*)""\)");

            bool Holds(JObject item, IEnumerable<string> types) =>
                types.Any(t => ((string)item["type"] ?? string.Empty).Contains(t, StringComparison.OrdinalIgnoreCase));

            var found = items.Where(i => Holds(i, wanted) && !Holds(i, unwanted))
                .Where(i => !orgId.Success || (string)i["orgid"] == orgId.Groups[1].Value);
            var sortField = parameters["sortField"];
            if (!string.IsNullOrEmpty(sortField))
            {
                found = parameters["sortOrder"] == "desc"
                    ? found.OrderByDescending(i => (string)i[sortField], StringComparer.OrdinalIgnoreCase)
                    : found.OrderBy(i => (string)i[sortField], StringComparer.OrdinalIgnoreCase);
            }

            var results = found.Take(int.TryParse(parameters["num"], out var num) ? num : 10).Select(Describe).ToList();
            // Here "total" is only the size of the returned page, "start" is always 1 and
            // "nextStart" always -1, and the start parameter is ignored. The real portal gives the
            // count of all matches and pages on from start, so a caller that pages gets only the
            // first page from this stub.
            return new JObject { ["query"] = query, ["total"] = results.Count, ["start"] = 1, ["num"] = num, ["nextStart"] = -1, ["results"] = new JArray(results) };
        }

        private static List<string> Quoted(string text)
        {
            return Regex.Matches(text, "\"([^\"]*)\"").Select(i => i.Groups[1].Value).ToList();
        }

        private JObject Describe(JObject item)
        {
            var description = (JObject)item.DeepClone();
            description.Remove("data");
            return (JObject)WithAbsoluteUrls(description);
        }

        /// <summary>
        ///     The data names this server's own services by path: a "url" starting with "/" is made absolute here.
        /// </summary>
        private JToken WithAbsoluteUrls(JToken json)
        {
            var copy = json.DeepClone();
            foreach (var url in copy.SelectTokens("$..url").OfType<JValue>().Where(i => ((string)i.Value)?.StartsWith("/") == true).ToList())
            {
                url.Value = Url + url.Value;
            }

            return copy;
        }

        #endregion
    }
}
