// Stand-in servers for TelroTo: the online services (authentication, system report, storage) on plain http
// (127.0.0.1, OnlineServices:Port), and Security Center (SecurityCenter*.cs) on https://localhost (SecurityCenter:HttpsPort)
// with the certificate SecurityCenter:CertificatePath. Both listeners serve every route. Start it with stubs/start-servers.sh.
using System.Net;
using Microsoft.AspNetCore.Http.Extensions;
using System.Net.Sockets;

var builder = WebApplication.CreateBuilder(args);
var root = builder.Environment.ContentRootPath;
var online = builder.Configuration.GetSection("OnlineServices");
var securityCenter = builder.Configuration.GetSection("SecurityCenter");
var certificate = securityCenter["CertificatePath"];

builder.WebHost.ConfigureKestrel(kestrel =>
{
    foreach (var address in LoopbackAddresses())
    {
        kestrel.Listen(address, online.GetValue("Port", 5080));
        if (!string.IsNullOrEmpty(certificate))
            kestrel.Listen(address, securityCenter.GetValue<int>("HttpsPort"),
                listen => listen.UseHttps(Path.GetFullPath(certificate, root), securityCenter["CertificatePassword"]));
    }
});
SecurityCenterStandIn.AddServices(builder.Services);

var app = builder.Build();
var log = app.Logger;
app.Use(async (context, next) =>
{
    await next(context);
    log.LogInformation("{Method} {Url} -> {Status}", context.Request.Method, context.Request.GetDisplayUrl(), context.Response.StatusCode);
});

var state = new OnlineState(online, root);
OnlineAuthentication.Map(app, state);
var secured = app.MapGroup("").AddEndpointFilter(state.RequireBearer);
OnlineReports.Map(secured, state);
OnlineStorage.Map(secured, state);
SecurityCenterStandIn.Map(app, Path.GetFullPath(securityCenter["DataFile"]!, root));

// The stand-in's own routes, to look at it and to steer it from tests.
app.MapGet("standin/health", () => "ok");
app.MapGet("standin/received/{kind}", (string kind) =>
    state.Last(kind) is { } received ? Results.Json(received, OnlineState.Json) : Results.NotFound($"No {kind} received."));
app.MapPut("standin/token-lifetime/{seconds:double}", (double seconds) =>
{
    state.TokenLifetime = TimeSpan.FromSeconds(seconds);
    return Results.NoContent();
});
app.MapPut("standin/refresh-status/{code:int}", (int code) =>
{
    state.RefreshStatus = code;
    return Results.NoContent();
});
// Answers the given status to any route under it: point a proxy's base address here to see its error handling.
app.Map("standin/status/{code:int}/{**rest}", (int code) => Results.Text($"Stand-in status {code}", statusCode: code));

app.Run();

static IEnumerable<IPAddress> LoopbackAddresses()
{
    yield return IPAddress.Loopback;
    // ::1 too when this machine has it, since "localhost" may resolve to it first.
    if (HasIpv6Loopback())
        yield return IPAddress.IPv6Loopback;
}

static bool HasIpv6Loopback()
{
    try
    {
        using var probe = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
        probe.Bind(new IPEndPoint(IPAddress.IPv6Loopback, 0));
        return true;
    }
    catch (SocketException)
    {
        return false;
    }
}
