/*
 * Defines the data that travels between client and server: players and their pings, campaigns, the
 * login and registration bodies, and the event arguments that Session raises when an entity is
 * added or removed.
 */
using System;
using System.Collections.Generic;

namespace Sledgemapper.Shared.Entities
{
    public class Player
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Initials { get; set; }
        /// <summary>"#rrggbb"</summary>
        public string Color { get; set; }
        /// <summary>
        /// Only the tile's X and Y mark where the player stands on the map.
        /// </summary>
        public Tile Position { get; set; }
    }

    public class Ping
    {
        public int X { get; set; }
        public int Y { get; set; }
        public Player Player { get; set; }
        /// <summary>Game time in milliseconds of the first frame that drew it; 0 until then.</summary>
        public double StartTime { get; set; }
    }

    public class Campaign
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class AuthenticateModel
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class AuthenticateResponse
    {
        /// <summary>
        /// A string here, while Player.UserId is a Guid.
        /// </summary>
        public string Id { get; set; }
        public string Username { get; set; }
        public string Initials { get; set; }
        public string Token { get; set; }
    }

    public class RegisterModel
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Initials { get; set; }
    }

    public enum TileAction
    {
        Add,
        Delete
    }

    public class MapEntityAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the copy that Session stored, not the object that was passed to NewTile, NewWall
        /// and the other New methods.
        /// </summary>
        public BaseMapEntity MapEntity { get; set; }
    }

    public class MapEntityDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the instance that was taken out of the dictionary, which may differ from the
        /// key-matching entity given to Delete.
        /// </summary>
        public BaseMapEntity MapEntity { get; set; }
    }
}
