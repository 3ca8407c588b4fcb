// Stand-in for the online services (authentication, system report, storage) of TelroTo: the system report service.
// Reports are ungzipped, held and written to the received folder. A report is held under the hashes it carries
// (WindowsSIDHash + MachineNameHash, SystemIdHash), or, when it carries none (inventory, diagnostic, firmware reports,
// or fields left out by the collection policy), under the hashes the sender's token was requested with.
// Each Is...Needed answer is true until a report of that kind is held under the asked hash.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public static class OnlineReports
{
    private enum RecFirmwareStatus { Latest = 0, Optional = 1, Recommended = 2, Critical = 3, Unknown = 4 }

    public record CatalogEntry(string? Manufacturer, string? ModelName, string? FirmwareVersion, string? PlatformVersion,
        string? Status, int? GpackId, int UpdateFlags);

    public record Catalog(List<CatalogEntry>? Firmwares, List<CatalogEntry>? Platforms);

    public static void Map(RouteGroupBuilder api, OnlineState state)
    {
        api.MapPost("api/v1/Reports/InventoryReports", (HttpRequest request) =>
            Submit(request, state, "InventoryReport", (body, claims) => SystemKey(null, claims)));
        api.MapPost("api/v1/Reports/MachineReports", (HttpRequest request) =>
            Submit(request, state, "MachineReport", (body, claims) => MachineKey(body, claims)));
        api.MapPost("api/v1/Reports/DiagnosticReports", (HttpRequest request) =>
            Submit(request, state, "DiagnosticReport", (body, claims) => MachineKey(null, claims)));
        api.MapPost("api/v1/Reports/ArchiverStatsReports", (HttpRequest request) =>
            Submit(request, state, "ArchiverStatsReport", (body, claims) => SystemKey(body, claims)));
        api.MapPost("api/v1/GusLog/Entries", (HttpRequest request) =>
            Submit(request, state, "GusLog", (body, claims) => SystemKey(null, claims)));

        api.MapGet("api/v1/Reports/{systemIdHash}/IsInventoryReportNeeded", (string systemIdHash) =>
            Results.Json(!state.IsHeld("InventoryReport", OnlineState.Key(systemIdHash))));
        api.MapGet("api/v1/Reports/{windowsSidHash}/{machineNameHash}/IsMachineReportNeeded", (string windowsSidHash, string machineNameHash) =>
            Results.Json(!state.IsHeld("MachineReport", OnlineState.Key(windowsSidHash, machineNameHash))));
        api.MapGet("api/v1/Reports/{windowsSidHash}/{machineNameHash}/IsDiagnosticReportNeeded", (string windowsSidHash, string machineNameHash) =>
            Results.Json(!state.IsHeld("DiagnosticReport", OnlineState.Key(windowsSidHash, machineNameHash))));
        api.MapGet("api/v1/Reports/{systemIdHash}/IsArchiverStatsReportNeeded", (string systemIdHash) =>
            Results.Json(!state.IsHeld("ArchiverStatsReport", OnlineState.Key(systemIdHash))));
        api.MapGet("api/v1/Firmwares/{systemIdHash}/IsUpdateRecommendedFirmwareNeeded", (string systemIdHash) =>
            Results.Json(!state.IsHeld("FirmwareReport", OnlineState.Key(systemIdHash))));

        api.MapPost("api/v1/Firmwares/FirmwareReports", async (HttpContext context) =>
        {
            var body = await OnlineState.ReadBody(context.Request);
            if (body is not JsonObject report)
                return Results.BadRequest("A firmware report is required.");
            state.Hold("FirmwareReport", context.Request, body, SystemKey(null, OnlineState.Claims(context)));
            return Results.Json(Recommend(report, state, context.Request), OnlineState.Json);
        });

        api.MapGet("api/version", () => Results.Json(state.ApiVersion));
    }

    private static async Task<IResult> Submit(HttpRequest request, OnlineState state, string kind, Func<JsonNode, JsonObject, string> key)
    {
        JsonNode? body;
        try
        {
            body = await OnlineState.ReadBody(request);
        }
        catch (Exception exception) when (exception is JsonException or InvalidDataException)
        {
            return Results.BadRequest($"The {kind} is not gzip or JSON: {exception.Message}");
        }
        if (body == null)
            return Results.BadRequest($"A {kind} is required.");
        state.Hold(kind, request, body, key(body, OnlineState.Claims(request.HttpContext)));
        return Results.Ok();
    }

    private static string? Text(JsonNode? node, string name) =>
        node is JsonObject obj && obj[name] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    private static string SystemKey(JsonNode? report, JsonObject claims) =>
        OnlineState.Key(Text(report, "SystemIdHash") ?? Text(claims, "systemidhash"));

    private static string MachineKey(JsonNode? report, JsonObject claims) =>
        Text(report, "WindowsSIDHash") is { } sid && Text(report, "MachineNameHash") is { } machine
            ? OnlineState.Key(sid, machine)
            : OnlineState.Key(Text(claims, "windowssidhash"), Text(claims, "machinenamehash"));

    // The RecommendedFirmwareReport for a FirmwareReport, from the catalog of latest versions by manufacturer and model.
    private static JsonObject Recommend(JsonObject report, OnlineState state, HttpRequest request)
    {
        var catalog = JsonSerializer.Deserialize<Catalog>(File.ReadAllText(state.FirmwareCatalogFile), OnlineState.Json)!;
        var result = new JsonObject
        {
            ["ExpirationTimestamp"] = DateTime.UtcNow.AddDays(7),
            ["LastUpdateTimestamp"] = File.GetLastWriteTimeUtc(state.FirmwareCatalogFile),
            ["FallbackLanguage"] = "en",
            ["ServiceBaseUrl"] = $"{request.Scheme}://{request.Host}/",
        };
        foreach (var kind in new[] { "AccessControl", "LPR", "Video", "InterfaceModule" })
            result[kind + "RecommendedFirmwares"] = Recommend(report[kind + "ModelFirmwares"], catalog.Firmwares, false);
        foreach (var kind in new[] { "AccessControl", "LPR", "Video" })
            result[kind + "RecommendedPlatforms"] = Recommend(report[kind + "ModelPlatforms"], catalog.Platforms, true);
        return result;
    }

    private static JsonArray Recommend(JsonNode? models, List<CatalogEntry>? catalog, bool platform)
    {
        var result = new JsonArray();
        var versionName = platform ? "PlatformVersion" : "FirmwareVersion";
        foreach (var model in models as JsonArray ?? new JsonArray())
        {
            var manufacturer = Text(model, "Manufacturer");
            var modelName = Text(model, "ModelName");
            var current = Text(model, versionName);
            var entry = catalog?.FirstOrDefault(e => string.Equals(e.Manufacturer, manufacturer, StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.ModelName, modelName, StringComparison.OrdinalIgnoreCase));
            var latest = platform ? entry?.PlatformVersion : entry?.FirmwareVersion;

            var status = latest == null ? RecFirmwareStatus.Unknown
                : CompareVersions(current, latest) >= 0 ? RecFirmwareStatus.Latest
                : Enum.TryParse<RecFirmwareStatus>(entry!.Status, true, out var s) ? s : RecFirmwareStatus.Recommended;
            var text = status switch
            {
                RecFirmwareStatus.Unknown => $"{manufacturer} {modelName} is not in the catalog.",
                RecFirmwareStatus.Latest => $"{current} is the latest version for {manufacturer} {modelName}.",
                _ => $"{status}: update {manufacturer} {modelName} from {current} to {latest}.",
            };

            var recommended = new JsonObject
            {
                ["Manufacturer"] = manufacturer,
                ["ModelName"] = modelName,
                ["Original" + versionName] = current,
                [versionName] = latest ?? current,
                ["Status"] = (int)status,
                ["StatusText"] = text,
                ["FallbackText"] = text,
                ["GpackId"] = status is RecFirmwareStatus.Unknown or RecFirmwareStatus.Latest ? null : entry!.GpackId,
                ["UpdateFlags"] = status is RecFirmwareStatus.Unknown or RecFirmwareStatus.Latest ? 0 : entry!.UpdateFlags,
            };
            if (!platform)
            {
                foreach (var name in new[] { "DriverName", "DriverGuid", "HostedDriverGuid" })
                    recommended[name] = model?[name]?.DeepClone();
            }
            result.Add(recommended);
        }
        return result;
    }

    // Compares dotted versions part by part, numerically where both parts are numbers.
    private static int CompareVersions(string? left, string? right)
    {
        var a = Regex.Split(left ?? "", "[^0-9A-Za-z]+");
        var b = Regex.Split(right ?? "", "[^0-9A-Za-z]+");
        for (var i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            var x = i < a.Length ? a[i] : "0";
            var y = i < b.Length ? b[i] : "0";
            var order = long.TryParse(x, out var nx) && long.TryParse(y, out var ny) ? nx.CompareTo(ny) : string.CompareOrdinal(x, y);
            if (order != 0)
                return order;
        }
        return 0;
    }
}
