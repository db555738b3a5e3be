using Microsoft.Xna.Framework;

namespace Sledgemapper
{
    /// <summary>
    /// Drawing settings, edited in File > Settings and read by the draw code every frame.
    /// </summary>
    public class Settings
    {
        public static Settings Instance { get; } = new Settings();

        public Color OverlayTintColor { get; set; } = new Color(24, 118, 157);
        public Color BackgroundColor { get; set; } = new Color(211, 211, 211);
        public Color GridColor { get; set; } = new Color(169, 169, 169);
        public Color NoteColor { get; set; } = new Color(255, 140, 0);
        /// <summary>The strip of a delete area drawn along a grid line is TileSize / TileDeleteDivider wide.</summary>
        public int TileDeleteDivider { get; set; } = 14;
        /// <summary>Milliseconds a ping is shown.</summary>
        public int PingDuration { get; set; } = 4000;
    }
}
