/*
 * Defines the things placed on a map, each of which picks its own dictionary key through ToString.
 * Tile, Note and any type that does not override ToString use "X:Y", so the session keeps one such
 * entity per cell. Wall and Overlay add a part to that key, so several of them can share a cell.
 * Line and Room are keyed by their two SnapPoints instead of by X and Y.
 */
namespace Sledgemapper.Shared.Entities
{
    /// <summary>
    /// Anything placed on the map. ToString is the entity's key in its session dictionary.
    /// </summary>
    public abstract class BaseMapEntity
    {
        public int X { get; set; }
        public int Y { get; set; }
        public string ID { get; set; }
        public int Rotation { get; set; }
        /// <summary>
        /// Session.NewLine and NewRoom set this to DateTime.UtcNow.Ticks; NewTile, NewWall and
        /// NewOverlay leave it at 0.
        /// </summary>
        public long Timestamp { get; set; }

        public override string ToString() => $"{X}:{Y}";
    }

    public class Tile : BaseMapEntity
    {
        /// <summary>
        /// Equality and the hash use only X and Y, matching the "X:Y" key, so a tile at 3,4 with
        /// another ID or Rotation still equals any other tile at 3,4.
        /// </summary>
        public static bool operator ==(Tile a, Tile b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Tile a, Tile b) => !(a == b);
        public override bool Equals(object obj) => obj is Tile t && t.X == X && t.Y == Y;
        public override int GetHashCode() => System.HashCode.Combine(X, Y);
    }

    public class Wall : BaseMapEntity
    {
        /// <summary>
        /// Rotation is part of the key, so a wall at 3,4 with rotation 90 ("3:4:90") and one with
        /// rotation 0 ("3:4:0") are stored side by side.
        /// </summary>
        public override string ToString() => $"{X}:{Y}:{Rotation}";
    }

    public class Overlay : BaseMapEntity
    {
        public bool Intersection { get; set; }

        /// <summary>
        /// An overlay at 2,5 is keyed "2:5:i" when Intersection is set and "2:5:c" otherwise, so
        /// each cell can hold one of each kind.
        /// </summary>
        public override string ToString() => $"{X}:{Y}:{(Intersection ? "i" : "c")}";
    }

    public class Note : BaseMapEntity
    {
        public string Text { get; set; }

        public Note() { }

        /// <summary>
        /// Copies every property, Text included; Session.NewNote uses it to store a separate copy
        /// of the note it is given.
        /// </summary>
        public Note(Note note)
        {
            X = note.X;
            Y = note.Y;
            ID = note.ID;
            Rotation = note.Rotation;
            Timestamp = note.Timestamp;
            Text = note.Text;
        }
    }

    public class SnapPoint
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Produces the Start and End parts of Line and Room keys, for example "1:2:0".
        /// </summary>
        public override string ToString() => $"{X}:{Y}:{Index}";
    }

    public class Line : BaseMapEntity
    {
        public SnapPoint Start { get; set; }
        public SnapPoint End { get; set; }
        public float Width { get; set; }

        /// <summary>
        /// Gives keys such as "1:2:0_3:4:1"; X and Y play no part, so two lines with the same ends
        /// replace each other.
        /// </summary>
        public override string ToString() => $"{Start}_{End}";
    }

    public class Room : BaseMapEntity
    {
        public SnapPoint Start { get; set; }
        public SnapPoint End { get; set; }
        public bool Delete { get; set; }

        public override string ToString() => $"{Start}_{End}";
    }
}
