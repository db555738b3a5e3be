/*
 * Loads a sprite atlas texture and a name-to-rectangle index through the content pipeline, then
 * looks up a named sprite's source rectangle. LoadContent must run before any lookup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Sledgemapper {
    internal class SpriteSheet {
        internal Texture2D Texture;
        internal Dictionary<string, Rectangle> index;

        public void LoadContent(ContentManager content, string spriteIndex, string texture) {
            index = content.Load<Dictionary<string, Rectangle>>(spriteIndex);
            Texture = content.Load<Texture2D>(texture);
        }

        internal Rectangle? SourceRectangle(string spriteName) {
            if (index.TryGetValue(spriteName, out Rectangle result)) {
                return result;
            }

            // An unknown name throws rather than returning null.
            throw new System.Exception("value doesn't exist");
        }
    }
}
