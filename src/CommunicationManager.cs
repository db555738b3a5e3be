/*
 * Connects the client to the map server over two channels: a Refit REST client for requests, and a
 * SignalR hub connection whose handlers apply server pushes directly to the shared Session. The
 * constructor reads the server root from the SLEDGEMAPPER_SERVER environment variable and restores
 * any cached login. It then builds both clients, which read the same stored authentication
 * response for their token. Local edits go through Enqueue, which wraps each REST call in an
 * endless retry and hands it to a ChannelsQueue instead of awaiting it. Lookups and login use a
 * bounded retry, and a successful login is written to the token cache that CheckLogin reads back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Polly;
using Polly.Retry;
using Refit;
using Sentry;
using Sledgemapper.Messages;
using Sledgemapper.Shared.Entities;
using TinyMessenger;

namespace Sledgemapper
{
    public class CommunicationManager
    {
        /// <summary>
        /// Receives the deferred REST calls built by Enqueue, and is given the messenger hub at
        /// construction.
        /// </summary>
        private readonly ChannelsQueue _queue;
        /// <summary>
        /// Handles request timeouts (408) from Refit and any HttpRequestException. RetryAsync(3)
        /// allows three retries after the first try, so four attempts at most, before the last
        /// exception reaches the caller.
        /// </summary>
        private readonly AsyncRetryPolicy _retryPolicy;
        public readonly Session SessionData;
        /// <summary>
        /// Set by CheckLogin from the cache or by Login. GetToken reads it for REST calls and the
        /// hub's token provider reads it too, so both channels use whichever login was stored last.
        /// </summary>
        private AuthenticateResponse _authenticateResponse;

        public TinyMessengerHub Messenger { get; }
        public IMapApi Api { get; }
        public HubConnection Connection { get; }


        public CommunicationManager(Session sessionData, TinyMessengerHub messenger)
        {
            Messenger = messenger;
            _queue = new ChannelsQueue(Messenger);
            // Without the variable a built-in default root is used, and the same root serves both
            // the hub path and the REST base address.
            var root = new ConfigurationBuilder().AddEnvironmentVariables("SLEDGEMAPPER_").Build()["SERVER"] ?? "http://mapserver.example:5001";
            // Runs after Messenger is assigned because a successful restore publishes
            // LoginSuccesfulMessage through it. It also runs before the clients are built, so
            // their first use can carry the restored token.
            CheckLogin();
            _retryPolicy = Policy
              .Handle<ApiException>(ex => ex.StatusCode == HttpStatusCode.RequestTimeout)
              .Or<HttpRequestException>()
              .RetryAsync(3);
            SessionData = sessionData;


            Connection = new HubConnectionBuilder()
              .WithAutomaticReconnect()
              .WithUrl(root + "/SledgemapperHub", options =>
              {
                  // The provider is a lambda, so the token is read each time the hub asks for it
                  // rather than captured here.
                  options.AccessTokenProvider = () => Task.FromResult(_authenticateResponse.Token);
              })
              .Build();

            // GetToken yields an empty string rather than null when no login is stored.
            Api = RestService.For<IMapApi>(
              new HttpClient(new AuthenticatedHttpClientHandler(GetToken))
              {
                  BaseAddress = new Uri(root)
              });
            // Replaces the map, wall, overlay, note, line and room collections with the pushed
            // session's; players and pings are left as they are.
            Connection.On<Session>("UpdateMap", map =>
            {
                SessionData.Map = map.Map;
                SessionData.Walls = map.Walls;
                SessionData.Overlays = map.Overlays;
                SessionData.Notes = map.Notes;
                SessionData.Lines = map.Lines;
                SessionData.Rooms = map.Rooms;
            });
            // An existing player only has its position updated, while an unknown user id is added
            // as sent, color included.
            Connection.On<Player>("PlayerUpdate", (player) =>
            {
                var match = SessionData.Players.FirstOrDefault(m => m.UserId == player.UserId);
                if (match != null)
                {
                    match.Position = player.Position;
                }
                else
                {
                    SessionData.Players.Add(player);
                }
            });
            Connection.On<Tile>("DeleteTile", (tile) =>
            {
                // Entities are keyed by their ToString() value, so the deleted entity only needs
                // to produce the same key as the stored one; a missing key is ignored.
                SessionData.Map.Remove(tile.ToString(), out _);
            });
            Connection.On<Wall>("DeleteWall", (wall) =>
            {
                SessionData.Walls.Remove(wall.ToString(), out _);
            });
            Connection.On<Note>("DeleteNote", (note) =>
            {
                SessionData.Notes.Remove(note.ToString(), out _);
            });
            Connection.On<Overlay>("DeleteOverlay", (overlay) =>
            {
                SessionData.Overlays.Remove(overlay.ToString(), out _);
            });

            Connection.On<Tile>("NewTile", (tile) =>
            {
                // Removing first makes TryAdd replace an entity already stored under the same key.
                // TryAdd alone would keep the old one.
                SessionData.Map.Remove(tile.ToString(), out _);
                SessionData.Map.TryAdd(tile.ToString(), tile);
            });
            Connection.On<Room>("NewRoom", (room) =>
            {
                SessionData.Rooms.Remove(room.ToString(), out _);

                SessionData.Rooms.TryAdd(room.ToString(), room);
            });
            Connection.On<Line>("NewLine", (line) =>
            {
                SessionData.Lines.Remove(line.ToString(), out _);
                SessionData.Lines.TryAdd(line.ToString(), line);
            });
            // The server asks clients to re-announce themselves. This client sends its map name,
            // map id and selected tile only when a map name is set.
            Connection.On("RefreshPlayers", () =>
            {
                if (!string.IsNullOrWhiteSpace(State.Instance.MapName))
                    Connection?.SendAsync("UpdatePosition", State.Instance.MapName, State.Instance.MapId,
                      State.Instance.SelectedTile);
            });
            Connection.On<Player>("RemovePlayer", (player) =>
            {
                // Removal matches by user id rather than by object identity, since the pushed
                // player is a separate instance.
                var match = SessionData.Players.FirstOrDefault(m => m.UserId == player.UserId);
                if (match != null)
                {
                    SessionData.Players.Remove(match);
                }
            });
            Connection.On<Wall>("NewWall", (wall) =>
            {
                SessionData.Walls.Remove(wall.ToString(), out _);
                SessionData.Walls.TryAdd(wall.ToString(), wall);
            });
            Connection.On<Overlay>("NewOverlay", (overlay) =>
            {
                SessionData.Overlays.Remove(overlay.ToString(), out _);
                SessionData.Overlays.TryAdd(overlay.ToString(), overlay);
            });
            Connection.On<Note>("NewNote", (note) =>
            {
                // AddOrUpdate does in one call what the other New handlers do with Remove followed
                // by TryAdd.
                SessionData.Notes.AddOrUpdate(note.ToString(), note, (key, oldnote) => note);
            });
            Connection.On<Player>("NewPlayer", (player) =>
            {
                // Unlike PlayerUpdate, a known player here also takes the pushed color.
                var match = SessionData.Players.FirstOrDefault(m => m.UserId == player.UserId);
                if (match == null)
                {
                    SessionData.Players.Add(player);
                }
                else
                {
                    match.Color = player.Color;
                    match.Position = player.Position;
                }
            });
            Connection.On<Ping>("Ping", (ping) =>
            {
                // A fresh Guid key means every ping is kept as a separate entry, even two at the
                // same tile.
                SessionData.Pings.TryAdd(Guid.NewGuid(), ping);
            });
        }


        /// <summary>
        /// Turns a local edit into a deferred REST call: the action picks create or delete and the
        /// entity's runtime type picks the endpoint. Add covers tiles, overlays, walls, notes,
        /// rooms and lines, while Delete covers only tiles, overlays, walls and notes; any other
        /// pairing enqueues nothing. The method returns once the call is queued, without awaiting
        /// the server.
        /// </summary>
        public void Enqueue(BaseMapEntity entity, TileAction action)
        {
            switch (action)
            {
                case TileAction.Add:
                    switch (entity)
                    {
                        case Tile tile:
                            // Campaign and map ids are read from State.Instance when the queued
                            // call runs, not when it is enqueued, so a map switch in between sends
                            // the edit to the new map.
                            _queue.Enqueue(async () => await Execute(async () => await Api.NewTile(tile, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                        case Overlay overlay:
                            _queue.Enqueue(async () => await Execute(async () => await Api.NewOverlay(overlay, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                        case Wall wall:
                            _queue.Enqueue(async () => await Execute(async () => await Api.NewWall(wall, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                        case Note note:
                            _queue.Enqueue(async () => await Execute(async () => await Api.NewNote(note, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                        case Room room:
                            _queue.Enqueue(async () => await Execute(async () => await Api.NewRoom(room, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                        case Line line:
                            _queue.Enqueue(async () => await Execute(async () => await Api.NewLine(line, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                    }
                    break;
                case TileAction.Delete:
                    switch (entity)
                    {
                        case Tile tile:
                            _queue.Enqueue(async () => await Execute(async () => await Api.DeleteTile(tile, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                        case Overlay overlay:
                            _queue.Enqueue(async () => await Execute(async () => await Api.DeleteOverlay(overlay, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                        case Wall wall:
                            _queue.Enqueue(async () => await Execute(async () => await Api.DeleteWall(wall, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                        case Note note:
                            _queue.Enqueue(async () => await Execute(async () => await Api.DeleteNote(note, State.Instance.CampaignId, State.Instance.MapId)
                              .ConfigureAwait(false)));
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Unlike _retryPolicy, this retries without limit on timeouts and HttpRequestException, so
        /// a queued edit keeps trying until the server accepts it. Any other exception ends the
        /// attempt and propagates to whatever runs the queued call.
        /// </summary>
        private async Task Execute(Func<Task> call)
        {
            await Policy
              .Handle<ApiException>(ex => ex.StatusCode == HttpStatusCode.RequestTimeout)
              .Or<HttpRequestException>()
              .RetryForeverAsync()
              .ExecuteAsync(async () =>
              {
                  await call.Invoke().ConfigureAwait(false);
              }).ConfigureAwait(false);
        }

        private Task<string> GetToken()
        {
            return Task.FromResult(_authenticateResponse?.Token ?? "");
        }

        /// <summary>
        /// Returns null instead of throwing once the bounded retries fail or another error occurs.
        /// The exception goes to Sentry and an ErrorMessage is published, so callers must check for
        /// null; GetMaps and GetPlayers follow the same pattern.
        /// </summary>
        public async Task<List<Campaign>> GetCampaigns()
        {
            try
            {
                var campaigns = await _retryPolicy.ExecuteAsync(Api.GetCampaigns);
                return campaigns;
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                Messenger.Publish(new ErrorMessage(this, "Error loading campaigns"));
            }
            return null;
        }
        public async Task<List<Session>> GetMaps(Guid campaignId)
        {
            try
            {
                var maps = await _retryPolicy.ExecuteAsync(() => Api.GetMaps(campaignId));
                return maps;
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                Messenger.Publish(new ErrorMessage(this, "Error loading maps"));
            }
            return null;
        }
        public async Task<List<Player>> GetPlayers(Guid campaignId)
        {
            try
            {
                var players = await _retryPolicy.ExecuteAsync(() => Api.GetPlayers(campaignId));
                return players;
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                Messenger.Publish(new ErrorMessage(this, "Error loading players"));
            }
            return null;
        }

        /// <summary>
        /// Uses the same bounded retry as _retryPolicy but has no catch, so a failed login throws
        /// to the caller and leaves the stored response unchanged.
        /// </summary>
        public async Task<AuthenticateResponse> Login(AuthenticateModel authenticateModel)
        {
            var loginResponse = await Policy
              .Handle<ApiException>(ex => ex.StatusCode == HttpStatusCode.RequestTimeout)
              .Or<HttpRequestException>()
              .RetryAsync(3)
              .ExecuteAsync(async () => { return await Api.Authenticate(authenticateModel); }).ConfigureAwait(false);


            _authenticateResponse = loginResponse;
            // Persists the response as UTF-8 JSON, the format CheckLogin deserializes on a later
            // start.
            Program.helper.SaveUnencryptedTokenCache(JsonSerializer.SerializeToUtf8Bytes(_authenticateResponse));
            return _authenticateResponse;
        }

        internal async Task Ping(Tile location)
        {
            // When the hub is not connected, the ping is dropped without error.
            if (Connection?.State == HubConnectionState.Connected)
            {
                await Connection.InvokeAsync("Ping", SessionData.SessionId, location);
            }
        }

        public async Task<IMapApi.AuthResult> Register(RegisterModel registerModel)
        {
            // No retry and no catch, so any failure propagates to the caller.
            var registerResponse = await Api.Register(registerModel).ConfigureAwait(false);
            return registerResponse;
        }

        /// <summary>
        /// Restores a login saved by Login. A null or empty cache does nothing, and an exception
        /// while reading it is swallowed, so no login message is published.
        /// </summary>
        public void CheckLogin()
        {
            var unencrypted_cache = Program.helper.LoadUnencryptedTokenCache();
            if (unencrypted_cache != null && unencrypted_cache.Any())
            {
                try
                {
                    _authenticateResponse = JsonSerializer.Deserialize<AuthenticateResponse>(Encoding.UTF8.GetString(unencrypted_cache));
                    Messenger.Publish(new LoginSuccesfulMessage(this)
                    {
                        UserName = _authenticateResponse.Username,
                        Initials = _authenticateResponse.Initials
                    });
                }
                catch
                {
                }
            }
        }
    }
}
