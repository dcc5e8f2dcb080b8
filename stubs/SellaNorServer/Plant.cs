// Stand-in for the SellaNor WebAPI server: the plant read from data.json and everything computed
// from it (signal values, graph series, alarm episodes, notifications), plus the in-memory state
// that acknowledging, reading and recognizing change.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using SellaNor.Enums;
using SellaNor.States;
using SellaNor.States.Models;
using SellaNor.WebAPI.Basic.DTOs.Alarms;
using SellaNor.WebAPI.Basic.DTOs.Dashboard;
using SellaNor.WebAPI.Basic.DTOs.Hierarchy;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;
using SellaNor.WebAPI.Basic.DTOs.Marks;
using SellaNor.WebAPI.Basic.DTOs.Notification;
using SellaNor.WebAPI.Basic.DTOs.UserData;

namespace SellaNorServer
{
    public class User : DTOUserData
    {
        public string Password { get; set; }
        public bool RememberUser { get; set; }
        public bool AllowRecognize { get; set; }
        public List<int> Clients { get; set; }
        public List<string> Favorites { get; set; }
        public DTOInitPageOptions InitPage { get; set; }
    }

    public class Client : SellaNor.WebAPI.Basic.DTOs.Clients.DTOClientData
    {
        public string Css { get; set; }
        public string Font { get; set; }
        public Dictionary<int, DTOSeverity> Severities { get; set; }
    }

    /// <summary>An alarm node's filter; its start is Hours before now and its tags are the node's signals.</summary>
    public class NodeFilter : DTOAlarmFilter
    {
        public int Hours { get; set; }
    }

    public class Node
    {
        public string Id { get; set; }
        public int Padre { get; set; }
        public string Tipo { get; set; }
        public string Nombre { get; set; }
        public int Orden { get; set; }
        public List<string> Pids { get; set; }
        public NodeFilter Filter { get; set; }
        public int Kind => (int)Enum.Parse<NodeType>(Tipo);
    }

    public class AssetDef : SellaNor.WebAPI.Basic.DTOs.AssetManagement.AssetNodeDTO
    {
        public int? Hierarchy { get; set; }
        public int? Asset { get; set; }
        public List<string> Pids { get; set; }
    }

    /// <summary>The app's Signal (Models/Signal.cs) as it reads it.</summary>
    public record Signal
    {
        public string PID { get; init; }
        public string Descripcion { get; init; }
        public int TipoPunto { get; init; }
        public string Comentarios { get; init; }
        public string Origen { get; init; }
        public string unidades { get; init; }
        public int MaxDecimales { get; init; }
        public string FormatoDato { get; init; }
        public string ExtendedConfig { get; init; }
        public string DefaultStatistical { get; init; }
        public List<JsonElement> CamposExtra { get; init; }
        public int Id_Agrupacion { get; init; }
    }

    /// <summary>Value rule: Base + Amplitude * sin(2 pi t / Period), sampled every StepSeconds.</summary>
    public class Rule
    {
        public double Base { get; set; }
        public double Amplitude { get; set; }
        public double PeriodMinutes { get; set; }
        public int StepSeconds { get; set; }
    }

    /// <summary>The signal is in alarm while its value is above Above or below Below.</summary>
    public class AlarmRule
    {
        public double? Above { get; set; }
        public double? Below { get; set; }
        public string State { get; set; }
        public int Severity { get; set; }
        public string Type { get; set; }
        public string Text { get; set; }
        public int? NotifyStatus { get; set; }
    }

    public record SignalDef : Signal
    {
        public Rule Rule { get; init; }
        public AlarmRule Alarm { get; init; }
    }

    public class Data
    {
        public DTOVersionInfo Version { get; set; }
        public int TokenLifetimeSeconds { get; set; }
        public int DurationLimitSeconds { get; set; }
        public DTOFCMClient Fcm { get; set; }
        public List<User> Users { get; set; }
        public string OAuthUser { get; set; }
        public List<Client> Clients { get; set; }
        public List<string> Images { get; set; }
        public List<StatusPoint> States { get; set; }
        public List<Node> Hierarchy { get; set; }
        public List<SellaNor.WebAPI.Basic.DTOs.Graphs.DTOGraphMetaData> Graphs { get; set; }
        public List<AssetDef> Assets { get; set; }
        public List<SignalDef> Signals { get; set; }
        public List<DTOMark> Periods { get; set; }
        public DTOMarks Marks { get; set; }
        public Dictionary<int, List<StatisticFields>> Statistics { get; set; }
        public Dictionary<int, List<JsonElement>> Interpolations { get; set; }
        public Dictionary<int, List<DTODashboardTransition>> Dashboards { get; set; }
    }

    /// <summary>One sample of a signal: UTC time, value and status bits.</summary>
    public record Sample(DateTime Time, double Value, int Status);

    /// <summary>An alarm episode: from the first sample in alarm to the first one out of it.</summary>
    public record Episode(SignalDef Signal, DateTime Start, DateTime? End, double Value)
    {
        public string Id => Plant.IdOf(Signal.PID + "|" + Start.Ticks).ToString();
    }

    public class Plant
    {
        public readonly Data Data;
        public readonly string Folder;
        public readonly ConcurrentDictionary<string, (User User, DateTime Expires)> Tokens = new();
        public readonly ConcurrentDictionary<string, User> WebTokens = new();
        public readonly ConcurrentDictionary<string, (DateTime At, string User)> Acks = new();
        public readonly ConcurrentDictionary<(int, Guid), (int Status, DateTime At)> NotificationStatus = new();
        public readonly ConcurrentDictionary<Guid, DateTime> Sessions = new();

        public static readonly JsonSerializerOptions DataOptions = new() { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };

        public Plant(string folder)
        {
            Folder = folder;
            Data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(folder, "data.json")), DataOptions);
            foreach (var s in Data.States)
                s.Mascara = s.Nombre == "Normal" ? 0 : (int)Enum.Parse<Estados>(s.Nombre);
            foreach (var g in Data.Graphs)
                g.NodeKind = Node(g.Id_Jerarquia.ToString()).Kind;
            foreach (var a in Data.Assets)
            {
                a.CountChildren = Data.Assets.Count(x => x.Asset == a.ID);
                a.CountSignals = a.Pids.Count;
                a.Properties ??= new Dictionary<string, string>();
            }
            foreach (var line in File.Exists(TokensFile) ? File.ReadAllLines(TokensFile) : new string[0])
            {
                var f = line.Split(' ');
                var u = Data.Users.FirstOrDefault(x => x.Id_Usuario.ToString() == f[2]);
                if (u != null && f[0] == "B")
                    Tokens[f[1]] = (u, new DateTime(long.Parse(f[3]), DateTimeKind.Utc));
                else if (u != null)
                    WebTokens[f[1]] = u;
            }
        }

        // The tokens issued are kept in a file beside the data, so that sessions outlive a restart
        // as they do on the real server.
        string TokensFile => Path.Combine(Folder, "tokens.txt");

        public void Issue(string token, User u, DateTime expires)
        {
            Tokens[token] = (u, expires);
            Keep("B " + token + " " + u.Id_Usuario + " " + expires.Ticks);
        }

        public void IssueWeb(string token, User u)
        {
            WebTokens[token] = u;
            Keep("W " + token + " " + u.Id_Usuario);
        }

        void Keep(string line)
        {
            lock (Tokens)
                File.AppendAllLines(TokensFile, new[] { line });
        }

        public static Guid IdOf(string text) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text)));

        public SignalDef Signal(string pid) => Data.Signals.FirstOrDefault(s => s.PID == pid);
        public Node Node(string id) => Data.Hierarchy.FirstOrDefault(n => n.Id == id);

        // Dates the app sends and reads are wall-clock times of the user's time zone.
        public static TimeZoneInfo Zone(User u) => TimeZoneInfo.FindSystemTimeZoneById(u.ZonaHoraria);
        public static DateTime ToUser(User u, DateTime utc) => DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(Trunc(utc), Zone(u)), DateTimeKind.Unspecified);
        public static DateTime ToUtc(User u, DateTime local) => TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), Zone(u));
        public static DateTime Trunc(DateTime d) => new DateTime(d.Ticks - d.Ticks % TimeSpan.TicksPerSecond, d.Kind);

        // ---- signal values ----

        static DateTime Align(DateTime t, int step) => new DateTime(t.Ticks - t.Ticks % (step * TimeSpan.TicksPerSecond), DateTimeKind.Utc);

        public Sample At(SignalDef s, DateTime utc)
        {
            var r = s.Rule;
            double v = r.Base + r.Amplitude * Math.Sin(2 * Math.PI * (utc - DateTime.UnixEpoch).TotalMinutes / r.PeriodMinutes);
            v = s.TipoPunto == (int)TipoPunto.Analogic ? Math.Round(v, s.MaxDecimales) : (v >= r.Base ? 1 : 0);
            return new Sample(utc, v, InAlarm(s, v) ? State(s.Alarm.State) : 0);
        }

        public Sample Now(SignalDef s) => At(s, Align(DateTime.UtcNow, s.Rule.StepSeconds));

        static bool InAlarm(SignalDef s, double v) => s.Alarm != null && (v > s.Alarm.Above || v < s.Alarm.Below);

        int State(string name) => Data.States.First(x => x.Nombre == name).Mascara;

        public IEnumerable<Sample> Samples(SignalDef s, DateTime fromUtc, DateTime toUtc)
        {
            for (var t = Align(fromUtc, s.Rule.StepSeconds); t <= toUtc; t = t.AddSeconds(s.Rule.StepSeconds))
                if (t >= fromUtc)
                    yield return At(s, t);
        }

        public string Format(SignalDef s, double v)
        {
            if (s.TipoPunto != (int)TipoPunto.Analogic)
            {
                var label = (s.ExtendedConfig ?? "").Split('|').Select(p => p.Split(':')).FirstOrDefault(p => p.Length == 2 && p[0] == v.ToString());
                return label != null ? label[1] : v.ToString();
            }
            return v.ToString(s.FormatoDato, System.Globalization.CultureInfo.InvariantCulture);
        }

        // ---- alarms ----

        /// <summary>Every alarm episode of the signals within the duration limit, newest first.</summary>
        public List<Episode> Episodes(IEnumerable<string> pids = null)
        {
            var now = DateTime.UtcNow;
            var res = new List<Episode>();
            foreach (var s in Data.Signals.Where(s => s.Alarm != null && (pids == null || pids.Contains(s.PID))))
            {
                Sample start = null;
                foreach (var x in Samples(s, now.AddSeconds(-Data.DurationLimitSeconds), now))
                {
                    if (x.Status != 0 && start == null)
                        start = x;
                    else if (x.Status == 0 && start != null)
                    {
                        res.Add(new Episode(s, start.Time, x.Time, start.Value));
                        start = null;
                    }
                }
                if (start != null)
                    res.Add(new Episode(s, start.Time, null, start.Value));
            }
            return res.OrderByDescending(e => e.Start).ToList();
        }

        public DTOAlarm Alarm(User u, Episode e)
        {
            Acks.TryGetValue(e.Id, out var ack);
            return new DTOAlarm
            {
                Id = e.Id, Pid = e.Signal.PID, Description = e.Signal.Alarm.Text, Date = ToUser(u, e.Start),
                EndDate = e.End == null ? null : ToUser(u, e.End.Value), Severity = e.Signal.Alarm.Severity,
                Ack = ack.User != null, AckDate = ack.User != null ? ToUser(u, ack.At) : null, AckUser = ack.User,
                State = State(e.Signal.Alarm.State), Type = e.Signal.Alarm.Type, Value = e.Value, FormattedValue = Format(e.Signal, e.Value), Units = e.Signal.unidades
            };
        }

        /// <summary>Latest change of an episode: its start, its end or its acknowledgement.</summary>
        public DateTime Modified(Episode e) => new[] { e.Start, e.End ?? DateTime.MinValue, Acks.TryGetValue(e.Id, out var a) ? a.At : DateTime.MinValue }.Max();

        /// <summary>The alarm filter of the app (AlarmFilter): dates in user time, duration in seconds, -1 = no upper bound.</summary>
        public IEnumerable<Episode> Filter(User u, IEnumerable<Episode> list, DateTime startDate, DateTime? endDate, int? severity, bool? actives, bool? acknowledged, int durationFrom, int durationTo, string[] tags)
        {
            var now = DateTime.UtcNow;
            var from = ToUtc(u, startDate);
            var to = endDate == null ? (DateTime?)null : ToUtc(u, endDate.Value);
            return list.Where(e => e.Start >= from && (to == null || e.Start <= to)
                && (severity == null || e.Signal.Alarm.Severity == severity)
                && (actives == null || (e.End == null) == actives)
                && (acknowledged == null || Acks.ContainsKey(e.Id) == acknowledged)
                && ((e.End ?? now) - e.Start).TotalSeconds >= durationFrom
                && (durationTo < 0 || ((e.End ?? now) - e.Start).TotalSeconds <= durationTo)
                && (tags == null || tags.Length == 0 || tags.Contains(e.Signal.PID)));
        }

        // ---- notifications: one per alarm episode of a signal whose alarm notifies ----

        public List<(DTONotification N, DateTime Modified)> Notifications(User u)
        {
            return Episodes().Where(e => e.Signal.Alarm.NotifyStatus != null).Select(e =>
            {
                var id = new Guid(e.Id);
                var st = NotificationStatus.TryGetValue((u.Id_Usuario, id), out var s) ? s : (e.Signal.Alarm.NotifyStatus.Value, Sent(e));
                return (new DTONotification
                {
                    Identificador = id, Ack = st.Item1 == 3, Fecha = ToUser(u, Sent(e)), CodigoError = 0,
                    Descripcion = e.Signal.Alarm.Text + ": " + Format(e.Signal, e.Value) + " " + e.Signal.unidades,
                    Severidad = ((SellaNor.WebAPI.Basic.Enums.Severity)e.Signal.Alarm.Severity).ToString(),
                    Status = st.Item1, TipoEnvio = 5, Destinatario = u.Usuario
                }, st.Item2 > Sent(e) ? st.Item2 : Sent(e));
            }).ToList();
        }

        /// <summary>A notification goes out a second after its alarm starts, plus the signal's index, so no two share a time.</summary>
        DateTime Sent(Episode e) => e.Start.AddSeconds(1 + Data.Signals.IndexOf(e.Signal));

        /// <summary>Moves a notification to status, only forwards (0 sent, 1 delivered, 2 read, 3 recognized).</summary>
        public bool SetStatus(User u, string guid, int status)
        {
            if (!Guid.TryParse(guid, out var id))
                return false;
            var n = Notifications(u).FirstOrDefault(x => x.N.Identificador == id).N;
            if (n == null)
                return false;
            if (n.Status < status)
                NotificationStatus[(u.Id_Usuario, id)] = (status, DateTime.UtcNow);
            return true;
        }

        // ---- graphs ----

        /// <summary>
        /// Points of [from, to] in buckets of interval ms (0 = raw samples), reduced by the statistic;
        /// with no interval and more samples than asked for, the bucket is widened to fit samples;
        /// with an interval, at most samples buckets from the start are returned.
        /// Empty buckets are filled by the interpolation method (2 = step, otherwise linear).
        /// </summary>
        public (List<object> Points, long Interval) Series(SignalDef s, DateTime from, DateTime to, StatisticFields stat, long interval, int samples, int? interpolation, bool anomalies)
        {
            var raw = Samples(s, from, to).ToList();
            long step = s.Rule.StepSeconds * 1000L;
            if (interval <= 0 && samples > 0 && raw.Count > samples)
                interval = ((long)(to - from).TotalMilliseconds / samples + step - 1) / step * step;
            if (interval <= 0)
                interval = 0;
            var points = new List<object>();
            if (interval == 0)
            {
                foreach (var x in raw)
                    points.Add(Point(x.Time, Reduce(stat, new List<Sample> { x }), x.Status, anomalies && x.Status != 0));
                return (points, 0);
            }
            Sample last = At(s, Align(from, s.Rule.StepSeconds));
            for (var b = from; b <= to && (samples <= 0 || points.Count < samples); b = b.AddMilliseconds(interval))
            {
                var end = b.AddMilliseconds(interval);
                var inside = raw.Where(x => x.Time >= b && x.Time < end).ToList();
                if (inside.Count == 0)
                    inside.Add(interpolation == 2 && last != null ? last with { Time = b } : At(s, b));
                last = inside[^1];
                int e = inside.Aggregate(0, (a, x) => a | x.Status);
                points.Add(Point(b, Reduce(stat, inside), e, anomalies && e != 0));
            }
            return (points, interval);
        }

        static object Point(DateTime t, (double Y, double Y2) v, int e, bool anomal) =>
            new { x = (double)(long)(t - DateTime.UnixEpoch).TotalMilliseconds, y = v.Y, y2 = v.Y2, e, isAnomal = anomal };

        static (double, double) Reduce(StatisticFields stat, List<Sample> xs)
        {
            var v = xs.Select(x => x.Value).ToList();
            double avg = v.Average(), var = v.Average(x => (x - avg) * (x - avg));
            var mode = v.GroupBy(x => x).OrderByDescending(g => g.Count()).First();
            switch (stat)
            {
                case StatisticFields.Maximum: return (v.Max(), v.Min());
                case StatisticFields.Minimum: return (v.Min(), v.Max());
                case StatisticFields.Count: return (v.Count, v.Count);
                case StatisticFields.Range: case StatisticFields.Amplitude: case StatisticFields.MaxMin: return (v.Max() - v.Min(), v.Max() - v.Min());
                case StatisticFields.Variance: return (var, var);
                case StatisticFields.StandardDeviation: return (Math.Sqrt(var), Math.Sqrt(var));
                case StatisticFields.Accumulated: case StatisticFields.Absolute: return (v.Sum(), v.Sum());
                case StatisticFields.Mode: case StatisticFields.ModeValue: return (mode.Key, mode.Key);
                case StatisticFields.ModeCount: return (mode.Count(), mode.Count());
                case StatisticFields.SamplesTrue: return (v.Count(x => x != 0), v.Count(x => x != 0));
                case StatisticFields.SamplesFalse: return (v.Count(x => x == 0), v.Count(x => x == 0));
                case StatisticFields.status: return (xs[^1].Status, xs[^1].Status);
                default: return (Math.Round(avg, 4), Math.Round(avg, 4));
            }
        }

        // ---- documents ----

        /// <summary>The viewer page of a node: its live values drawn in an svg, and the hooks the app's web view calls.</summary>
        public string Page(Node n, User u)
        {
            var rows = (n.Pids ?? new List<string>()).Select(Signal).Where(s => s != null).Select((s, i) =>
            {
                var x = Now(s);
                return $"<text x=\"10\" y=\"{50 + 24 * i}\">{s.PID} {s.Descripcion}: {Format(s, x.Value)} {s.unidades}</text>";
            });
            var svg = $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"{60 + 24 * (n.Pids?.Count ?? 0)}\"><text x=\"10\" y=\"20\">{n.Nombre}</text>{string.Concat(rows)}</svg>";
            var head = n.Tipo == nameof(NodeType.NodoTipoDocInformes) ? $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"30\"><text x=\"10\" y=\"20\">{ToUser(u, DateTime.UtcNow):yyyy-MM-dd HH:mm}</text></svg>" : "";
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + n.Nombre + "</title><script>"
                + "var WebPartLoadController={isLoaded:function(){return document.readyState==='complete';}};"
                + "var svgUtils={DisableLinks:function(){document.querySelectorAll('a').forEach(function(a){a.removeAttribute('href');});}};"
                + "</script></head><body>" + head + svg + "</body></html>";
        }

        /// <summary>The report as a PDF of two pages: the report's name and date, then its signals' values.</summary>
        public byte[] Report(Node n, User u)
        {
            var lines = (n.Pids ?? new List<string>()).Select(Signal).Where(s => s != null).Select(s => $"{s.PID} {s.Descripcion}: {Format(s, Now(s).Value)} {s.unidades}");
            var pages = new[] { new[] { n.Nombre, ToUser(u, DateTime.UtcNow).ToString("yyyy-MM-dd HH:mm") }, lines.ToArray() };
            var objs = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<string>();
            foreach (var page in pages)
            {
                var text = string.Concat(page.Select((l, i) => $"BT /F1 12 Tf 50 {780 - 20 * i} Td ({l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET\n"));
                objs.Add($"<< /Length {Encoding.Latin1.GetByteCount(text)} >>\nstream\n{text}endstream");
                objs.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objs.Count} 0 R >>");
                kids.Add($"{objs.Count} 0 R");
            }
            objs[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets)
                pdf.Append($"{o:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
