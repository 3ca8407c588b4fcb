// Stand-in for the online services (authentication, system report, storage) of TelroTo: the authentication service.
// A token request gets an HS256 JWT (claims systemid, exp, and validationkey when one was sent) and a refresh token;
// a known refresh token gets a new pair for the same identity (and is used up), an unknown one gets 400.
using System.Text.Json.Nodes;

public static class OnlineAuthentication
{
    public record GetTokenRequest(string? SecurityCenterSystemId, string? SecurityCenterSystemIdHash, string? WindowsSIDHash,
        string? MachineNameHash, string? SecurityCenterValidationKey);

    public record GetRefreshedTokenRequest(string? RefreshToken);

    public static void Map(WebApplication app, OnlineState state)
    {
        app.MapPost("api/v1/Authentication/Token", async (HttpRequest request) =>
        {
            var body = await request.ReadFromJsonAsync<GetTokenRequest>(OnlineState.Json);
            if (body == null)
                return Results.BadRequest("A token request is required.");

            var identity = new JsonObject
            {
                ["systemid"] = body.SecurityCenterSystemId ?? "",
                ["systemidhash"] = body.SecurityCenterSystemIdHash ?? "",
                ["windowssidhash"] = body.WindowsSIDHash ?? "",
                ["machinenamehash"] = body.MachineNameHash ?? "",
            };
            if (!string.IsNullOrEmpty(body.SecurityCenterValidationKey))
                identity["validationkey"] = body.SecurityCenterValidationKey;
            return TokenResult(state, identity);
        });

        app.MapPost("api/v1/Authentication/RefreshToken", async (HttpRequest request) =>
        {
            if (state.RefreshStatus != 0)
                return Results.Text($"Stand-in refresh status {state.RefreshStatus}", statusCode: state.RefreshStatus);
            var body = await request.ReadFromJsonAsync<GetRefreshedTokenRequest>(OnlineState.Json);
            if (string.IsNullOrEmpty(body?.RefreshToken) || !state.RefreshTokens.TryRemove(body.RefreshToken, out var identity))
                return Results.BadRequest("Unknown refresh token.");
            return TokenResult(state, identity);
        });
    }

    private static IResult TokenResult(OnlineState state, JsonObject identity)
    {
        var (accessToken, refreshToken) = state.IssueToken(identity);
        return Results.Json(new { AccessToken = accessToken, RefreshToken = refreshToken }, OnlineState.Json);
    }
}
