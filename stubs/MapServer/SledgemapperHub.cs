// A stand-in for the map server's SignalR hub at /SledgemapperHub: players joining a map, their
// positions and pings, sent to the map's group (named by the map's id).
using Microsoft.AspNetCore.SignalR;
using Sledgemapper.Shared.Entities;
using PingMessage = Sledgemapper.Shared.Entities.Ping;

namespace MapServer;

public class SledgemapperHub(MapStore store) : Hub
{
    public async Task<bool> JoinSession(Guid mapId)
    {
        if (store.MapOf(mapId, Context.User) is not { } map) return false;
        await LeaveCurrentMap();
        var (player, others) = store.Join(Context.ConnectionId, map, store.UserOf(Context.User));
        await Groups.AddToGroupAsync(Context.ConnectionId, mapId.ToString());
        foreach (var other in others)
            await Clients.Caller.SendAsync("NewPlayer", other);
        await Clients.Group(mapId.ToString()).SendAsync("NewPlayer", player);
        return true;
    }

    public async Task UpdatePosition(string mapName, Guid mapId, Tile tile)
    {
        if (store.Move(Context.ConnectionId, mapId, tile) is { } player)
            await Clients.Group(mapId.ToString()).SendAsync("PlayerUpdate", player);
    }

    public async Task Ping(Guid mapId, Tile tile)
    {
        if (tile != null && store.PlayerOf(Context.ConnectionId, mapId) is { } player)
            await Clients.Group(mapId.ToString()).SendAsync("Ping", new PingMessage { X = tile.X, Y = tile.Y, Player = player });
    }

    public override async Task OnDisconnectedAsync(Exception exception)
    {
        await LeaveCurrentMap();
        await base.OnDisconnectedAsync(exception);
    }

    private async Task LeaveCurrentMap()
    {
        var (mapId, removed) = store.Leave(Context.ConnectionId);
        if (mapId == Guid.Empty) return;
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, mapId.ToString());
        if (removed != null)
            await Clients.Group(mapId.ToString()).SendAsync("RemovePlayer", removed);
    }
}
