// A stand-in for the cooperative's servers: account service, config service, portal and card processor.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ObroZa.Stubs
{
    public sealed class CoopServer : IDisposable
    {
        static readonly string[] SearchFields = { "accountNumber", "firstName", "lastName", "accountType",
            "accountStatus", "homeAreaCode", "homePhone", "billStreetNumber", "billStreetName", "billStreetType",
            "billCity", "billState", "billZip", "svcStreetNumber", "svcStreetName", "svcStreetType",
            "svcAddressUnit", "meterNumber", "mapNo", "disconnectFlag", "servicetype", "isPrePaidYN" };
        static readonly string[] DetailFields = { "AllowIVRCutoffPayment", "disconnectFlag", "delinquentFlag",
            "cutoffListFlag", "balance", "pastDueAmount", "lastBillDueDate", "lastPaymentAmount", "lastPaymentDate",
            "PotentialCutoffDate", "isPrepaidYN", "prepaidBalance", "timeExtensionEligibleYN", "ssn",
            "minPrepayPaymentAmount", "CutoffAmount", "reconnectFee", "reconnectTotal", "NoMoreChecks" };
        static readonly HashSet<string> DateFields = new() { "lastBillDueDate", "lastPaymentDate", "PotentialCutoffDate" };

        static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly object _gate = new();
        readonly JsonObject _data;
        readonly List<JsonObject> _accounts;
        readonly List<(string Email, string Password, string Member)> _users = new();
        readonly Dictionary<string, string> _sessions = new();   // session guid -> member number
        readonly HashSet<string> _soTypes;
        readonly HttpListener _listener = new();
        int _nextSo, _nextOutage, _nextConfirmation = 100001, _inFlight;

        public CoopServer(string dataFile, int port = 0)
        {
            _data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            _accounts = _data["accounts"].AsArray().Select(a => a.AsObject()).ToList();
            foreach (var u in _data["users"].AsArray())
                _users.Add(((string)u["email"], (string)u["password"], (string)u["memberNumber"]));
            _soTypes = _data["serviceOrderTypes"].AsArray().Select(t => (string)t).ToHashSet();
            _nextSo = (int)_data["soStart"];
            _nextOutage = (int)_data["outageStart"];
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public int Port { get; }
        public string BaseUrl => "http://localhost:" + Port;
        public int InFlight => Volatile.Read(ref _inFlight);
        public bool ApprovePayments { get; set; }
        public List<(string Account, string TypeId, string Comment, string Number)> ServiceOrders { get; } = new();
        public List<(string Account, string Comment, string Number)> Outages { get; } = new();
        public Dictionary<string, string> Paperless { get; } = new();
        public List<Dictionary<string, string>> Payments { get; } = new();

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); }
                    catch { if (!_listener.IsListening) break; continue; }
                    _ = Task.Run(() => Handle(ctx));
                }
            });
        }

        public void Dispose()
        {
            try { _listener.Close(); } catch { }
        }

        void Handle(HttpListenerContext ctx)
        {
            Interlocked.Increment(ref _inFlight);
            try
            {
                var req = ctx.Request;
                string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                (int status, string type, string text) answer = (req.HttpMethod, req.Url.AbsolutePath) switch
                {
                    ("POST", "/ats") => Json(body) is { } a ? (200, "text/xml", Ats(a)) : (400, "text/plain", "Bad JSON"),
                    ("POST", "/fire") => Json(body) is { } f ? Fire(f) : (400, "text/plain", "Bad JSON"),
                    ("POST", "/pay") => Json(body) is { } p ? (200, "application/json", Pay(p)) : (400, "text/plain", "Bad JSON"),
                    ("GET", "/portal") => Portal(req.QueryString["session"], req.QueryString["accountno"]),
                    ("GET", "/beatpeak") => (200, "text/html", Page("Beat The Peak",
                        "Peak hours are 4 to 8 pm on summer weekdays. Shift laundry, dishes and charging to other hours to help keep rates down.")),
                    _ => (404, "text/plain", "Not found"),
                };
                Send(ctx, answer.status, answer.type, answer.text);
            }
            catch (Exception e)
            {
                try { Send(ctx, 500, "text/plain", e.Message); } catch { }
            }
            finally { Interlocked.Decrement(ref _inFlight); }
        }

        static void Send(HttpListenerContext ctx, int status, string type, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        // A JSON object body as strings (non-string values as their raw JSON text); null when not a JSON object.
        static Dictionary<string, string> Json(string body)
        {
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(body)
                    .ToDictionary(kv => kv.Key, kv => kv.Value.ValueKind == JsonValueKind.String ? kv.Value.GetString()
                        : kv.Value.ValueKind == JsonValueKind.Null ? null : kv.Value.GetRawText());
            }
            catch (Exception) { return null; }
        }

        static string Page(string title, string text) =>
            $"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1><p>{WebUtility.HtmlEncode(text)}</p></body></html>";

        // An empty value is written as an empty element, <name />, as XML writers do.
        static string El(string name, string value) =>
            string.IsNullOrEmpty(value) ? $"<{name} />" : $"<{name}>{SecurityElement.Escape(value)}</{name}>";

        static string Response(string inner) => "<response>" + inner + "</response>";

        JsonObject Account(string number) => _accounts.FirstOrDefault(a => (string)a["accountNumber"] == number);

        static decimal Dec(JsonNode n) => n == null ? 0 : (decimal)n;
        static string Money(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

        string Ats(Dictionary<string, string> k)
        {
            string K(int i) => k.TryGetValue("ATSkey" + i, out var v) && v != null ? v : "None";
            string Email(string e) => e.Replace("&amp;", "&").Trim();
            lock (_gate)
            {
                switch (K(12))
                {
                    case "isMaint":
                        return Response(El("isMaint", (bool?)_data["maintenance"] == true ? "TRUE" : "FALSE"));

                    case "accountSearch":
                        return Response(string.Concat(_accounts.Where(a => (string)a["memberNumber"] == K(1)).Select(a =>
                            "<account>" + string.Concat(SearchFields.Select(f => El(f, a[f]?.ToString()))) + "</account>")));

                    case "accountDetails":
                        {
                            var a = Account(K(1));
                            if (a == null) return Response("");
                            var sb = new StringBuilder();
                            foreach (var f in DetailFields)
                            {
                                var n = a[f];
                                if (n == null && f != "reconnectTotal") continue;   // a field the data lacks is left out
                                string v = f == "reconnectTotal" ? Money(Dec(a["CutoffAmount"]) + Dec(a["reconnectFee"]))
                                    : f == "ssn" ? Last4((string)n)
                                    : DateFields.Contains(f) && n is JsonValue dv && dv.TryGetValue(out int days)
                                        ? DateTime.Today.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                    : n is JsonValue nv && nv.GetValueKind() == JsonValueKind.Number ? Money(Dec(n))
                                    : n?.ToString();
                                sb.Append(El(f, v));
                            }
                            return Response(sb.ToString());
                        }

                    case "validateOALogin":
                        {
                            var user = _users.FirstOrDefault(u => string.Equals(u.Email, Email(K(1)), StringComparison.OrdinalIgnoreCase)
                                && u.Password == K(2));
                            if (user.Email == null) return Response(El("sessionGuid", "") + El("memberNumber", ""));
                            var guid = Guid.NewGuid().ToString();
                            _sessions[guid] = user.Member;
                            return Response(El("sessionGuid", guid) + El("memberNumber", user.Member));
                        }

                    case "registerOAUser":
                        {
                            var a = Account(K(1));
                            string email = Email(K(5)), password = K(6), reason =
                                a == null ? "Account not found"
                                : Last4((string)a["ssn"]) != K(2).Trim() ? "Verification number does not match"
                                : email == "None" || email.Length == 0 || password == "None" || password.Length == 0 ? "Email and password are required"
                                : _users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)) ? "Email already registered"
                                : null;
                            if (reason != null) return Response(El("status", "Failed") + El("statusMsg", reason));
                            _users.Add((email, password, (string)a["memberNumber"]));
                            return Response(El("status", "Success") + El("statusMsg", "Registered"));
                        }

                    case "createServiceOrder":
                        {
                            if (Account(K(1)) == null || !_soTypes.Contains(K(2))) return Response("");
                            var no = (_nextSo++).ToString(CultureInfo.InvariantCulture);
                            ServiceOrders.Add((K(1), K(2), K(3), no));
                            return Response(El("soNo", no));
                        }

                    case "setAccountPaperless":
                        if (Account(K(1)) == null) return Response(El("success", "N"));
                        Paperless[K(1)] = K(2);
                        return Response(El("success", "Y"));

                    case "reportOutage":
                        {
                            if (Account(K(1)) == null) return Response("");
                            var no = (_nextOutage++).ToString(CultureInfo.InvariantCulture);
                            Outages.Add((K(1), K(2), no));
                            return Response(El("outageNo", no));
                        }

                    default:
                        return Response("");
                }
            }
        }

        static string Last4(string s) => s == null ? "" : s.Length <= 4 ? s : s[^4..];

        (int, string, string) Fire(Dictionary<string, string> q)
        {
            q.TryGetValue("search", out var search);
            q.TryGetValue("index", out var index);
            JsonNode answer = search switch
            {
                "UtilityList" => _data["utilityList"]?.DeepClone(),
                "Utility" when index is "0" or "1" => Prefix(_data["utility"]?[index]?.DeepClone()),
                "Messaging" => _data["messages"]?.DeepClone(),
                _ => null,
            };
            return answer == null ? (404, "text/plain", "Not found") : (200, "application/json", answer.ToJsonString(Plain));
        }

        // Every string value starting with "/" becomes an address on this server.
        JsonNode Prefix(JsonNode node)
        {
            if (node is JsonObject o)
                foreach (var key in o.Select(kv => kv.Key).ToList())
                    o[key] = Prefix(o[key]);
            else if (node is JsonValue v && v.TryGetValue(out string s) && s.StartsWith("/"))
                return JsonValue.Create(BaseUrl + s);
            return node;
        }

        (int, string, string) Portal(string session, string accountNo)
        {
            lock (_gate)
            {
                if (session == null || !_sessions.ContainsKey(session))
                    return (403, "text/html", Page("Account portal", "Your session is not valid. Please sign in again."));
                var a = Account(accountNo);
                var name = a == null || (string)a["memberNumber"] != _sessions[session] ? "" : $" ({a["firstName"]} {a["lastName"]}, {a["svcStreetNumber"]} {a["svcStreetName"]} {a["svcStreetType"]})";
                return (200, "text/html", Page("Account " + accountNo, $"Account {accountNo}{name}: usage, bills and payments."));
            }
        }

        string Pay(Dictionary<string, string> body)
        {
            lock (_gate)
            {
                Payments.Add(body);
                var approved = ApprovePayments;
                return JsonSerializer.Serialize(new
                {
                    Approved = approved,
                    ConfirmationNumber = approved ? "PV" + _nextConfirmation++ : null,
                    Message = approved ? "Approved" : "Declined: this processor approves no charge unless a test allows it.",
                }, Plain);
            }
        }
    }
}
