// Stand-in for MonoGame.Extended's ShapeExtensions (MonoGame.Extended is not served by the
// package registry): outlines drawn with a SpriteBatch as stretched one-pixel textures.
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonoGame.Extended
{
    public static class ShapeExtensions
    {
        private static readonly ConditionalWeakTable<GraphicsDevice, Texture2D> Pixels = new ConditionalWeakTable<GraphicsDevice, Texture2D>();

        private static Texture2D GetPixel(SpriteBatch spriteBatch)
        {
            return Pixels.GetValue(spriteBatch.GraphicsDevice, device =>
            {
                var pixel = new Texture2D(device, 1, 1);
                pixel.SetData(new[] { Color.White });
                return pixel;
            });
        }

        /// <summary>
        /// A line of the given length from point at angle (radians, clockwise on screen), the
        /// thickness centred on it.
        /// </summary>
        public static void DrawLine(this SpriteBatch spriteBatch, Vector2 point, float length, float angle, Color color, float thickness = 1f)
        {
            spriteBatch.Draw(GetPixel(spriteBatch), point, null, color, angle, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        public static void DrawLine(this SpriteBatch spriteBatch, float x1, float y1, float x2, float y2, Color color, float thickness = 1f)
        {
            var start = new Vector2(x1, y1);
            var delta = new Vector2(x2, y2) - start;
            DrawLine(spriteBatch, start, delta.Length(), MathF.Atan2(delta.Y, delta.X), color, thickness);
        }

        /// <summary>
        /// The closed outline through the points, each moved by offset.
        /// </summary>
        public static void DrawPolygon(this SpriteBatch spriteBatch, Vector2 offset, Vector2[] points, Color color, float thickness = 1f)
        {
            for (var i = 0; i < points.Length; i++)
            {
                Vector2 from = points[i] + offset;
                Vector2 to = points[(i + 1) % points.Length] + offset;
                DrawLine(spriteBatch, from.X, from.Y, to.X, to.Y, color, thickness);
            }
        }

        public static void DrawCircle(this SpriteBatch spriteBatch, Vector2 center, float radius, int sides, Color color, float thickness = 1f)
        {
            var points = new Vector2[sides];
            for (var i = 0; i < sides; i++)
            {
                var angle = MathHelper.TwoPi * i / sides;
                points[i] = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
            }
            DrawPolygon(spriteBatch, center, points, color, thickness);
        }

        /// <summary>
        /// The rectangle's outline, its thickness inside the rectangle.
        /// </summary>
        public static void DrawRectangle(this SpriteBatch spriteBatch, Rectangle rectangle, Color color, float thickness = 1f)
        {
            Texture2D pixel = GetPixel(spriteBatch);
            var size = (int)thickness;
            spriteBatch.Draw(pixel, new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, size), color);
            spriteBatch.Draw(pixel, new Rectangle(rectangle.X, rectangle.Bottom - size, rectangle.Width, size), color);
            spriteBatch.Draw(pixel, new Rectangle(rectangle.X, rectangle.Y, size, rectangle.Height), color);
            spriteBatch.Draw(pixel, new Rectangle(rectangle.Right - size, rectangle.Y, size, rectangle.Height), color);
        }
    }
}
