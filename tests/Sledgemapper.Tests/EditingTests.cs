/*
 * Each selection test puts the process-wide State singleton into a known frame, 30-pixel tiles
 * with cell (2,3) hovered, moves the pointer to a pixel and reads back the wall, overlay or snap
 * point that State picked. Each storage test builds its own Session, adds entities through its New
 * and Delete methods and checks the dictionary keys that result, which are the entities' ToString
 * forms such as "X:Y:Rotation" for walls or "Start_End" for lines and rooms. The later tests check
 * what those keys must keep: the MapEntityDeleted event, creation order through Timestamp, and the
 * same keys after a JSON round trip.
 */
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Sledgemapper.Shared.Entities;
using Xunit;

namespace Sledgemapper.Tests
{
    /// <summary>
    /// The rules the map editor rests on: what the pointer selects in State, and how Session keys,
    /// stores and deletes what is placed. Cell (2,3) of 30 px spans pixels (60,90) to (90,120).
    /// </summary>
    public class EditingTests
    {
        /// <summary>
        /// Returns the shared State.Instance, not a new object, so only TileSize and HoveredTile
        /// are set here; anything else a previous test left on the singleton stays.
        /// </summary>
        private static State HoverCell23()
        {
            var state = State.Instance;
            state.TileSize = 30;
            state.HoveredTile = new Tile { X = 2, Y = 3 };
            return state;
        }

        /// <summary>
        /// Pixel (62,105) is 2 px from the left edge at x=60 but 15 from the top and bottom, so the
        /// left edge wins; rotation 1 is a vertical edge and 0 a horizontal one. A right or bottom
        /// edge is named by the neighbour whose left or top edge it is, so (88,105) gives (3,3) and
        /// (75,118) gives (2,4), and each edge has a single key.
        /// </summary>
        [Theory]
        [InlineData(62, 105, 2, 3, 1)] // left triangle: left edge of the cell
        [InlineData(88, 105, 3, 3, 1)] // right triangle: left edge of the next cell
        [InlineData(75, 92, 2, 3, 0)]  // top triangle
        [InlineData(75, 118, 2, 4, 0)] // bottom triangle: top edge of the cell below
        public void Walls_PointerSelectsClosestEdge(int px, int py, int x, int y, int rotation)
        {
            var state = HoverCell23();
            state.SelectClosestWall(new Point(px, py));
            Assert.Equal((x, y, rotation), (state.SelectedWall.X, state.SelectedWall.Y, state.SelectedWall.Rotation));
        }

        [Fact]
        public void Walls_StoredAsCopyPerEdge_BlankIdIgnored_DeleteRaisesEvent()
        {
            var state = HoverCell23();
            var session = new Session();
            state.SelectClosestWall(new Point(62, 105));
            session.NewWall(state.SelectedWall, "wall1");
            state.SelectClosestWall(new Point(75, 92));
            session.NewWall(state.SelectedWall, "wall2");
            // A blank ID must not replace the entry, so the top edge still holds "wall2" below.
            session.NewWall(state.SelectedWall, " ");

            Assert.Equal(new[] { "2:3:0", "2:3:1" }, session.Walls.Keys.OrderBy(k => k));
            // SelectedWall moved to the top edge after wall1 was stored; rotation 1 here shows the
            // stored entry did not follow that change.
            Assert.Equal(1, session.Walls["2:3:1"].Rotation);
            Assert.Equal("wall2", session.Walls["2:3:0"].ID);

            BaseMapEntity deleted = null;
            session.MapEntityDeleted += (s, e) => deleted = e.MapEntity;
            // The wall passed in has no ID and is matched only by its key 2:3:1; the event hands
            // out the stored entity, which is why deleted.ID is "wall1".
            session.DeleteWall(new Wall { X = 2, Y = 3, Rotation = 1 });
            Assert.False(session.Walls.ContainsKey("2:3:1"));
            Assert.Equal("wall1", deleted.ID);
        }

        /// <summary>
        /// A pointer 1 px from a corner selects that grid intersection, named by the cell whose
        /// top-left corner it is: (90,90) is the top-left of (3,3), (90,120) of (3,4) and (60,120)
        /// of (2,4).
        /// </summary>
        [Theory]
        [InlineData(61, 91, 2, 3)]   // top-left corner
        [InlineData(89, 91, 3, 3)]   // top-right corner
        [InlineData(89, 119, 3, 4)]  // bottom-right corner
        [InlineData(61, 119, 2, 4)]  // bottom-left corner
        public void Overlays_NearCornerSelectIntersection(int px, int py, int x, int y)
        {
            var state = HoverCell23();
            state.SelectOverlay(new Point(px, py));
            Assert.True(state.SelectedOverlay.Intersection);
            Assert.Equal((x, y), (state.SelectedOverlay.X, state.SelectedOverlay.Y));
        }

        [Fact]
        public void Overlays_InCellAndOnCornerAreTwoEntries()
        {
            var state = HoverCell23();
            var session = new Session();
            state.SelectOverlay(new Point(75, 105));
            Assert.False(state.SelectedOverlay.Intersection);
            session.NewOverlay(state.SelectedOverlay, "chest");
            state.SelectOverlay(new Point(61, 91));
            session.NewOverlay(state.SelectedOverlay, "pillar");

            // (75,105) is the middle of the cell, far from every corner, so that overlay sits in
            // the cell; its key ends in "c" and the corner one at the same X and Y ends in "i", so
            // both are kept side by side.
            Assert.Equal("chest", session.Overlays["2:3:c"].ID);
            Assert.Equal("pillar", session.Overlays["2:3:i"].ID);
        }

        /// <summary>
        /// Index 1 is a cell's top-left corner, 2 its top mid-edge, 3 its left mid-edge and 4 its
        /// centre. Points on the right or bottom side take the neighbour's index instead: (89,105)
        /// is next to (90,105), the left mid-edge of (3,3).
        /// </summary>
        [Theory]
        [InlineData(61, 91, 2, 3, 1)]   // top-left corner
        [InlineData(89, 119, 3, 4, 1)]  // bottom-right corner, owned by the cell down-right
        [InlineData(75, 105, 2, 3, 4)]  // centre
        [InlineData(75, 91, 2, 3, 2)]   // top mid-edge
        [InlineData(61, 105, 2, 3, 3)]  // left mid-edge
        [InlineData(89, 105, 3, 3, 3)]  // right mid-edge, owned by the next cell
        [InlineData(75, 119, 2, 4, 2)]  // bottom mid-edge, owned by the cell below
        public void Corridors_PointerSelectsClosestSnapPoint(int px, int py, int x, int y, int index)
        {
            var state = HoverCell23();
            state.SelectClosestSnapPoint(new Point(px, py));
            var p = state.SelectedSnapPoint;
            Assert.Equal((x, y, index), (p.X, p.Y, p.Index));
        }

        [Fact]
        public void CorridorsRoomsDeletes_OrderByTimestampIsCreationOrder()
        {
            var session = new Session();
            // Every snap point here is a top-left corner on row 1, so the keys differ only by X,
            // e.g. "1:1:1_5:1:1" for the line from (1,1,1) to (5,1,1).
            SnapPoint P(int x) => new SnapPoint { X = x, Y = 1, Index = 1 };
            session.NewLine(new Line { Start = P(1), End = P(5), Width = 2 });
            Thread.Sleep(2); // clicks are at least milliseconds apart
            session.NewRoom(new Room { Start = P(2), End = P(6) });
            Thread.Sleep(2);
            session.NewRoom(new Room { Start = P(3), End = P(7), Delete = true });

            Assert.Equal(2, session.Lines["1:1:1_5:1:1"].Width);
            // Lines and rooms live in separate dictionaries whose enumeration order is not
            // creation order; typing both as BaseMapEntity lets them be merged and sorted by
            // Timestamp, which works only because the sleeps above made the stamps differ.
            var drawOrder = session.Lines.Values.Union<BaseMapEntity>(session.Rooms.Values).OrderBy(t => t.Timestamp).Select(t => t.ToString());
            Assert.Equal(new[] { "1:1:1_5:1:1", "2:1:1_6:1:1", "3:1:1_7:1:1" }, drawOrder);
            // A room with Delete set is stored as an entry of its own and ordered with the rest;
            // the earlier room is still listed above.
            Assert.True(session.Rooms["3:1:1_7:1:1"].Delete);
        }

        [Fact]
        public void Notes_KeyedByCell_ReplacedAtSameCell_Deleted()
        {
            var session = new Session();
            session.NewNote(new Note { X = 13, Y = 13, Text = "old" });
            // Same cell, so the same key "13:13": "trap" replaces "old" and Assert.Single checks
            // that no second entry was added.
            session.NewNote(new Note { X = 13, Y = 13, Text = "trap" });

            var note = Assert.Single(session.Notes.Values);
            Assert.Equal("13:13 - trap", $"{note} - {note.Text}");
            // Only X and Y are given, which is enough because the key holds nothing else.
            session.DeleteNote(new Note { X = 13, Y = 13 });
            Assert.Empty(session.Notes);
        }

        [Fact]
        public void SaveLoad_SessionSurvivesFileAndWireJson()
        {
            var session = new Session();
            session.NewWall(new Wall { X = 1, Y = 2, Rotation = 1 }, "wall1");
            session.NewOverlay(new Overlay { X = 3, Y = 4, Intersection = true }, "pillar");
            session.NewNote(new Note { X = 5, Y = 6, Text = "trap" });
            session.NewLine(new Line { Start = new SnapPoint { X = 1, Y = 1, Index = 4 }, End = new SnapPoint { X = 4, Y = 1, Index = 4 }, Width = 1.5f });
            session.NewRoom(new Room { Start = new SnapPoint { X = 0, Y = 0, Index = 1 }, End = new SnapPoint { X = 3, Y = 3, Index = 1 }, Delete = true });

            // Newtonsoft with default settings and System.Text.Json with web defaults (camelCase
            // names, case-insensitive reading) must both rebuild the dictionaries under the same
            // keys and keep every field checked below.
            var file = Newtonsoft.Json.JsonConvert.DeserializeObject<Session>(Newtonsoft.Json.JsonConvert.SerializeObject(session));
            var web = new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web);
            var wire = System.Text.Json.JsonSerializer.Deserialize<Session>(System.Text.Json.JsonSerializer.Serialize(session, web), web);

            foreach (var loaded in new[] { file, wire })
            {
                Assert.Equal("wall1", loaded.Walls["1:2:1"].ID);
                Assert.Equal("pillar", loaded.Overlays["3:4:i"].ID);
                Assert.Equal("trap", loaded.Notes["5:6"].Text);
                var line = loaded.Lines["1:1:4_4:1:4"];
                // Timestamp has to survive too, or a loaded map would lose the draw order checked
                // in the test above.
                Assert.Equal((1.5f, session.Lines.Values.Single().Timestamp), (line.Width, line.Timestamp));
                Assert.True(loaded.Rooms["0:0:1_3:3:1"].Delete);
            }
        }

        [Fact]
        public void Players_OnSameCellAreGroupedIntoOneBox()
        {
            // Tiles compare by X and Y only: a has an ID and b does not, yet they are equal.
            // Distinct uses Equals and GetHashCode, so a count of 2 also shows the hash ignores
            // the ID, while (2,4) stays distinct from (4,2).
            var a = new Tile { X = 4, Y = 2, ID = "a" };
            var b = new Tile { X = 4, Y = 2 };
            Assert.True(a == b);
            Assert.Equal(2, new[] { a, b, new Tile { X = 2, Y = 4 } }.Distinct().Count());
        }

        [Fact]
        public void PlayerColour_FromHex()
        {
            // Each pair of hex digits is one channel: ff is 255, 80 is 128 and 00 is 0.
            Assert.Equal(new Color(255, 128, 0), "#ff8000".ToColor());
        }
    }
}
