// A stand-in for the map server the client talks to (the real one is not part of this code):
// builds the in-memory app with the REST routes of src/IMapApi.cs and the SignalR hub.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Xml.Linq;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;
using Sledgemapper.Shared.Entities;

namespace MapServer;

public static class ServerApp
{
    /// <summary>The whole app; a test can start it on http://127.0.0.1:0 and read the bound address.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ApplicationName = typeof(ServerApp).Assembly.GetName().Name });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning).AddFilter("MapServer", LogLevel.Warning)
            .AddFilter("Microsoft.AspNetCore.DataProtection", LogLevel.Error); // its keys are only in memory here
        builder.Services.Configure<KeyManagementOptions>(o => o.XmlRepository = new MemoryXmlRepository());
        builder.Services.AddSingleton<MapStore>();
        builder.Services.AddAuthentication(TokenAuthHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, TokenAuthHandler>(TokenAuthHandler.SchemeName, null);
        builder.Services.AddAuthorization();
        builder.Services.AddSignalR();

        var app = builder.Build();
        app.UseAuthentication();
        app.UseAuthorization();

        app.MapPost("/users/register", (RegisterModel model, MapStore store) =>
        {
            var name = string.IsNullOrWhiteSpace(model.Email) ? model.Username : model.Email;
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrEmpty(model.Password))
                return Results.Ok(new { Result = false, Errors = new[] { "E-mail and password are required" } });
            return store.Register(model) != null
                ? Results.Ok(new { Result = true, Errors = Array.Empty<string>() })
                : Results.Ok(new { Result = false, Errors = new[] { $"The e-mail {name.Trim()} is already taken" } });
        });

        app.MapPost("/users/authenticate", (AuthenticateModel model, MapStore store) =>
        {
            var (user, token) = store.Authenticate(model);
            return user == null
                ? Results.Text("Username or password is incorrect", statusCode: 400)
                : Results.Ok(new AuthenticateResponse { Id = user.Id.ToString(), Username = user.Username, Initials = user.Initials, Token = token });
        });

        var api = app.MapGroup("").RequireAuthorization();
        var noCampaign = Results.Text("Campaign not found", statusCode: 404);
        var noMap = Results.Text("Map not found", statusCode: 404);

        api.MapPost("/campaigns/{campaignName}", (string campaignName, ClaimsPrincipal me, MapStore store) =>
        {
            var campaign = store.CreateCampaign(me, campaignName);
            return Results.Ok(new Campaign { Id = campaign.Id, Name = campaign.Name });
        });
        api.MapGet("/campaigns", (ClaimsPrincipal me, MapStore store) => store.Campaigns(me));
        api.MapGet("/campaigns/{id:guid}/players", (Guid id, ClaimsPrincipal me, MapStore store) =>
            store.Member(id, me) is { } campaign ? Results.Ok(store.Players(campaign)) : noCampaign);
        api.MapPost("/campaigns/{id:guid}/players/{email}", (Guid id, string email, ClaimsPrincipal me, MapStore store) =>
        {
            if (store.Member(id, me) is not { } campaign) return noCampaign;
            return store.Invite(campaign, email) ? Results.Ok() : Results.Text($"No user with the e-mail {email}", statusCode: 404);
        });

        api.MapPost("/campaigns/{id:guid}/maps/{sessionName}", (Guid id, string sessionName, ClaimsPrincipal me, MapStore store) =>
            store.Member(id, me) is { } campaign ? Results.Ok(store.CreateMap(campaign, sessionName).SessionId) : noCampaign);
        api.MapGet("/campaigns/{id:guid}/maps", (Guid id, ClaimsPrincipal me, MapStore store) =>
            store.Member(id, me) is { } campaign
                ? Results.Ok(campaign.Maps.Values.Select(m => new Session { SessionName = m.SessionName, SessionId = m.SessionId }).ToList())
                : noCampaign);
        api.MapGet("/campaigns/{id:guid}/maps/{mapId:guid}", (Guid id, Guid mapId, ClaimsPrincipal me, MapStore store) =>
            store.MapOf(mapId, me, id) is { } map ? Results.Ok(map) : noMap);

        api.MapPost("/maps/{mapId:guid}/snapshot", async (Guid mapId, Session session, ClaimsPrincipal me, MapStore store, IHubContext<SledgemapperHub> hub) =>
        {
            if (store.MapOf(mapId, me) is not { } map) return noMap;
            map.Map = session.Map ?? new();
            map.Walls = session.Walls ?? new();
            map.Overlays = session.Overlays ?? new();
            map.Notes = session.Notes ?? new();
            map.Lines = session.Lines ?? new();
            map.Rooms = session.Rooms ?? new();
            await hub.Clients.Group(mapId.ToString()).SendAsync("UpdateMap", map);
            return Results.Ok();
        });

        MapEntity<Tile>(api, "Tile", s => s.Map, true, noMap);
        MapEntity<Wall>(api, "Wall", s => s.Walls, true, noMap);
        MapEntity<Overlay>(api, "Overlay", s => s.Overlays, true, noMap);
        MapEntity<Note>(api, "Note", s => s.Notes, true, noMap);
        MapEntity<Line>(api, "Line", s => s.Lines, false, noMap);
        MapEntity<Room>(api, "Room", s => s.Rooms, false, noMap);

        app.MapHub<SledgemapperHub>("/SledgemapperHub").RequireAuthorization();
        return app;
    }

    /// <summary>POST (and DELETE if deletable) /campaigns/{campaignId}/maps/{mapId}/{name}: stores or removes
    /// the entity under its ToString key and sends "New{name}" or "Delete{name}" to the map's group.</summary>
    private static void MapEntity<T>(RouteGroupBuilder api, string name, Func<Session, ConcurrentDictionary<string, T>> entities, bool deletable, IResult noMap)
        where T : BaseMapEntity
    {
        var route = "/campaigns/{campaignId:guid}/maps/{mapId:guid}/" + name.ToLowerInvariant();
        Delegate Handler(bool add) => async (Guid campaignId, Guid mapId, [FromBody] T entity, ClaimsPrincipal me, MapStore store, IHubContext<SledgemapperHub> hub) =>
        {
            if (store.MapOf(mapId, me, campaignId) is not { } map) return noMap;
            if (add) entities(map)[entity.ToString()] = entity;
            else entities(map).TryRemove(entity.ToString(), out _);
            await hub.Clients.Group(mapId.ToString()).SendAsync((add ? "New" : "Delete") + name, entity);
            return Results.Ok();
        };
        api.MapPost(route, Handler(true));
        if (deletable) api.MapDelete(route, Handler(false));
    }
}

/// <summary>Accepts the token from "Authorization: Bearer token" or, for the hub, from ?access_token=token.</summary>
public class TokenAuthHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, MapStore store)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Token";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string header = Request.Headers.Authorization;
        var token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            ? header[7..].Trim()
            : Request.Query["access_token"].ToString();
        if (store.UserByToken(token) is not { } user) return Task.FromResult(AuthenticateResult.NoResult());
        var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user.Username), new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()) }, SchemeName);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
    }
}

/// <summary>Keeps the data protection keys (which authentication brings in) in memory, so nothing is written to disk.</summary>
public class MemoryXmlRepository : IXmlRepository
{
    private readonly List<XElement> _elements = new();

    public IReadOnlyCollection<XElement> GetAllElements() { lock (_elements) return _elements.ToList(); }

    public void StoreElement(XElement element, string friendlyName) { lock (_elements) _elements.Add(element); }
}
