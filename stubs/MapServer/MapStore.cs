// A stand-in for the map server's storage: users, campaigns, maps and the players in them, all
// held in memory only (nothing is persisted). One lock guards memberships and players. Tokens are
// signed rather than stored, so a client's token still opens the hub after a server restart.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Sledgemapper.Shared.Entities;

namespace MapServer;

public class User
{
    public Guid Id { get; init; }
    public string Username { get; init; }
    public string Initials { get; init; }
    public string Salt { get; init; }
    public string PasswordHash { get; init; }
}

public class CampaignData
{
    public Guid Id { get; init; }
    public string Name { get; init; }
    /// <summary>The owner first, then the invited users; guarded by the store's lock.</summary>
    public List<User> Members { get; } = new();
    public ConcurrentDictionary<Guid, Session> Maps { get; } = new();
}

public class MapStore
{
    private static readonly string[] Palette = { "#e6194b", "#3cb44b", "#4363d8", "#f58231", "#911eb4", "#42d4f4", "#f032e6", "#9a6324" };
    private readonly object _gate = new();
    private readonly ConcurrentDictionary<string, User> _users = new(StringComparer.OrdinalIgnoreCase);
    private readonly byte[] _tokenKey;
    private readonly ConcurrentDictionary<Guid, CampaignData> _campaigns = new();
    private readonly ConcurrentDictionary<Guid, CampaignData> _campaignOfMap = new();
    private readonly Dictionary<string, (Guid MapId, Guid UserId)> _connections = new();
    private readonly Dictionary<(Guid MapId, Guid UserId), Tile> _lastPositions = new();

    public MapStore(IConfiguration configuration)
    {
        _tokenKey = Encoding.UTF8.GetBytes(configuration["TokenKey"] ?? "map server stand-in");
    }

    /// <summary>Adds the account; null when its e-mail is already taken.</summary>
    public User Register(RegisterModel model)
    {
        var name = string.IsNullOrWhiteSpace(model.Email) ? model.Username : model.Email;
        var initials = string.IsNullOrWhiteSpace(model.Initials)
            ? $"{model.FirstName?.FirstOrDefault()}{model.LastName?.FirstOrDefault()}".ToUpperInvariant()
            : model.Initials;
        var salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        var user = new User { Id = Guid.NewGuid(), Username = name.Trim(), Initials = initials, Salt = salt, PasswordHash = Hash(salt, model.Password) };
        return _users.TryAdd(user.Username, user) ? user : null;
    }

    /// <summary>A new token for the user when the password is right, else null.</summary>
    public (User User, string Token) Authenticate(AuthenticateModel model)
    {
        var name = (string.IsNullOrWhiteSpace(model.Username) ? model.Email : model.Username)?.Trim() ?? "";
        if (!_users.TryGetValue(name, out var user) || user.PasswordHash != Hash(user.Salt, model.Password ?? ""))
            return (null, null);
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user.Id}|{user.Initials}|{user.Username}"));
        return (user, $"{payload}.{Sign(payload)}");
    }

    /// <summary>The user a token was signed for (Id, Initials, Username), or null for a bad token.</summary>
    public User UserByToken(string token)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 2 } || parts[1] != Sign(parts[0])) return null;
        var fields = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0])).Split('|', 3);
        return new User { Id = Guid.Parse(fields[0]), Initials = fields[1], Username = fields[2] };
    }

    private string Sign(string payload) => Convert.ToHexString(HMACSHA256.HashData(_tokenKey, Encoding.UTF8.GetBytes(payload)));

    public User UserOf(ClaimsPrincipal principal) =>
        principal?.Identity?.Name is { } name && _users.TryGetValue(name, out var user) ? user : null;

    public CampaignData CreateCampaign(ClaimsPrincipal owner, string name)
    {
        var campaign = new CampaignData { Id = Guid.NewGuid(), Name = name };
        campaign.Members.Add(UserOf(owner));
        _campaigns[campaign.Id] = campaign;
        return campaign;
    }

    public List<Campaign> Campaigns(ClaimsPrincipal principal)
    {
        var user = UserOf(principal);
        lock (_gate)
            return _campaigns.Values.Where(c => c.Members.Contains(user)).Select(c => new Campaign { Id = c.Id, Name = c.Name }).ToList();
    }

    /// <summary>The campaign when it exists and the caller is one of its members, else null.</summary>
    public CampaignData Member(Guid campaignId, ClaimsPrincipal principal)
    {
        var user = UserOf(principal);
        lock (_gate)
            return _campaigns.TryGetValue(campaignId, out var campaign) && campaign.Members.Contains(user) ? campaign : null;
    }

    public List<Player> Players(CampaignData campaign)
    {
        lock (_gate)
            return campaign.Members.Select((u, i) => new Player { UserId = u.Id, UserName = u.Username, Initials = u.Initials, Color = Palette[i % Palette.Length] }).ToList();
    }

    /// <summary>Adds the registered user with that e-mail; false when there is none.</summary>
    public bool Invite(CampaignData campaign, string email)
    {
        if (!_users.TryGetValue(email.Trim(), out var user)) return false;
        lock (_gate)
            if (!campaign.Members.Contains(user)) campaign.Members.Add(user);
        return true;
    }

    public Session CreateMap(CampaignData campaign, string name)
    {
        var map = new Session { SessionName = name, SessionId = Guid.NewGuid() };
        campaign.Maps[map.SessionId] = map;
        _campaignOfMap[map.SessionId] = campaign;
        return map;
    }

    /// <summary>The map when it exists (in that campaign, if given) and the caller is a member of its campaign.</summary>
    public Session MapOf(Guid mapId, ClaimsPrincipal principal, Guid? campaignId = null)
    {
        if (!_campaignOfMap.TryGetValue(mapId, out var campaign) || (campaignId != null && campaignId != campaign.Id)) return null;
        return Member(campaign.Id, principal) != null && campaign.Maps.TryGetValue(mapId, out var map) ? map : null;
    }

    /// <summary>Puts the connection's user in the map; returns its player and the players already there.</summary>
    public (Player Player, List<Player> Others) Join(string connectionId, Session map, User user)
    {
        lock (_gate)
        {
            _connections[connectionId] = (map.SessionId, user.Id);
            var player = map.Players.FirstOrDefault(p => p.UserId == user.Id);
            if (player == null)
            {
                var color = Palette.FirstOrDefault(c => map.Players.All(p => p.Color != c));
                while (color == null || map.Players.Any(p => p.Color == color))
                    color = $"#{Random.Shared.Next(0x1000000):x6}";
                var last = _lastPositions.GetValueOrDefault((map.SessionId, user.Id));
                player = new Player { UserId = user.Id, UserName = user.Username, Initials = user.Initials, Color = color, Position = last ?? new Tile { X = 0, Y = 0 } };
                // The list is replaced, never changed in place, so it can be serialized while players come and go.
                map.Players = map.Players.Append(player).ToList();
            }
            return (player, map.Players.Where(p => p != player).ToList());
        }
    }

    /// <summary>Takes the connection out of its map; the player goes too unless another connection of that user is there.</summary>
    public (Guid MapId, Player Removed) Leave(string connectionId)
    {
        lock (_gate)
        {
            if (!_connections.Remove(connectionId, out var entry)) return (Guid.Empty, null);
            if (_connections.ContainsValue(entry) || !_campaignOfMap.TryGetValue(entry.MapId, out var campaign)
                || !campaign.Maps.TryGetValue(entry.MapId, out var map)) return (entry.MapId, null);
            var player = map.Players.FirstOrDefault(p => p.UserId == entry.UserId);
            map.Players = map.Players.Where(p => p != player).ToList();
            return (entry.MapId, player);
        }
    }

    /// <summary>The connection's player in that map, or null when it has not joined it.</summary>
    public Player PlayerOf(string connectionId, Guid mapId)
    {
        lock (_gate)
        {
            if (!_connections.TryGetValue(connectionId, out var entry) || entry.MapId != mapId
                || !_campaignOfMap.TryGetValue(mapId, out var campaign) || !campaign.Maps.TryGetValue(mapId, out var map)) return null;
            return map.Players.FirstOrDefault(p => p.UserId == entry.UserId);
        }
    }

    public Player Move(string connectionId, Guid mapId, Tile tile)
    {
        lock (_gate)
        {
            var player = PlayerOf(connectionId, mapId);
            if (player == null || tile == null) return null;
            player.Position = new Tile { X = tile.X, Y = tile.Y };
            _lastPositions[(mapId, player.UserId)] = player.Position;
            return player;
        }
    }

    private static string Hash(string salt, string password) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));
}
