/*
 * Geometry and colour helpers: a triangle hit test used for wall picking, and a
 * hex-string-to-Color extension.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Myra.Graphics2D.UI;
using System.Globalization;
using System.Linq;

namespace Sledgemapper {
    public static class Utils {
        private static float Sign(Point p1, Point p2, Point p3) {
            // Cross product of p1-p3 and p2-p3; its sign tells which side of the line through p3
            // and p2 the point p1 lies on.
            return (p1.X - p3.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p3.Y);
        }

        public static bool PointInTri(Point pt, Point v1, Point v2, Point v3) {
            bool b1 = Sign(pt, v1, v2) < 0.0f;
            bool b2 = Sign(pt, v2, v3) < 0.0f;
            bool b3 = Sign(pt, v3, v1) < 0.0f;
            // True when the point is on the same side of all three edges, so either vertex winding
            // works; a zero sign counts as the non-negative side.
            return ((b1 == b2) && (b2 == b3));
        }

        // Converts html style hex values to monogame colour struct
        public static Color ToColor(this string s) {
            // Only the first three pieces are read, as red, green and blue; the resulting Color is
            // opaque, and any further piece is not read.
            var sl = s.TrimStart('#').Split(2).ToArray();
            return new Color(
                int.Parse(sl[0], NumberStyles.HexNumber), // r
                int.Parse(sl[1], NumberStyles.HexNumber), // g
                int.Parse(sl[2], NumberStyles.HexNumber)); // b
        }
    }
}
