/*
 * Runs the client's CommunicationManager against the MapServer app that ServerFixture starts once
 * per test class on a free local port. NewClient writes that address into SLEDGEMAPPER_SERVER
 * before building each manager and keeps the manager so its SignalR connection is disposed after
 * the test. The app's store lives as long as the fixture, so every test registers fresh accounts
 * with GUID e-mails and finds campaigns by names of its own. The live test joins two clients to a
 * map's hub group and uses Eventually to wait for what one client sends to reach the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Refit;
using Sledgemapper.Messages;
using Sledgemapper.Shared.Entities;
using TinyMessenger;
using Xunit;

namespace Sledgemapper.Tests
{
    /// <summary>The stand-in map server, started once for the class on a free port of 127.0.0.1.</summary>
    public class ServerFixture : IAsyncLifetime
    {
        public WebApplication App { get; private set; }
        public string Address { get; private set; }

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port; once StartAsync returns, App.Urls holds the
            // address actually bound, which Address keeps for the clients.
            App = MapServer.ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
            await App.StartAsync();
            Address = App.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }

    /// <summary>
    /// The server jobs through CommunicationManager, built as the game builds it.
    /// </summary>
    public class ServerTests : IClassFixture<ServerFixture>, IAsyncLifetime
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// Managers made by NewClient; DisposeAsync closes their hub connections after each test.
        /// </summary>
        private readonly List<CommunicationManager> _clients = new();

        public ServerTests(ServerFixture server) => _server = server;

        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            foreach (var client in _clients)
                await client.Connection.DisposeAsync();
        }

        private CommunicationManager NewClient(TinyMessengerHub messenger = null)
        {
            // Set on every call, which also replaces the unreachable address that the server-down
            // test writes into the same process-wide variable.
            Environment.SetEnvironmentVariable("SLEDGEMAPPER_SERVER", _server.Address);
            var client = new CommunicationManager(new Session(), messenger ?? new TinyMessengerHub());
            _clients.Add(client);
            return client;
        }

        /// <summary>
        /// Username and Email are the same string; the register route takes Email when it is not
        /// blank and Username otherwise, so either way the account is named by the e-mail.
        /// </summary>
        private static RegisterModel Account(string email) =>
            new RegisterModel { Username = email, Email = email, Password = "secret", FirstName = "Ada", LastName = "Lovelace", Initials = "AL" };

        /// <summary>A new account, registered and logged in as the login window does.</summary>
        private async Task<(CommunicationManager Client, string Email)> LoggedInUser()
        {
            // Format N gives 32 hex digits without hyphens, so each test gets an address that no
            // other test has registered in the shared store.
            var email = $"{Guid.NewGuid():N}@example.org";
            var client = NewClient();
            Assert.True((await client.Register(Account(email))).Result);
            await client.Login(new AuthenticateModel { Username = email, Email = email, Password = "secret" });
            return (client, email);
        }

        private static async Task<Guid> NewCampaign(CommunicationManager client, string name)
        {
            // The result of NewCampaign is not used; the id is found by name, and Single fails if
            // this user has no campaign or two campaigns of that name.
            await client.Api.NewCampaign(name);
            return (await client.GetCampaigns()).Single(c => c.Name == name).Id;
        }

        private static void OpenInState(Guid campaignId, Guid mapId)
        {
            // The setters are internal; the campaign and map lists set them when a row is picked.
            typeof(State).GetProperty(nameof(State.CampaignId)).SetValue(State.Instance, campaignId);
            typeof(State).GetProperty(nameof(State.MapId)).SetValue(State.Instance, mapId);
        }

        private static async Task Eventually(Func<bool> condition)
        {
            // Polls up to 100 times, 50 ms apart, so about 5 seconds; the last check is asserted
            // so that a timeout fails the test instead of passing quietly.
            for (var i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task RegisterLogin_TakenAccountAndWrongPasswordFail_LoginRemembered()
        {
            TestEnv.Init();
            var email = $"{Guid.NewGuid():N}@example.org";
            var client = NewClient();
            Assert.True((await client.Register(Account(email))).Result);
            // The same e-mail again: Result is false and Errors holds the server's reason.
            var again = await client.Register(Account(email));
            Assert.False(again.Result);
            Assert.NotEmpty(again.Errors);

            // The server answers a wrong password with status 400, which Refit turns into an
            // ApiException.
            await Assert.ThrowsAsync<ApiException>(() => client.Login(new AuthenticateModel { Username = email, Password = "wrong" }));
            var auth = await client.Login(new AuthenticateModel { Username = email, Email = email, Password = "secret" });
            Assert.Equal("AL", auth.Initials);
            Assert.False(string.IsNullOrEmpty(auth.Token));

            var messenger = new TinyMessengerHub();
            LoginSuccesfulMessage remembered = null;
            // The subscription comes before NewClient and the assertion right after it, so the
            // message is expected from the constructor itself, carrying the initials of the login
            // above.
            messenger.Subscribe<LoginSuccesfulMessage>(m => remembered = m);
            NewClient(messenger);
            Assert.Equal("AL", remembered?.Initials);
        }

        [Fact]
        public async Task CampaignsPlayersMaps_InvitedUserSeesCampaign_MapListedAndOpened()
        {
            TestEnv.Init();
            var (owner, ownerEmail) = await LoggedInUser();
            var (guest, guestEmail) = await LoggedInUser();
            var campaignId = await NewCampaign(owner, "Keep");

            await owner.Api.InvitePlayer(campaignId.ToString(), guestEmail);
            var players = (await owner.GetPlayers(campaignId)).Select(p => p.UserName);
            // Compared sorted, so the order the server lists players in does not matter; UserName
            // is the e-mail because Account sets Username to it.
            Assert.Equal(new[] { ownerEmail, guestEmail }.OrderBy(n => n), players.OrderBy(n => n));
            Assert.Contains(await guest.GetCampaigns(), c => c.Id == campaignId && c.Name == "Keep");

            // NewSession returns the id of the new map, which the guest must then find in the list
            // and open.
            var mapId = await owner.Api.NewSession(campaignId, "Cellar");
            var listed = Assert.Single(await guest.GetMaps(campaignId));
            Assert.Equal(("Cellar", mapId), (listed.SessionName, listed.SessionId));
            Assert.Equal(mapId, (await guest.Api.GetMap(campaignId, mapId)).SessionId);
        }

        [Fact]
        public async Task LiveEditing_WallAddAndDeleteAndPingReachOtherClient()
        {
            TestEnv.Init();
            var (a, _) = await LoggedInUser();
            var (b, bEmail) = await LoggedInUser();
            var campaignId = await NewCampaign(a, "Live");
            await a.Api.InvitePlayer(campaignId.ToString(), bEmail);
            var mapId = await a.Api.NewSession(campaignId, "Hall");
            // Both clients share the one State, so setting the campaign and map there once covers
            // both.
            OpenInState(campaignId, mapId);
            foreach (var client in new[] { a, b })
            {
                // As MainWidget does when a map is opened.
                client.SessionData.SessionId = mapId;
                // Each local add or delete on the session is handed to Enqueue, which is how an
                // edit leaves the client.
                client.SessionData.MapEntityAdded += (s, e) => client.Enqueue(e.MapEntity, TileAction.Add);
                client.SessionData.MapEntityDeleted += (s, e) => client.Enqueue(e.MapEntity, TileAction.Delete);
                await client.Connection.StartAsync();
                // The hub returns false when the user cannot see the map; b was invited above, so
                // both joins must succeed.
                Assert.True(await client.Connection.InvokeAsync<bool>("JoinSession", mapId));
            }
            // Two players means b knows of a as well as of itself: a comes in the list sent to b
            // as the joining caller, and b itself in the group message.
            await Eventually(() => b.SessionData.Players.Count == 2);

            a.SessionData.NewWall(new Wall { X = 2, Y = 3, Rotation = 1 }, "wall1");
            // Key 2:3:1 comes from X, Y and Rotation; the ID check shows the entity itself
            // arrived, not only the key.
            await Eventually(() => b.SessionData.Walls.TryGetValue("2:3:1", out var w) && w.ID == "wall1");
            a.SessionData.DeleteWall(new Wall { X = 2, Y = 3, Rotation = 1 });
            await Eventually(() => b.SessionData.Walls.IsEmpty);

            // CommunicationManager.Ping is internal; the P key and the context menu call it.
            var ping = typeof(CommunicationManager).GetMethod("Ping", BindingFlags.NonPublic | BindingFlags.Instance);
            // Invoke returns object; the cast to Task is needed to await the send.
            await (Task)ping.Invoke(a, new object[] { new Tile { X = 5, Y = 6 } });
            // Color must be set, so the ping carries the player who sent it, not only the cell.
            await Eventually(() => b.SessionData.Pings.Values.Any(p => p.X == 5 && p.Y == 6 && p.Player.Color != null));
        }

        [Fact]
        public async Task Upload_ThenSyncReturnsUploadedMap()
        {
            TestEnv.Init();
            var (client, _) = await LoggedInUser();
            var campaignId = await NewCampaign(client, "Sync");
            var mapId = await client.Api.NewSession(campaignId, "Crypt");
            // No handlers are attached to this Session's events here, so these edits stay local
            // until the snapshot uploads them all at once.
            client.SessionData.NewWall(new Wall { X = 1, Y = 1 }, "wall1");
            client.SessionData.NewNote(new Note { X = 2, Y = 2, Text = "altar" });
            client.SessionData.NewRoom(new Room { Start = new SnapPoint { X = 0, Y = 0, Index = 1 }, End = new SnapPoint { X = 2, Y = 2, Index = 1 } });

            await client.Api.SaveSnapshot(client.SessionData, mapId);
            var server = await client.Api.GetMap(campaignId, mapId);
            // No Rotation was given, so the wall's key ends in 0.
            Assert.Equal("wall1", server.Walls["1:1:0"].ID);
            Assert.Equal("altar", server.Notes["2:2"].Text);
            Assert.Single(server.Rooms);
        }

        [Fact]
        public async Task ServerDown_GetCampaignsShowsErrorAndReturnsNull()
        {
            TestEnv.Init();
            // Nothing is expected to listen on port 1, so every request fails to connect.
            Environment.SetEnvironmentVariable("SLEDGEMAPPER_SERVER", "http://127.0.0.1:1");
            var messenger = new TinyMessengerHub();
            var errors = new List<string>();
            messenger.Subscribe<ErrorMessage>(m => errors.Add(m.Message));
            var client = new CommunicationManager(new Session(), messenger);

            // GetCampaigns reports the failure through the messenger as one ErrorMessage and
            // returns null instead of throwing.
            Assert.Null(await client.GetCampaigns());
            Assert.Equal(new[] { "Error loading campaigns" }, errors);
        }
    }
}
