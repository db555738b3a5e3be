using Microsoft.Xna.Framework.Graphics;

namespace Sledgemapper
{
    /// <summary>
    /// Textures that LoadContent loads once and the dialogs show.
    /// </summary>
    public class CachedContent
    {
        public static CachedContent Instance { get; } = new CachedContent();

        public Texture2D Eye { get; set; }
        public Texture2D Location { get; set; }
    }
}
