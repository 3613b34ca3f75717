// Stand-in for the Synapse server (an outside server that commands intercom devices),
// written for NorraTo's tests and local runs; it is not part of the product.
// It keeps in memory what clients send and answers from that, starting from seed.json beside it.
// Routes and wire shapes: the "Synapse API" section of README.md (and shared/gaps/synapse-api.md).
// It holds no licence key: api/license answers an empty KeyId and no items.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var db = JsonSerializer.Deserialize<Db>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var gate = new SemaphoreSlim(1);

// Log folders of its own: the setting LogRoot (--LogRoot <dir>), else a new temp folder per process.
// The folder names in ServerConfig (seed.json) are made full paths under it; server 2's paths stay null.
var logRoot = app.Configuration["LogRoot"] ?? Directory.CreateTempSubdirectory("synapse-stand-in-").FullName;
string LogFolder(JsonNode o, string key)
{
    o[key] = Directory.CreateDirectory(Path.Combine(logRoot, Str(o, key))).FullName;
    return Str(o, key);
}
var operationLog = LogFolder(db.ServerConfig["LogShareParams"], "Server1OperationLogPath");
LogFolder(db.ServerConfig["LogShareParams"], "Server1AudioLogPath");
LogFolder(db.ServerConfig["AudioLogConfig"], "Path");
app.Logger.LogInformation("Operation log: {Folder}", operationLog);

string Sid(HttpContext c) => c.Request.Headers["Synapse-SessionId"].ToString();
Session Me(HttpContext c) => db.Sessions[Sid(c)];
string Str(JsonNode o, string key) => o?[key]?.ToString();
string NewId() => Guid.NewGuid().ToString();
JsonObject Find(IEnumerable<JsonObject> list, string id) => list.FirstOrDefault(x => Str(x, "Id") == id);
IEnumerable<JsonObject> Abonents() => db.Devices.SelectMany(d => d["Abonents"].AsArray().Select(a => a.AsObject()));
IEnumerable<string> Members(JsonNode conn) => conn?["Abonents"]?.AsArray().Select(a => a?.ToString()) ?? [];
JsonObject Layout(string id) => db.Layouts.FirstOrDefault(l => Str(l["Info"], "Id") == id);

IResult Fail(int status, string title, string detail) =>
    Results.Json(new { Title = title, Status = status, Detail = detail }, statusCode: status);
IResult NotFound(string what, string id) => Fail(404, "Не найдено", $"{what} {id} не найден");
IResult Refuse(string detail) => Fail(422, "Запрос отклонён", detail);
IResult NoSession() => Fail(401, "Сессия не найдена", "Неизвестный или отсутствующий Synapse-SessionId");

// Operation log, as the real server writes it: one line per connection operation into operation_log-yyyy-MM-dd.log,
// "yyyy-MM-dd HH:mm:ss.fff @ login @ CreateConnection|BlockConnection|DeleteConnection @ {"type":"Connection","value":{...}}"
// (unblocking is a BlockConnection line with "Blocked":false).
void LogConnection(HttpContext c, string operation, JsonObject conn)
{
    var now = DateTime.Now;
    var item = new JsonObject { ["type"] = "Connection", ["value"] = conn.DeepClone() };
    File.AppendAllText(Path.Combine(operationLog, $"operation_log-{now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}.log"),
        $"{now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} @ {Str(Find(db.Users, Me(c).UserId), "Name")} @ {operation} @ {item.ToJsonString()}\n");
}

// Every accepted change goes to every session's queue, the caller's included.
void Publish(string type, string key, JsonNode payload)
{
    foreach (var s in db.Sessions.Values)
        s.Notifies.Enqueue(new JsonObject { ["Type"] = type, [key] = payload?.DeepClone() });
}

IResult Create(List<JsonObject> list, JsonObject b, string notify)
{
    b["Id"] = NewId();
    list.Add(b);
    Publish(notify, "Info", b);
    return Results.Ok(Str(b, "Id"));
}

IResult Replace(List<JsonObject> list, JsonObject b, string what, string notify)
{
    var i = list.FindIndex(x => Str(x, "Id") == Str(b, "Id"));
    if (i < 0) return NotFound(what, Str(b, "Id"));
    list[i] = b;
    Publish(notify, "Info", b);
    return Results.Ok();
}

IResult Delete(List<JsonObject> list, string id, string what, string notify, string key)
{
    var item = Find(list, id);
    if (item is null) return NotFound(what, id);
    list.Remove(item);
    Publish(notify, key, id);
    return Results.Ok();
}

IResult Block(HttpContext c, string id, bool blocked)
{
    var conn = Find(db.Connections, id);
    if (conn is null) return NotFound("Соединение", id);
    conn["Blocked"] = blocked;
    LogConnection(c, "BlockConnection", conn);
    Publish("ConnectionChangeNotify", "Info", conn);
    return Results.Ok();
}

// Redundancy config/state per server, keyed by the port the request arrived on:
// the first address of --urls is server A, the second server B.
JsonObject Server(HttpContext c)
{
    var port = c.Connection.LocalPort;
    if (!db.Servers.TryGetValue(port, out var server))
    {
        var i = app.Urls.Select(u => BindingAddress.Parse(u).Port).ToList().IndexOf(port);
        db.Servers[port] = server = db.Redundancy[Math.Clamp(i, 0, db.Redundancy.Count - 1)].DeepClone().AsObject();
    }
    return server;
}

// One lock over the state; the answer is written while it is held.
async ValueTask<object> Guard(EndpointFilterInvocationContext c, EndpointFilterDelegate next, bool needSession)
{
    await gate.WaitAsync();
    try
    {
        var result = needSession && !db.Sessions.ContainsKey(Sid(c.HttpContext)) ? NoSession() : await next(c);
        if (result is IResult r) await r.ExecuteAsync(c.HttpContext);
        return Results.Empty;
    }
    finally { gate.Release(); }
}

var open = app.MapGroup("").AddEndpointFilter((c, n) => Guard(c, n, false));
var api = app.MapGroup("api").AddEndpointFilter((c, n) => Guard(c, n, true));

open.MapGet("/", () => Results.Ok());
open.MapPost("api/shutdown", () => Results.Ok());
open.MapPost("api/login", (JsonObject b) =>
{
    var user = db.Users.FirstOrDefault(u => Str(u, "Name") == Str(b, "Login"));
    if (user is null) return Fail(404, "Пользователь не найден", $"Пользователь {Str(b, "Login")} не найден");
    if (Str(user, "Password") != Str(b, "Password")) return Fail(422, "Ошибка входа", "Неверный логин или пароль");
    var sid = NewId();
    db.Sessions[sid] = new Session { UserId = Str(user, "Id") };
    return Results.Ok(sid);
});

open.MapGet("api/redundancy/config", (HttpContext c) => Results.Ok(Server(c)["Config"]));
open.MapGet("api/redundancy/state", (HttpContext c) => Results.Ok(Server(c)["State"]));
open.MapGet("api/version", () => Results.Ok(db.ServerVersion));
open.MapPut("api/redundancy/config", (HttpContext c, JsonObject b) =>
{
    if (b is null) return Refuse("Нет конфигурации резервирования");
    Server(c)["Config"] = b;
    return Results.Ok();
});
open.MapPut("api/redundancy/params", (HttpContext c, JsonObject b) =>
{
    if (Str(b, "ServerState") is not ("Inactive" or "Standby" or "Active")) return Refuse("Неизвестное состояние сервера");
    Server(c)["State"]["ServerState"] = Str(b, "ServerState");
    return Results.Ok();
});

// Notify poll: dequeues everything for the session; while empty it holds up to about 1 s, then answers [].
app.MapGet("api/notify", async (HttpContext c) =>
{
    for (var i = 0; ; i++)
    {
        await gate.WaitAsync();
        try
        {
            if (!db.Sessions.TryGetValue(Sid(c), out var s)) return NoSession();
            if (s.Notifies.Count > 0)
            {
                var json = new JsonArray(s.Notifies.ToArray()).ToJsonString();
                s.Notifies.Clear();
                return Results.Content(json, "application/json");
            }
        }
        finally { gate.Release(); }
        if (i >= 20) return Results.Content("[]", "application/json");
        await Task.Delay(50);
    }
});

api.MapGet("user", (HttpContext c) => Find(db.Users, Me(c).UserId) is { } u ? Results.Ok(u) : NotFound("Пользователь", Me(c).UserId));
api.MapPost("logout", (HttpContext c) => { db.Sessions.Remove(Sid(c)); return Results.Ok(); });
api.MapGet("devices", () => Results.Ok(db.Devices));
api.MapGet("abonents", () => Results.Ok(Abonents()));
api.MapGet("groups", () => Results.Ok(db.Groups));
api.MapGet("users", () => Results.Ok(db.Users));
api.MapGet("layouts", () => Results.Ok(db.Layouts.Select(l => l["Info"])));
api.MapGet("layout/{id}", (string id) => Layout(id) is { } l ? Results.Ok(l) : NotFound("Поле", id));
api.MapGet("connections", () => Results.Ok(db.Connections));
api.MapGet("user/settings", () => Results.Ok(db.UserSettings));
api.MapGet("mixer", () => Results.Ok(db.Mixer));
api.MapGet("synintercom/groups", () => Results.Ok(db.SynIntercomGroups));
api.MapGet("pfl", (HttpContext c) => Results.Ok(Me(c).Pfl));
api.MapGet("serverconfig", () => Results.Ok(db.ServerConfig));
api.MapGet("intercom/abonents", () => Results.Ok(db.IntercomAbonents));
api.MapGet("license", () => Results.Ok(new { KeyId = "", Copyright = "Synapse stand-in: no licence key", LicenseInfoItems = Array.Empty<object>() }));

api.MapPut("device/{id}/reset", (string id) => Find(db.Devices, id) is null ? NotFound("Устройство", id) : Results.Ok());
api.MapPut("device/version", () => Results.Ok());
api.MapPut("device", (JsonObject b) =>
{
    var dev = Find(db.Devices, Str(b, "Id"));
    if (dev is null) return NotFound("Устройство", Str(b, "Id"));
    foreach (var key in new[] { "Title", "Comment", "Enabled", "OrderNum" })
        if (b[key] is { } v) dev[key] = v.DeepClone();
    var info = dev.DeepClone().AsObject();
    info.Remove("Abonents");
    Publish("DeviceChangeNotify", "Info", info);
    return Results.Ok();
});
api.MapDelete("device/{id}", (string id, HttpContext c) =>
{
    var dev = Find(db.Devices, id);
    if (dev is null) return NotFound("Устройство", id);
    var ids = dev["Abonents"].AsArray().Select(a => Str(a, "Id")).ToHashSet();
    foreach (var conn in db.Connections.Where(x => Members(x).Any(ids.Contains)).ToList())
    {
        db.Connections.Remove(conn);
        LogConnection(c, "DeleteConnection", conn);
        Publish("ConnectionDeleteNotify", "ConnectionId", Str(conn, "Id"));
    }
    db.Devices.Remove(dev);
    Publish("DeviceDeletedNotify", "DeviceId", id);
    return Results.Ok();
});

api.MapPut("abonent", (JsonObject b) =>
{
    var old = Abonents().FirstOrDefault(a => Str(a, "Id") == Str(b, "Id"));
    if (old is null) return NotFound("Абонент", Str(b, "Id"));
    var group = Str(b, "GroupId");
    if (!string.IsNullOrEmpty(group) && Find(db.Groups, group) is null) return Refuse($"Группа {group} не найдена");
    b["DeviceId"] = old["DeviceId"]?.DeepClone();
    b["AudioIoNum"] = old["AudioIoNum"]?.DeepClone();
    var list = old.Parent.AsArray();
    list[list.IndexOf(old)] = b;
    Publish("AbonentNotify", "Info", b);
    return Results.Ok();
});

api.MapPost("group", (JsonObject b) => Create(db.Groups, b, "GroupCreateNotify"));
api.MapPut("group", (JsonObject b) => Replace(db.Groups, b, "Группа", "GroupChangeNotify"));
api.MapDelete("group/{id}", (string id) =>
{
    if (Find(db.Groups, id) is not { } group) return NotFound("Группа", id);
    // As the real server: a group still assigned to an abonent is not deleted.
    if (Abonents().Any(a => Str(a, "GroupId") == id))
        return Refuse($"Невозможно удалить группу {Str(group, "Name")}, т.к. существуют абоненты, которым она назначена");
    return Delete(db.Groups, id, "Группа", "GroupDeleteNotify", "GroupId");
});

api.MapPost("layout", (JsonObject b) =>
{
    if (b["Info"] is not JsonObject) b["Info"] = new JsonObject();
    b["Info"]["Id"] = NewId();
    db.Layouts.Add(b);
    Publish("LayoutCreateNotify", "Info", b);
    return Results.Ok(Str(b["Info"], "Id"));
});
api.MapPut("layout", (JsonObject b) =>
{
    var i = db.Layouts.IndexOf(Layout(Str(b["Info"], "Id")));
    if (i < 0) return NotFound("Поле", Str(b["Info"], "Id"));
    db.Layouts[i] = b;
    Publish("LayoutChangeNotify", "Info", b);
    return Results.Ok();
});
api.MapDelete("layout/{id}", (string id) =>
{
    var layout = Layout(id);
    if (layout is null) return NotFound("Поле", id);
    db.Layouts.Remove(layout);
    Publish("LayoutDeleteNotify", "LayoutId", id);
    return Results.Ok();
});

api.MapPost("connection", (JsonObject b, HttpContext c) =>
{
    var ids = Members(b).Distinct().ToList();
    var known = Abonents().Select(a => Str(a, "Id")).ToHashSet();
    var busy = db.Connections.SelectMany(Members).ToHashSet();
    var master = Str(b, "MasterAbonent");
    if (ids.Count < 2) return Refuse("В соединении должно быть не меньше двух абонентов");
    if (ids.Concat(string.IsNullOrEmpty(master) ? [] : [master]).FirstOrDefault(x => !known.Contains(x)) is { } unknown)
        return Refuse($"Абонент {unknown} не найден");
    if (ids.FirstOrDefault(busy.Contains) is { } taken) return Refuse($"Абонент {taken} уже в соединении");
    var conn = new JsonObject
    {
        ["Id"] = NewId(),
        ["Abonents"] = new JsonArray(ids.Select(x => (JsonNode)x).ToArray()),
        ["MasterAbonent"] = master,
        ["Blocked"] = false,
        ["UserCreated"] = Str(Find(db.Users, Me(c).UserId), "Name"),
        ["DateCreated"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
    };
    db.Connections.Add(conn);
    LogConnection(c, "CreateConnection", conn);
    Publish("ConnectionCreateNotify", "Info", conn);
    return Results.Ok(Str(conn, "Id"));
});
api.MapDelete("connection/{id}", (string id, HttpContext c) =>
{
    if (Find(db.Connections, id) is { } conn) LogConnection(c, "DeleteConnection", conn);
    return Delete(db.Connections, id, "Соединение", "ConnectionDeleteNotify", "ConnectionId");
});
api.MapPut("connection/{id}/block", (string id, HttpContext c) => Block(c, id, true));
api.MapPut("connection/{id}/unblock", (string id, HttpContext c) => Block(c, id, false));

api.MapPut("pfl", (JsonObject b, HttpContext c) => { Me(c).Pfl = b; return Results.Ok(); });
api.MapPut("vu", (JsonObject b, HttpContext c) => { Me(c).Vu = b; return Results.Ok(); });

api.MapPost("user", (JsonObject b) =>
    db.Users.Any(u => Str(u, "Name") == Str(b, "Name")) ? Refuse($"Пользователь {Str(b, "Name")} уже есть") : Create(db.Users, b, "UserCreateNotify"));
api.MapPut("user", (JsonObject b) =>
{
    if (db.Users.Any(u => Str(u, "Name") == Str(b, "Name") && Str(u, "Id") != Str(b, "Id")))
        return Refuse($"Пользователь {Str(b, "Name")} уже есть");
    if (b["Password"] is null && Find(db.Users, Str(b, "Id")) is { } old) b["Password"] = old["Password"]?.DeepClone();
    return Replace(db.Users, b, "Пользователь", "UserChangeNotify");
});
api.MapDelete("user/{id}", (string id) => Delete(db.Users, id, "Пользователь", "UserDeleteNotify", "UserId"));

api.MapPut("intercom/event", (JsonObject b) =>
{
    var ev = Str(b, "CallEvent");
    if (ev is not ("Call" or "HangUp" or "HangUpAll")) return Refuse($"Неизвестное событие {ev}");
    var targets = ev == "HangUpAll" ? db.IntercomAbonents : db.IntercomAbonents.Where(a => Str(a, "Id") == Str(b, "Id")).ToList();
    if (targets.Count == 0 && ev != "HangUpAll") return NotFound("Абонент технической связи", Str(b, "Id"));
    foreach (var a in targets)
    {
        a["State"] = ev == "Call" ? "OutCall" : "Off";
        Publish("IntercomAbonentChangeNotify", "Abonent", a);
    }
    return Results.Ok();
});
api.MapPut("intercom/tone", (JsonObject b) => { db.Tone = b?["State"]?.GetValue<bool>() ?? false; return Results.Ok(); });

api.MapPut("mixer", (JsonObject b) =>
{
    foreach (var (key, value) in b)
        if (value is not null) db.Mixer[key] = value.DeepClone();
    Publish("MixerConfigChangeNotify", "Info", db.Mixer);
    return Results.Ok();
});

api.MapPost("synintercom/group", (JsonObject b) => Create(db.SynIntercomGroups, b, "SynIntercomGroupCreateNotify"));
api.MapPut("synintercom/group", (JsonObject b) => Replace(db.SynIntercomGroups, b, "Группа", "SynIntercomGroupChangeNotify"));
api.MapDelete("synintercom/group/{id}", (string id) => Delete(db.SynIntercomGroups, id, "Группа", "SynIntercomGroupDeleteNotify", "GroupId"));

app.Run();

class Db
{
    public List<JsonObject> Users { get; set; } = new();
    public List<JsonObject> Groups { get; set; } = new();
    public List<JsonObject> Devices { get; set; } = new();
    public List<JsonObject> Layouts { get; set; } = new();
    public List<JsonObject> Connections { get; set; } = new();
    public List<JsonObject> IntercomAbonents { get; set; } = new();
    public List<JsonObject> SynIntercomGroups { get; set; } = new();
    public List<JsonObject> Redundancy { get; set; } = new();
    public JsonObject Mixer { get; set; }
    public JsonObject UserSettings { get; set; }
    public JsonObject ServerConfig { get; set; }
    public JsonObject ServerVersion { get; set; }
    public bool Tone { get; set; }
    public readonly Dictionary<string, Session> Sessions = new();
    public readonly Dictionary<int, JsonObject> Servers = new();
}

class Session
{
    public string UserId;
    public Queue<JsonObject> Notifies = new();
    public JsonObject Pfl = new() { ["PflType"] = "Off" };
    public JsonObject Vu;
}
