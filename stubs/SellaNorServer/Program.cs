// Stand-in for the SellaNor WebAPI server (version 2.7): the API routes the app calls, its document
// viewer pages, report PDF, thumbnails and logos, all computed from data.json (see Plant.cs); and a
// plain stand-in of the AD FS sign-in (OAuth) that the app's OAuth login opens.
// dotnet run --project stubs/SellaNorServer -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using SellaNor.Enums;
using SellaNor.WebAPI.Basic.DTOs.Alarms;
using SellaNor.WebAPI.Basic.DTOs.AssetManagement;
using SellaNor.WebAPI.Basic.DTOs.Clients;
using SellaNor.WebAPI.Basic.DTOs.Dashboard;
using SellaNor.WebAPI.Basic.DTOs.Graphs;
using SellaNor.WebAPI.Basic.DTOs.Hierarchy;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;
using SellaNor.WebAPI.Basic.DTOs.Notification;
using SellaNor.WebAPI.Basic.DTOs.UserData;

namespace SellaNorServer
{
    public static class Server
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>Starts the server on url (port 0 = a free one) and returns it; its address is in Address(app).</summary>
        public static WebApplication Start(string url)
        {
            var app = Build(new[] { "--urls", url });
            app.Start();
            return app;
        }

        public static string Address(WebApplication app) => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => { o.SerializerOptions.PropertyNamingPolicy = null; o.SerializerOptions.DictionaryKeyPolicy = null; });
            var app = builder.Build();
            var plant = new Plant(AppContext.BaseDirectory);
            var d = plant.Data;

            // Every API call but the token request carries a bearer token issued here.
            app.Use(async (c, next) =>
            {
                var path = c.Request.Path.Value ?? "";
                if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && !path.TrimEnd('/').Equals("/api/token", StringComparison.OrdinalIgnoreCase))
                {
                    var h = c.Request.Headers.Authorization.ToString();
                    // A log call sent before login carries an empty bearer; it is taken with no user.
                    if (path.TrimEnd('/').Equals("/api/Log/SetLog", StringComparison.OrdinalIgnoreCase) && h.Trim() == "Bearer")
                    {
                        await next();
                        return;
                    }
                    if (!h.StartsWith("Bearer ") || !plant.Tokens.TryGetValue(h.Substring(7).Trim(), out var t) || t.Expires < DateTime.UtcNow)
                    {
                        c.Response.StatusCode = 401;
                        return;
                    }
                    c.Items["user"] = t.User;
                }
                await next();
            });
            static User CurrentUser(HttpContext c) => (User)c.Items["user"];
            static DateTime ParseDate(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);
            static DateTime? ParseDateOrNull(string s) => string.IsNullOrEmpty(s) ? null : ParseDate(s);
            static int? ParseIntOrNull(string s) => int.TryParse(s, out var i) ? i : null;
            static bool? ParseBoolOrNull(string s) => bool.TryParse(s, out var b) ? b : null;
            static string Version(HttpContext c) => c.Request.Headers["api-version"].ToString();
            bool Leaf(Node n) => !d.Hierarchy.Any(x => x.Padre.ToString() == n.Id);
            // Asked for as -1, the root's children carry parent 0.
            DTOHierarchy ToDTO(Node n) => new DTOHierarchy { Id = n.Id, IdAgrupacion = n.Pids != null ? int.Parse(n.Id) : 0, IdTipoAgrupacion = n.Kind, Orden = n.Orden, Nombre = n.Nombre, Leaf = Leaf(n), Id_Padre = Math.Max(n.Padre, 0), IsTransition = false, IsShortcut = false };
            IEnumerable<Node> Below(string id) => d.Hierarchy.Where(x => x.Padre.ToString() == id).SelectMany(x => Below(x.Id).Prepend(x));
            List<Signal> Points(IEnumerable<string> pids, int group) => pids.Select(plant.Signal).Where(s => s != null).Select(s => (Signal)(s with { Id_Agrupacion = group })).ToList();
            object Graph(SignalDef s, (List<object> Points, long Interval) g, Guid session) => new { Datos = g.Points, Intervalo = g.Interval, Unidades = s.unidades, SessionID = session };
            // An anomaly session goes on while the app sends its id back; any other id opens a new one.
            Guid Session(string id)
            {
                if (Guid.TryParse(id, out var g) && plant.Sessions.ContainsKey(g))
                    return g;
                g = Guid.NewGuid();
                plant.Sessions[g] = DateTime.UtcNow;
                return g;
            }
            IResult Blank() => Results.File(Path.Combine(plant.Folder, "blank.png"), "image/png");

            // The node kinds and titles of dashboard widgets come from the hierarchy nodes they show.
            foreach (var e in d.Dashboards.Values.SelectMany(t => t).SelectMany(t => t.DashboardElements))
            {
                var n = plant.Node(e.Id_Elemento_Jerarquia);
                e.Id = int.Parse(n.Id);
                e.Id_Tipo_Jerarquia = n.Kind.ToString();
                e.Titulo ??= n.Nombre;
                e.EsHoja = Leaf(n);
                e.Id_Agrupacion = n.Pids != null ? n.Id : "";
                e.TipoWidget = e.TipoDocumento;
                e.TienePermisos = true;
            }

            // ---- authorization ----
            string NewToken(User u)
            {
                var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).Replace('+', '-').Replace('/', '_');
                plant.Issue(token, u, DateTime.UtcNow.AddSeconds(d.TokenLifetimeSeconds));
                return token;
            }
            app.MapPost("/api/Token", async (HttpContext c) =>
            {
                var f = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
                if (f == null || f["grant_type"] != "password")
                    return Results.Json(new { error = "unsupported_grant_type", error_description = "The grant type is not supported." }, statusCode: 400);
                var u = d.Users.FirstOrDefault(x => x.Usuario.Equals(f["userName"], StringComparison.OrdinalIgnoreCase) && x.Password == f["password"]);
                if (u == null)
                    return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
                return Results.Json(new { access_token = NewToken(u), token_type = "bearer", expires_in = d.TokenLifetimeSeconds });
            });
            app.MapGet("/api/Authorization/Token", (HttpContext c) =>
            {
                var web = Guid.NewGuid().ToString("N");
                plant.IssueWeb(web, CurrentUser(c));
                return Results.Json(web);
            });
            app.MapGet("/api/Authorization/RememberUser", (HttpContext c) => CurrentUser(c).RememberUser);
            app.MapGet("/api/Authorization/ValidToken", () => Results.Ok());
            app.MapGet("/api/Authorization/ExistsConnection", () => true);
            app.MapGet("/api/Authorization/AllowRecognize", (HttpContext c) => CurrentUser(c).AllowRecognize);

            // ---- AD FS sign-in, a plain stand-in: the implicit grant signs in data.json's oauthUser at
            // once (no sign-in form) and sends its token back in the redirect's fragment ----
            app.MapGet("/adfs/oauth2/authorize/", (string redirect_uri) =>
                Results.Redirect(redirect_uri + "#access_token=" + Uri.EscapeDataString(NewToken(d.Users.First(x => x.Usuario == d.OAuthUser)))
                    + "&token_type=bearer&expires_in=" + d.TokenLifetimeSeconds + "&id_token=" + Guid.NewGuid().ToString("N")));
            // This logout answers an empty 200 and reads no query values, so a
            // post_logout_redirect_uri is not followed. AD FS ends its sign-in session and, when
            // that address is registered for the client, redirects the browser back to it.
            app.MapGet("/adfs/oauth2/logout", () => Results.Ok());

            // ---- server info, user, clients ----
            app.MapGet("/api/InfoRequest/VersionInfo", (int clientMajor, int clientMinor) =>
                new DTOCompatibilityInfo { VersionInfo = d.Version, IsCompatibleWithAPI = DTOVersionInfo.IsCompatible(new DTOVersionInfo(clientMajor, clientMinor), d.Version) });
            app.MapGet("/api/InfoRequest/WebInfo", (HttpContext c) =>
                new DTOWebInfo { Scheme = c.Request.Scheme, Port = (c.Request.Host.Port ?? (c.Request.IsHttps ? 443 : 80)).ToString() });
            app.MapGet("/api/InfoRequest/FcmInfo", () => d.Fcm);
            app.MapGet("/api/UserData", (HttpContext c) =>
            {
                var u = CurrentUser(c);
                return new DTOUserData { Id_Usuario = u.Id_Usuario, Usuario = u.Usuario, Nombre = u.Nombre, Apellidos = u.Apellidos, Direccion = u.Direccion, Telefono = u.Telefono, Email = u.Email, Idioma = u.Idioma, ZonaHoraria = u.ZonaHoraria, TemaCSS = u.TemaCSS };
            });
            List<Client> Clients(User u) => d.Clients.Where(x => u.Clients.Contains(x.Id_Cliente)).ToList();
            app.MapGet("/api/Clients/List/{id:int}", (HttpContext c, int id) => Clients(CurrentUser(c)).Where(x => id == CurrentUser(c).Id_Usuario).Cast<DTOClientData>().ToList());
            app.MapGet("/api/Clients/GetCss", (HttpContext c) => Results.Json(Clients(CurrentUser(c)).FirstOrDefault()?.Css ?? "Default"));
            app.MapGet("/api/Clients/GetFont", (HttpContext c) => Results.Json(Clients(CurrentUser(c)).FirstOrDefault()?.Font ?? "Gotham"));
            app.MapGet("/api/Clients/TimeZone", (HttpContext c) => Results.Text(Plant.Zone(CurrentUser(c)).ToSerializedString()));
            app.MapGet("/api/Clients/TokenClients", (HttpContext c) => CurrentUser(c).Clients);
            app.MapGet("/api/Clients/GetUtcNow", () => Plant.Trunc(DateTime.UtcNow));

            // ---- hierarchy, assets, dashboards ----
            app.MapGet("/api/Hierarchy/List/{id}", (string id) => d.Hierarchy.Where(x => x.Padre.ToString() == id).Select(ToDTO).ToList());
            app.MapGet("/api/Hierarchy/Details/{id}", (string id) => plant.Node(id) is Node n ? Results.Json(ToDTO(n)) : Results.NotFound());
            app.MapGet("/api/Hierarchy/ListSearch", (string id, string filter) =>
                Below(id).Where(x => x.Nombre.Contains(filter ?? "", StringComparison.OrdinalIgnoreCase)).Select(ToDTO).ToList());
            app.MapGet("/api/Hierarchy/InitPageOptions", (HttpContext c) => CurrentUser(c).InitPage);
            // api-version 2.7 answers with the transitions; 2.5 with the first transition's widgets.
            IResult Dashboard(HttpContext c, int id) => !d.Dashboards.TryGetValue(id, out var t) ? Results.Json(new List<object>())
                : Version(c) == "2.7" ? Results.Json(t) : Results.Json(t.OrderBy(x => x.Order).First().DashboardElements);
            app.MapGet("/api/Hierarchy/InitPageElements", (HttpContext c) => Dashboard(c, -99));
            app.MapGet("/api/Dashboard/GetDashboard", (HttpContext c, int id) => Dashboard(c, id));
            IEnumerable<AssetDef> Assets(int? idHierarchy, int? idAsset) => d.Assets.Where(a => idAsset != null ? a.Asset == idAsset : a.Hierarchy == idHierarchy);
            app.MapGet("/api/AssetsManagement/List", (string idHierarchy, string idAsset) => Assets(ParseIntOrNull(idHierarchy), ParseIntOrNull(idAsset)).Cast<AssetNodeDTO>().ToList());
            app.MapGet("/api/AssetsManagement/SignalsPaginated", (string idHierarchy, string idAsset, int top, int skip) =>
            {
                var pids = ParseIntOrNull(idAsset) is int asset ? d.Assets.FirstOrDefault(a => a.ID == asset)?.Pids : plant.Node(idHierarchy)?.Pids;
                var all = Points(pids ?? new List<string>(), ParseIntOrNull(idAsset) ?? ParseIntOrNull(idHierarchy) ?? 0);
                var page = all.Skip(skip).Take(top).ToList();
                return new { Puntos = page, TotalPuntos = all.Count, CurrentSkip = skip + page.Count };
            });

            // ---- signals, real time, states ----
            app.MapGet("/api/Signals/Paginated", (int id, int page, int numReg, string filter) =>
            {
                var all = id == -1 ? Points(d.Signals.Where(s => !string.IsNullOrEmpty(filter) && (s.PID.Contains(filter, StringComparison.OrdinalIgnoreCase) || s.Descripcion.Contains(filter, StringComparison.OrdinalIgnoreCase))).Select(s => s.PID), id)
                    : Points(plant.Node(id.ToString())?.Pids ?? new List<string>(), id);
                return new { Puntos = all.Skip(page * numReg).Take(numReg).ToList(), TotalPuntos = all.Count };
            });
            app.MapGet("/api/Signals/Favorites", (HttpContext c) =>
            {
                var all = Points(CurrentUser(c).Favorites, -99);
                return new { Puntos = all, TotalPuntos = all.Count };
            });
            app.MapGet("/api/RealTime", (HttpContext c, string getAnomalies, string sessionID) =>
            {
                var u = CurrentUser(c);
                bool anomalies = getAnomalies == "true";
                var values = c.Request.Query["tags"].Select(p => plant.Signal(p) is SignalDef s ? (object)RealTime(s) : null).ToList();
                object RealTime(SignalDef s)
                {
                    var x = plant.Now(s);
                    return new
                    {
                        ID = d.Signals.IndexOf(s) + 1, TAG = s.PID, Type = s.TipoPunto, Moment = Plant.ToUser(u, x.Time), State = x.Status, Value = x.Value,
                        FormattedValue = plant.Format(s, x.Value), Units = s.unidades, isAnomal = anomalies && x.Status != 0,
                        NextDataFormattedValue = anomalies ? plant.Format(s, plant.At(s, x.Time.AddSeconds(s.Rule.StepSeconds)).Value) : ""
                    };
                }
                return Version(c) == "2.3" ? Results.Json(values) : Results.Json(new { SessionID = anomalies ? Session(sessionID) : Guid.Empty, Pids = values });
            });
            app.MapGet("/api/RealTime/StatusInfo", () => d.States);

            // ---- graphs, marks, statistics ----
            app.MapGet("/api/Graphs/GetGraph", (HttpContext c, string pid, string start, string end, int statisticType, int samples, long? interval, int? interpolationType) =>
            {
                var u = CurrentUser(c);
                if (plant.Signal(pid) is not SignalDef s)
                    return Results.NotFound();
                return Results.Json(Graph(s, plant.Series(s, Plant.ToUtc(u, ParseDate(start)), Plant.ToUtc(u, ParseDate(end)), (StatisticFields)statisticType, interval ?? 0, samples, interpolationType, false), Guid.Empty));
            });
            app.MapGet("/api/Graphs/GetGraphLastValues", (string pid, int samples, int statisticType, long interval, string getAnomalies) =>
            {
                if (plant.Signal(pid) is not SignalDef s)
                    return Results.NotFound();
                bool anomalies = getAnomalies == "true";
                var now = plant.Now(s).Time;
                var g = plant.Series(s, now.AddSeconds(-(long)s.Rule.StepSeconds * Math.Max(samples - 1, 0)), now, (StatisticFields)statisticType, interval, 0, null, anomalies);
                return Results.Json(Graph(s, g, anomalies ? Session(null) : Guid.Empty));
            });
            app.MapGet("/api/Graphs/Details", (int id) => d.Graphs.FirstOrDefault(g => g.Id_Grafica == id) is DTOGraphMetaData g ? Results.Json(g) : Results.NotFound());
            app.MapGet("/api/Graphs/InterpolationMethods", (int pointType) => d.Interpolations.GetValueOrDefault(pointType) ?? new());
            app.MapGet("/api/Mark/GetPeriods", () => d.Periods);
            app.MapGet("/api/Mark/GetMarks", () => d.Marks);
            app.MapGet("/api/Historic/HistoricStatisticsParameters", (int pidType) => (d.Statistics.GetValueOrDefault(pidType) ?? new()).Select(x => (int)x).ToList());

            // ---- alarms ----
            app.MapGet("/api/Alarms/Severities", (int idClient) => d.Clients.FirstOrDefault(x => x.Id_Cliente == idClient)?.Severities.ToDictionary(x => x.Key, x => new DTOSeverity
            {
                FileName = x.Value.FileName, Color = x.Value.Color,
                Hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(x.Value.FileName + x.Value.Color))).Substring(0, 8)
            }) ?? new());
            app.MapGet("/api/Alarms/DurationLimit", () => d.DurationLimitSeconds);
            // An alarm node lists the alarms of its signals that pass its own filter.
            IEnumerable<Episode> NodeAlarms(User u, int id)
            {
                var n = plant.Node(id.ToString());
                if (n?.Pids == null)
                    return Enumerable.Empty<Episode>();
                var f = n.Filter ?? new NodeFilter { DurationTo = -1 };
                var start = f.Hours > 0 ? Plant.ToUser(u, DateTime.UtcNow.AddHours(-f.Hours)) : DateTime.MinValue;
                return plant.Filter(u, plant.Episodes(n.Pids), start, null, (int?)f.Severity, f.Actives, f.Acknowledged, f.DurationFrom, f.DurationTo, null);
            }
            List<DTOAlarm> Page(User u, IEnumerable<Episode> list, int skip, int numReg) => list.Skip(skip).Take(numReg).Select(e => plant.Alarm(u, e)).ToList();
            List<DTOAlarm> Since(User u, IEnumerable<Episode> list, string date) { var t = Plant.ToUtc(u, ParseDate(date)); return list.Where(e => plant.Modified(e) > t).Select(e => plant.Alarm(u, e)).ToList(); }
            app.MapGet("/api/Alarms/Paginated", (HttpContext c, int id, int numReg, int skip) => Page(CurrentUser(c), NodeAlarms(CurrentUser(c), id), skip, numReg));
            app.MapGet("/api/Alarms/Updates", (HttpContext c, string date, int id) => Since(CurrentUser(c), NodeAlarms(CurrentUser(c), id), date));
            app.MapGet("/api/Alarms/FiltersOf", (HttpContext c, int id) =>
            {
                var n = plant.Node(id.ToString());
                if (n?.Pids == null)
                    return Results.NotFound();
                var f = n.Filter ?? new NodeFilter { DurationTo = -1 };
                f.StartDate = Plant.ToUser(CurrentUser(c), DateTime.UtcNow.AddHours(-f.Hours));
                f.Tags = n.Pids;
                return Results.Json(f);
            });
            app.MapGet("/api/Alarms/Actives", (HttpContext c, int numReg) => Page(CurrentUser(c), plant.Episodes().Where(e => e.End == null), 0, numReg));
            app.MapGet("/api/Alarms/ActivesUpdates", (HttpContext c, string date) => Since(CurrentUser(c), plant.Episodes().Where(e => e.End == null), date));
            IEnumerable<Episode> Filtered(HttpContext c, IQueryCollection q) => plant.Filter(CurrentUser(c), plant.Episodes(), ParseDate(q["startDate"]), ParseDateOrNull(q["endDate"]), ParseIntOrNull(q["severity"]),
                ParseBoolOrNull(q["actives"]), ParseBoolOrNull(q["acknowledged"]), ParseIntOrNull(q["durationFrom"]) ?? 0, ParseIntOrNull(q["durationTo"]) ?? -1, q["tags"].ToArray());
            app.MapPost("/api/Alarms/PaginatedFilter", (HttpContext c, int numReg, int skip) => Page(CurrentUser(c), Filtered(c, c.Request.Query), skip, numReg));
            app.MapPost("/api/Alarms/PaginatedFilterUpdates", (HttpContext c, string lastCheckDate) => Since(CurrentUser(c), Filtered(c, c.Request.Query), lastCheckDate));
            app.MapPut("/api/Alarms/Recognize", (HttpContext c, string guid) =>
            {
                if (!plant.Episodes().Any(e => e.Id == guid))
                    return Results.NotFound();
                plant.Acks.TryAdd(guid, (DateTime.UtcNow, CurrentUser(c).Usuario));
                return Results.Ok();
            });
            app.MapGet("/api/Images/Image", (string path, string fileName) =>
                d.Images.Contains(path.Replace('\\', '/').Trim('/') + "/" + fileName, StringComparer.OrdinalIgnoreCase) ? Blank() : Results.NotFound());

            // ---- notifications ----
            app.MapGet("/api/Notification/List", (HttpContext c, string start, string end, int top, int skip) =>
            {
                DateTime from = ParseDate(start), to = ParseDate(end);
                var list = plant.Notifications(CurrentUser(c)).Select(x => x.N).Where(n => n.Fecha >= from && n.Fecha <= to).OrderByDescending(n => n.Fecha).Skip(skip).Take(top).ToList();
                return new DTONotificationPaginated { notifications = list, nextRegister = skip + list.Count };
            });
            app.MapGet("/api/Notification/ListUpdated", (HttpContext c, string date) =>
            {
                var since = Plant.ToUtc(CurrentUser(c), ParseDate(date));
                return plant.Notifications(CurrentUser(c)).Where(x => x.Modified > since).Select(x => x.N).OrderByDescending(n => n.Fecha).ToList();
            });
            IResult Status(HttpContext c, string guids, int status) =>
                (guids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Count(g => plant.SetStatus(CurrentUser(c), g.Trim(), status)) > 0 ? Results.Ok() : Results.NotFound();
            app.MapPut("/api/Notification/DeliveryDate", (HttpContext c, string GUIDs) => Status(c, GUIDs, 1));
            app.MapPut("/api/Notification/VerifyRead", (HttpContext c, string ListGUIDs) => Status(c, ListGUIDs, 2));
            app.MapPut("/api/Notification/Acknowledge", (HttpContext c, string GUID) => Status(c, GUID, 3));

            // ---- remote log ----
            app.MapPost("/api/Log/SetLog", (HttpContext c, string message) =>
            {
                app.Logger.LogInformation("app log ({User}): {Message}", CurrentUser(c)?.Usuario, message);
                return Results.Ok();
            });

            // ---- web: document viewers and report PDF (web token in st), thumbnails, logos ----
            app.MapGet("/{area}/{controller}/Index", (HttpContext c, string st) =>
            {
                if (st == null || !plant.WebTokens.TryGetValue(st, out var u))
                    return Results.Unauthorized();
                var q = c.Request.Query;
                string graph = q["IdGraph"].FirstOrDefault() ?? q["IdGrafica"].FirstOrDefault();
                string id = graph != null ? d.Graphs.FirstOrDefault(g => g.Id_Grafica.ToString() == graph)?.Id_Jerarquia.ToString()
                    : q["Id"].FirstOrDefault() ?? q["IdHierarchy"].FirstOrDefault() ?? q["idJerarquia"].FirstOrDefault();
                if (plant.Node(id) is not Node n)
                    return Results.NotFound();
                if (q["Type"] == "pdf")
                    return n.Tipo == nameof(NodeType.NodoTipoDocInformes) ? Results.File(plant.Report(n, u), "application/pdf", "Report" + n.Id + ".pdf") : Results.NotFound();
                return Results.Content(plant.Page(n, u), "text/html", Encoding.UTF8);
            });
            app.MapGet("/Content/{**path}", (string path) =>
            {
                var thumb = System.Text.RegularExpressions.Regex.Match(path, @"^DOCUMENTOS/(Mapas|Procesos|Graphs)/Temp/(.+)_320\.png$");
                return d.Images.Contains("Content/" + path, StringComparer.OrdinalIgnoreCase) || (thumb.Success && plant.Node(thumb.Groups[2].Value) != null) ? Blank() : Results.NotFound();
            });
            return app;
        }
    }
}
