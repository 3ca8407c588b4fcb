// Stands in for Security Center's REST API: the routes that the module's SecurityCenterProxy calls under /rest/,
// and RestDataProvider's transaction route POST /v2/entities/transactions (at the host root), answered from the
// Security Center data file (re-read on every request). The recommended firmware report put to it is kept in memory.
// Authentication: "Basic base64(service:<Password>)" or "Token <WebToken>" from the data file, else 401; the
// ReadOnlyWebToken may read but a write answers 403. The SignalR hub stand-in is in SecurityCenterHubStandIn.cs.

using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;

public static class SecurityCenterStandIn
{
    public static void AddServices(IServiceCollection services)
    {
        services.AddSingleton<SecurityCenterState>();
        services.AddSingleton<SecurityCenterHub>();
    }

    public static void Map(WebApplication app, string dataFile)
    {
        var state = app.Services.GetRequiredService<SecurityCenterState>();
        state.DataFile = dataFile;

        app.MapMethods("/rest/{**path}", new[] { "GET", "PUT" }, async (HttpContext ctx) =>
        {
            var data = state.ReadData();
            var caller = SecurityCenterState.Authorize(ctx.Request.Headers.Authorization, data);
            if (caller == Caller.None)
            {
                await Write(ctx, 401, Error("Invalid credentials."));
                return;
            }

            var body = await ReadJson(ctx.Request);
            (int status, JsonNode? result) answer;
            lock (state.Sync)
            {
                var slot = new ReportSlot { Report = state.Report };
                answer = Handle(ctx.Request.Method, ctx.Request.Path.Value ?? "", ctx.Request.Query, body, caller, data, slot);
                state.Report = slot.Report;
            }
            await Write(ctx, answer.status, answer.result);
        });

        // RestDataProvider posts its transactions to "/v2/entities/transactions" relative to https://host:port/rest/,
        // which lands at the host root. Each item runs against the routes above; the writes are kept only when every
        // item succeeds.
        app.MapPost("/v2/entities/transactions", async (HttpContext ctx) =>
        {
            var data = state.ReadData();
            var caller = SecurityCenterState.Authorize(ctx.Request.Headers.Authorization, data);
            if (caller == Caller.None)
            {
                await Write(ctx, 401, Error("Invalid credentials."));
                return;
            }

            if (await ReadJson(ctx.Request) is not JsonArray items)
            {
                await Write(ctx, 400, Error("A transaction is a JSON array of {Verb, Uri, Body}."));
                return;
            }

            var results = new JsonArray();
            lock (state.Sync)
            {
                var staged = new ReportSlot { Report = state.Report?.DeepClone() };
                var allSucceeded = true;
                foreach (var item in items)
                {
                    var verb = item?["Verb"]?.GetValue<string>() ?? "GET";
                    var uriText = item?["Uri"]?.GetValue<string>() ?? "";
                    var itemBody = item?["Body"];
                    var uri = new Uri(uriText, UriKind.RelativeOrAbsolute);
                    if (!uri.IsAbsoluteUri)
                    {
                        uri = new Uri(new Uri("https://localhost/rest/"), uri);
                    }

                    var query = new QueryCollection(QueryHelpers.ParseQuery(uri.Query));
                    var (status, result) = Handle(verb, Uri.UnescapeDataString(uri.AbsolutePath), query,
                        itemBody?.DeepClone(), caller, data, staged);
                    allSucceeded &= status < 400;
                    results.Add(new JsonObject
                    {
                        ["Verb"] = verb,
                        ["Uri"] = uriText,
                        ["Body"] = itemBody?.ToJsonString(),
                        ["StatusCode"] = status,
                        ["Result"] = result ?? new JsonObject(),
                    });
                }

                if (allSucceeded)
                {
                    state.Report = staged.Report;
                }
            }
            await Write(ctx, 200, results);
        });

        app.Services.GetRequiredService<SecurityCenterHub>().Map(app, state);
    }

    // One REST call: verb, path (starting with /rest/), query, body; answers a status and a JSON body.
    static (int, JsonNode?) Handle(string verb, string path, IQueryCollection query, JsonNode? body,
        Caller caller, JsonNode data, ReportSlot slot)
    {
        const string prefix = "/rest/";
        if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return (404, Error($"No route {path}."));
        }

        var s = path.Substring(prefix.Length).Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.ToLowerInvariant()).ToArray();
        var route = string.Join('/', s);
        var isGet = verb.Equals("GET", StringComparison.OrdinalIgnoreCase);

        if (route == "firmware/recommended-report")
        {
            if (isGet)
            {
                var report = slot.Report ?? data["RecommendedFirmwareReport"];
                return report == null ? (404, Error("No recommended firmware report.")) : (200, report.DeepClone());
            }
            if (caller != Caller.Full)
            {
                return (403, Error("The user lacks the privilege to modify the recommended firmware report."));
            }
            if (body is not JsonObject)
            {
                return (400, Error("The body must be a recommended firmware report."));
            }
            slot.Report = body.DeepClone();
            return (200, body.DeepClone());
        }

        if (!isGet)
        {
            return (405, Error($"{verb} is not allowed on {route}."));
        }

        var federation = query.TryGetValue("federation", out var value) ? value.ToString() : "NotFederated";

        switch (s)
        {
            case ["units", "access-control"]: return (200, List(data, federation, "AccessControlUnits"));
            case ["units", "lpr"]: return (200, List(data, federation, "LprUnits"));
            case ["units", "video"]: return (200, List(data, federation, "VideoUnits"));
            case ["units", "patrollers"]: return (200, List(data, federation, "Patrollers"));
            case ["units", "interface-modules"]: return (200, List(data, federation, "InterfaceModules"));
            case ["units"]:
                var ids = query["ids"].SelectMany(x => (x ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)).ToList();
                var wanted = new HashSet<Guid>();
                foreach (var id in ids)
                {
                    wanted.Add(Guid.Parse(id));
                }
                return (200, new JsonArray(Items(data, federation, UnitLists)
                    .Where(x => wanted.Contains(IdOf(x))).Select(x => x.DeepClone()).ToArray()));
            case ["units", "video", var unitId, "config"]:
                var unit = FindById(data, unitId, "VideoUnits");
                if (unit == null)
                {
                    return (404, Error($"No video unit {unitId}."));
                }
                return unit["Config"] == null ? (404, Error($"Video unit {unitId} has no specific config.")) : (200, unit["Config"]!.DeepClone());
            case ["cameras"]: return (200, List(data, federation, "Cameras"));
            case ["roles"]: return (200, List(data, federation, "Roles"));
            case ["roles", var roleId, "agents"]:
                if (FindById(data, roleId, "Roles") == null)
                {
                    return (404, Error($"No role {roleId}."));
                }
                return (200, new JsonArray(Items(data, "All", "Agents")
                    .Where(x => string.Equals((string?)x["RoleId"], roleId, StringComparison.OrdinalIgnoreCase))
                    .Select(x => x.DeepClone()).ToArray()));
            case ["entities", var entityId]:
                var entity = FindById(data, entityId, EntityLists);
                return entity == null ? (404, Error($"No entity {entityId}.")) : (200, entity.DeepClone());
            case ["archivers", var archiverId, "stats"]:
                var stats = (data["ArchiverStats"] as JsonObject)?
                    .FirstOrDefault(x => x.Key.Equals(archiverId, StringComparison.OrdinalIgnoreCase)).Value;
                return stats == null ? (404, Error($"No statistics for archiver {archiverId}.")) : (200, stats.DeepClone());
            case ["directory", "database"]: return Single(data, "DirectoryDatabase");
            case ["server-admin"]: return Single(data, "ServerAdmin");
            case ["license"]: return Single(data, "License");
            default: return (404, Error($"No route {route}."));
        }
    }

    static readonly string[] UnitLists = { "AccessControlUnits", "LprUnits", "VideoUnits", "Patrollers", "InterfaceModules" };
    static readonly string[] EntityLists = UnitLists.Concat(new[] { "Cameras", "Agents" }).ToArray();

    static IEnumerable<JsonNode> Items(JsonNode data, string federation, params string[] lists) =>
        lists.SelectMany(list => (data[list] as JsonArray ?? new JsonArray()).OfType<JsonNode>())
            .Where(x => federation == "All" || (x["IsFederated"]?.GetValue<bool>() ?? false) == (federation == "Federated"));

    static JsonArray List(JsonNode data, string federation, string list) =>
        new JsonArray(Items(data, federation, list).Select(x => x.DeepClone()).ToArray());

    static JsonNode? FindById(JsonNode data, string id, params string[] lists) =>
        Guid.TryParse(id, out var guid) ? Items(data, "All", lists).FirstOrDefault(x => IdOf(x) == guid) : null;

    static Guid IdOf(JsonNode item) => Guid.TryParse((string?)item["Id"], out var id) ? id : Guid.Empty;

    static (int, JsonNode?) Single(JsonNode data, string name) =>
        data[name] == null ? (404, Error($"No {name} in the data file.")) : (200, data[name]!.DeepClone());

    internal static JsonObject Error(string message) => new JsonObject { ["Message"] = message };

    internal static async Task<JsonNode?> ReadJson(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body, Encoding.UTF8);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }

    internal static async Task Write(HttpContext ctx, int status, JsonNode? body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.WriteAsync(body?.ToJsonString() ?? "null");
    }
}

public enum Caller { None, ReadOnly, Full }

public sealed class ReportSlot
{
    public JsonNode? Report { get; set; }
}

public sealed class SecurityCenterState
{
    public string DataFile { get; set; } = "";
    public object Sync { get; } = new object();
    public JsonNode? Report { get; set; }

    public JsonNode ReadData() => JsonNode.Parse(File.ReadAllText(DataFile)) ?? new JsonObject();

    // "Basic base64(service:password)" or "Token webtoken", checked against the data file's Authentication.
    public static Caller Authorize(StringValues header, JsonNode data)
    {
        var auth = data["Authentication"];
        var value = header.ToString().Trim();
        var space = value.IndexOf(' ');
        if (auth == null || space < 0)
        {
            return Caller.None;
        }

        var scheme = value.Substring(0, space);
        var credential = value.Substring(space + 1).Trim();
        if (scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
        {
            string decoded;
            try
            {
                decoded = Encoding.UTF8.GetString(Convert.FromBase64String(credential));
            }
            catch (FormatException)
            {
                return Caller.None;
            }
            var password = (string?)auth["Password"];
            return password != null && decoded == "service:" + password ? Caller.Full : Caller.None;
        }

        if (scheme.Equals("Token", StringComparison.OrdinalIgnoreCase) && credential.Length > 0)
        {
            if (credential == (string?)auth["WebToken"])
            {
                return Caller.Full;
            }
            if (credential == (string?)auth["ReadOnlyWebToken"])
            {
                return Caller.ReadOnly;
            }
        }
        return Caller.None;
    }
}
