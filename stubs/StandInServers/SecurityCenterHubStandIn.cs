// Stands in for Security Center's SignalR 2 hub under /REST/signalr (same https server as the REST stand-in),
// with the serverSentEvents transport only: negotiate, connect, reconnect, start, send, abort.
// ServerAdminHub sends DirectoryReadyUpdated(true) once a client has started; EntitiesStreamHub takes
// SetEntityTypeFilter and streams entityAdded and eventReceived that match it.
// Plain routes push to every started client:
//   POST /standin/hub/entity-added?id=...&type=VideoUnits        POST /standin/hub/event?source=...&type=FirmwareUpgradeSuccess
// Every hub request carries the same Authorization header as the REST API (Basic or Token), else 401.

using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

public sealed class SecurityCenterHub
{
    sealed class Connection
    {
        public string Id { get; } = Guid.NewGuid().ToString();
        public Connection(string token) => Token = token;
        public string Token { get; }
        public Channel<string> Outbox { get; } = Channel.CreateUnbounded<string>();
        public CancellationTokenSource Aborted { get; } = new();
        public bool Started { get; set; }
        public JsonNode? Filter { get; set; }
        int _cursor;

        public void Send(string hub, string method, params JsonNode?[] args)
        {
            var message = new JsonObject
            {
                ["C"] = "d-" + Interlocked.Increment(ref _cursor),
                ["M"] = new JsonArray(new JsonObject { ["H"] = hub, ["M"] = method, ["A"] = new JsonArray(args) }),
            };
            Outbox.Writer.TryWrite(message.ToJsonString());
        }

        public int NextCursor() => Interlocked.Increment(ref _cursor);
    }

    readonly ConcurrentDictionary<string, Connection> _connections = new();
    static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10);

    public void Map(WebApplication app, SecurityCenterState state)
    {
        const string b = "/REST/signalr";

        app.MapGet(b + "/negotiate", (HttpContext ctx) => Authorized(ctx, state, async () =>
        {
            var connection = new Connection(Guid.NewGuid().ToString("N"));
            _connections[connection.Token] = connection;
            await SecurityCenterStandIn.Write(ctx, 200, new JsonObject
            {
                ["Url"] = b,
                ["ConnectionToken"] = connection.Token,
                ["ConnectionId"] = connection.Id,
                ["KeepAliveTimeout"] = 20.0,
                ["DisconnectTimeout"] = 30.0,
                ["ConnectionTimeout"] = 110.0,
                ["TryWebSockets"] = false,
                ["ProtocolVersion"] = ctx.Request.Query["clientProtocol"].FirstOrDefault() ?? "1.5",
                ["TransportConnectTimeout"] = 5.0,
                ["LongPollDelay"] = 0.0,
            });
        }));

        app.MapGet(b + "/connect", (HttpContext ctx) => Authorized(ctx, state, () => Stream(ctx, true)));
        app.MapGet(b + "/reconnect", (HttpContext ctx) => Authorized(ctx, state, () => Stream(ctx, false)));

        app.MapGet(b + "/start", (HttpContext ctx) => Authorized(ctx, state, async () =>
        {
            if (Find(ctx) is not { } connection)
            {
                await SecurityCenterStandIn.Write(ctx, 400, SecurityCenterStandIn.Error("No connection token."));
                return;
            }
            connection.Started = true;
            await SecurityCenterStandIn.Write(ctx, 200, new JsonObject { ["Response"] = "started" });

            // The client may invoke hub methods only once it is connected, that is after this answer.
            _ = Task.Delay(500).ContinueWith(_ => connection.Send("ServerAdminHub", "DirectoryReadyUpdated", true));
        }));

        app.MapPost(b + "/send", (HttpContext ctx) => Authorized(ctx, state, async () =>
        {
            if (Find(ctx) is not { } connection)
            {
                await SecurityCenterStandIn.Write(ctx, 400, SecurityCenterStandIn.Error("No connection token."));
                return;
            }
            // The .NET client posts "data=<url-encoded json>" without a Content-Type: read the body as a form.
            using var reader = new StreamReader(ctx.Request.Body);
            var form = QueryHelpers.ParseQuery(await reader.ReadToEndAsync());
            var invocation = JsonNode.Parse(form.TryGetValue("data", out var d) && d.ToString().Length > 0 ? d.ToString() : "{}");
            var id = (string?)invocation?["I"] ?? "0";
            var hub = (string?)invocation?["H"] ?? "";
            var method = (string?)invocation?["M"] ?? "";
            if (hub.Equals("EntitiesStreamHub", StringComparison.OrdinalIgnoreCase)
                && method.Equals("SetEntityTypeFilter", StringComparison.OrdinalIgnoreCase))
            {
                var argument = invocation?["A"]?[0];
                connection.Filter = argument is JsonValue v && v.TryGetValue<string>(out var text) ? JsonNode.Parse(text) : argument?.DeepClone();
                await SecurityCenterStandIn.Write(ctx, 200, new JsonObject { ["I"] = id });
                return;
            }
            await SecurityCenterStandIn.Write(ctx, 200, new JsonObject { ["I"] = id, ["E"] = $"'{method}' method could not be resolved on hub '{hub}'." });
        }));

        app.MapPost(b + "/abort", (HttpContext ctx) => Authorized(ctx, state, async () =>
        {
            if (_connections.TryRemove(ctx.Request.Query["connectionToken"].ToString(), out var connection))
            {
                connection.Aborted.Cancel();
            }
            await SecurityCenterStandIn.Write(ctx, 200, new JsonObject());
        }));

        app.MapPost("/standin/hub/entity-added", (HttpContext ctx) => PushEntity(ctx, "entityAdded"));
        app.MapPost("/standin/hub/event", async (HttpContext ctx) =>
        {
            var source = ctx.Request.Query["source"].ToString();
            var type = ctx.Request.Query["type"].ToString();
            if (!Guid.TryParse(source, out _) || type.Length == 0)
            {
                await SecurityCenterStandIn.Write(ctx, 400, SecurityCenterStandIn.Error("source (a guid) and type are required."));
                return;
            }
            var delivered = Push(c => Matches(c.Filter, "EventTypes", type, source),
                c => c.Send("EntitiesStreamHub", "eventReceived", new JsonObject { ["SourceEntity"] = source, ["EventType"] = type }));
            await SecurityCenterStandIn.Write(ctx, 200, new JsonObject { ["Delivered"] = delivered });
        });
    }

    static async Task Authorized(HttpContext ctx, SecurityCenterState state, Func<Task> next)
    {
        if (SecurityCenterState.Authorize(ctx.Request.Headers.Authorization, state.ReadData()) == Caller.None)
        {
            await SecurityCenterStandIn.Write(ctx, 401, SecurityCenterStandIn.Error("Invalid credentials."));
            return;
        }
        await next();
    }

    // As a SignalR server, any connection token goes (after a restart of the stand-in a client reconnects with its old one).
    Connection? Find(HttpContext ctx) => ctx.Request.Query["connectionToken"].ToString() is { Length: > 0 } token
        ? _connections.GetOrAdd(token, t => new Connection(t))
        : null;

    // The serverSentEvents stream: "data: initialized", the init message, then the messages and keep-alives.
    async Task Stream(HttpContext ctx, bool initialize)
    {
        if (!string.Equals(ctx.Request.Query["transport"], "serverSentEvents", StringComparison.Ordinal))
        {
            await SecurityCenterStandIn.Write(ctx, 400, SecurityCenterStandIn.Error("Only serverSentEvents is served."));
            return;
        }
        if (Find(ctx) is not { } connection)
        {
            await SecurityCenterStandIn.Write(ctx, 400, SecurityCenterStandIn.Error("No connection token."));
            return;
        }

        ctx.Response.StatusCode = 200;
        ctx.Response.ContentType = "text/event-stream";
        ctx.Response.Headers.CacheControl = "no-cache";
        connection.Started |= !initialize;
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(ctx.RequestAborted, connection.Aborted.Token);
        try
        {
            await Event(ctx, "initialized", stop.Token);
            // A SignalR 2 server resumes a reconnect from the messageId the client sends and
            // replays what the client missed; this stub ignores that query value, continues its
            // own counter and never replays messages.
            var first = new JsonObject { ["C"] = "d-" + connection.NextCursor(), ["M"] = new JsonArray() };
            if (initialize)
            {
                first["S"] = 1;
            }
            await Event(ctx, first.ToJsonString(), stop.Token);

            while (!stop.IsCancellationRequested)
            {
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(stop.Token);
                wait.CancelAfter(KeepAlive);
                string message;
                try
                {
                    message = await connection.Outbox.Reader.ReadAsync(wait.Token);
                }
                catch (OperationCanceledException) when (!stop.IsCancellationRequested)
                {
                    message = "{}";
                }
                await Event(ctx, message, stop.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // A SignalR 2 server keeps a dropped connection for its disconnect timeout so that a
            // reconnect can resume it; this stub forgets the connection as soon as its stream
            // ends, so a reconnect goes through Find and gets a new Connection that counts as
            // started but has no filter and an empty outbox.
            _connections.TryRemove(connection.Token, out _);
        }
    }

    static async Task Event(HttpContext ctx, string data, CancellationToken token)
    {
        await ctx.Response.WriteAsync("data: " + data + "\n\n", token);
        await ctx.Response.Body.FlushAsync(token);
    }

    async Task PushEntity(HttpContext ctx, string method)
    {
        var id = ctx.Request.Query["id"].ToString();
        var type = ctx.Request.Query["type"].ToString() is { Length: > 0 } t ? t : "VideoUnits";
        if (!Guid.TryParse(id, out _))
        {
            await SecurityCenterStandIn.Write(ctx, 400, SecurityCenterStandIn.Error("id (a guid) is required."));
            return;
        }
        var delivered = Push(c => Matches(c.Filter, "EntityTypes", type, id), c => c.Send("EntitiesStreamHub", method, id, type));
        await SecurityCenterStandIn.Write(ctx, 200, new JsonObject { ["Delivered"] = delivered });
    }

    int Push(Func<Connection, bool> wanted, Action<Connection> send)
    {
        var count = 0;
        foreach (var connection in _connections.Values.Where(c => c.Started && wanted(c)))
        {
            send(connection);
            count++;
        }
        return count;
    }

    // The entity stream sends only what the client's SetEntityTypeFilter asked for: the listed entities, and the
    // entity types (EntityTypes: [{Key, Value}]) or event types (EventTypes: [name]).
    static bool Matches(JsonNode? filter, string list, string type, string id)
    {
        if (filter == null)
        {
            return false;
        }
        var entities = (filter["Entities"] as JsonArray ?? new JsonArray()).Select(x => x?.ToString());
        if (entities.Any(x => string.Equals(x, id, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }
        return (filter[list] as JsonArray ?? new JsonArray())
            .Select(x => x is JsonObject o ? (string?)o["Key"] : x?.ToString())
            .Any(x => string.Equals(x, type, StringComparison.OrdinalIgnoreCase));
    }
}
