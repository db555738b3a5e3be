/*
 * Defines the messages passed through TinyMessengerHub, each handing its sender to
 * TinyMessageBase. ChannelsQueue and PlayerWindow publish ErrorMessage when a server call fails.
 */
using System;
using TinyMessenger;

namespace Sledgemapper.Messages
{
    public class ErrorMessage : TinyMessageBase
    {
        /// <summary>
        /// The text shown to the user; set only through the constructor.
        /// </summary>
        public string Message { get; }

        public ErrorMessage(object sender, string message) : base(sender)
        {
            Message = message;
        }
    }

    public class LoginSuccesfulMessage : TinyMessageBase
    {
        /// <summary>
        /// Set after construction, unlike the getter-only fields of ErrorMessage and
        /// MapOpenedMessage.
        /// </summary>
        public string UserName { get; set; }
        public string Initials { get; set; }

        public LoginSuccesfulMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// Asks for the hub connection to be started.
    /// </summary>
    public class SignalrConnectionUpdateMessage : TinyMessageBase
    {
        public SignalrConnectionUpdateMessage(object sender) : base(sender) { }
    }

    public class MapOpenedMessage : TinyMessageBase
    {
        /// <summary>
        /// The map's name and id are fixed when the message is built.
        /// </summary>
        public string MapName { get; }
        public Guid MapId { get; }

        public MapOpenedMessage(object sender, string mapName, Guid mapId) : base(sender)
        {
            MapName = mapName;
            MapId = mapId;
        }
    }

    public class CenterOnTileMessage : TinyMessageBase
    {
        /// <summary>
        /// The tile to centre on, set after construction.
        /// </summary>
        public int X { get; set; }
        public int Y { get; set; }

        public CenterOnTileMessage(object sender) : base(sender) { }
    }

    /// <summary>
    /// The campaign in State was chosen.
    /// </summary>
    public class CampaignSelectedMessage : TinyMessageBase
    {
        /// <summary>
        /// Carries no data; subscribers read the chosen campaign from State.
        /// </summary>
        public CampaignSelectedMessage(object sender) : base(sender) { }
    }
}
