/*
 * Declares the Refit contract for the map server. Each attribute gives the HTTP verb and route,
 * and the {name} placeholders are filled from the method arguments with the same names. Entities
 * go as JSON bodies. Methods marked with an empty Bearer Authorization header have that header
 * filled with the real token by AuthenticatedHttpClientHandler.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using Sledgemapper.Shared.Entities;

namespace Sledgemapper
{
    /// <summary>
    /// The map server's REST API; its client class is Refit.Implementation.GeneratedSledgemapper.
    /// Calls marked with the Authorization header carry the token of the logged-in user.
    /// </summary>
    public interface IMapApi
    {
        /// <summary>
        /// The body that Register returns: a success flag and the server's error texts.
        /// </summary>
        public class AuthResult
        {
            public bool Result { get; set; }
            public List<string> Errors { get; set; }
        }

        [Post("/users/register")]
        Task<AuthResult> Register([Body] RegisterModel registerModel);

        [Post("/users/authenticate")]
        Task<AuthenticateResponse> Authenticate([Body] AuthenticateModel registerModel);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignName}")]
        Task NewCampaign(string campaignName);

        [Headers("Authorization: Bearer")]
        [Get("/campaigns")]
        Task<List<Campaign>> GetCampaigns();

        [Headers("Authorization: Bearer")]
        [Get("/campaigns/{campaignName}/players")]
        Task<List<Player>> GetPlayers(Guid campaignName);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignName}/players/{email}")]
        Task InvitePlayer(string campaignName, string email);

        [Headers("Authorization: Bearer")]
        [Get("/campaigns/{campaignName}/maps")]
        Task<List<Session>> GetMaps(Guid campaignName);

        [Headers("Authorization: Bearer")]
        [Get("/campaigns/{campaignName}/maps/{mapName}")]
        Task<Session> GetMap(Guid campaignName, Guid mapName);

        [Headers("Authorization: Bearer")]
        [Get("/sessions/{sessionName}")]
        Task<Session> Session(string sessionName);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignid}/maps/{sessionName}")]
        Task<Guid> NewSession(Guid campaignid, string sessionName);

        [Headers("Authorization: Bearer")]
        [Post("/maps/{sessionName}/snapshot")]
        Task SaveSnapshot([Body] Session session, Guid sessionName);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignId}/maps/{mapId}/tile")]
        Task NewTile([Body] Tile tile, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignId}/maps/{mapId}/wall")]
        Task NewWall([Body] Wall overlay, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignId}/maps/{mapId}/overlay")]
        Task NewOverlay([Body] Overlay overlay, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignId}/maps/{mapId}/note")]
        Task NewNote([Body] Note note, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignId}/maps/{mapId}/room")]
        Task NewRoom([Body] Room room, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Post("/campaigns/{campaignId}/maps/{mapId}/line")]
        Task NewLine([Body] Line line, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Delete("/campaigns/{campaignId}/maps/{mapId}/tile")]
        Task DeleteTile([Body] Tile tile, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Delete("/campaigns/{campaignId}/maps/{mapId}/wall")]
        Task DeleteWall([Body] Wall wall, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Delete("/campaigns/{campaignId}/maps/{mapId}/overlay")]
        Task DeleteOverlay([Body] Overlay overlay, Guid campaignId, Guid mapId);

        [Headers("Authorization: Bearer")]
        [Delete("/campaigns/{campaignId}/maps/{mapId}/note")]
        Task DeleteNote([Body] Note overlay, Guid campaignId, Guid mapId);
    }

    /// <summary>
    /// The identity part of the server's API on its own.
    /// </summary>
    public interface IIdentityApi
    {
        /// <summary>
        /// Duplicates the registration route of IMapApi but returns the raw HttpResponseMessage,
        /// leaving status checks to the caller instead of parsing an AuthResult.
        /// </summary>
        [Post("/users/register")]
        Task<HttpResponseMessage> Register([Body] RegisterModel registerModel);

        [Post("/users/authenticate")]
        Task<AuthenticateResponse> Authenticate([Body] AuthenticateModel registerModel);
    }
}
