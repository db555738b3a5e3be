/*
 * Each New method builds a fresh entity from its argument and stores it under that entity's
 * ToString key through the shared Add, which overwrites any entry with the same key and always
 * raises MapEntityAdded. Each Delete method looks up the key of the entity it is given and raises
 * MapEntityDeleted only when an entry was actually removed. Two entities with the same key can
 * therefore never coexist: a second tile at a cell replaces the first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Sledgemapper.Shared.Entities
{
    /// <summary>
    /// One map: its entities keyed by their ToString, the players in it and the pings to show.
    /// The New and Delete methods raise MapEntityAdded and MapEntityDeleted for local edits.
    /// </summary>
    public class Session
    {
        public ConcurrentDictionary<string, Tile> Map { get; set; } = new ConcurrentDictionary<string, Tile>();
        public ConcurrentDictionary<string, Wall> Walls { get; set; } = new ConcurrentDictionary<string, Wall>();
        public ConcurrentDictionary<string, Overlay> Overlays { get; set; } = new ConcurrentDictionary<string, Overlay>();
        public ConcurrentDictionary<string, Note> Notes { get; set; } = new ConcurrentDictionary<string, Note>();
        public ConcurrentDictionary<string, Line> Lines { get; set; } = new ConcurrentDictionary<string, Line>();
        public ConcurrentDictionary<string, Room> Rooms { get; set; } = new ConcurrentDictionary<string, Room>();
        public List<Player> Players { get; set; } = new List<Player>();
        /// <summary>
        /// Keyed by Guid rather than by an entity string.
        /// </summary>
        public ConcurrentDictionary<Guid, Ping> Pings { get; set; } = new ConcurrentDictionary<Guid, Ping>();
        public string SessionName { get; set; }
        public Guid SessionId { get; set; }

        public event EventHandler<MapEntityAddedEventArgs> MapEntityAdded;
        public event EventHandler<MapEntityDeletedEventArgs> MapEntityDeleted;

        public void NewTile(Tile tile, string id)
        {
            // A blank or null id makes the call do nothing: nothing is stored and no event is
            // raised. NewWall and NewOverlay follow the same rule.
            if (string.IsNullOrWhiteSpace(id)) return;
            // The copy keeps only X, Y and Rotation from the argument and takes the given id; its
            // Timestamp stays 0.
            Add(Map, new Tile { X = tile.X, Y = tile.Y, ID = id, Rotation = tile.Rotation });
        }

        public void NewWall(Wall wall, string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return;
            Add(Walls, new Wall { X = wall.X, Y = wall.Y, ID = id, Rotation = wall.Rotation });
        }

        public void NewOverlay(Overlay overlay, string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return;
            Add(Overlays, new Overlay { X = overlay.X, Y = overlay.Y, ID = id, Rotation = overlay.Rotation, Intersection = overlay.Intersection });
        }

        /// <summary>
        /// Unlike tiles, walls and overlays, notes are not checked for an id, and the copy keeps
        /// the note's own ID and Timestamp.
        /// </summary>
        public void NewNote(Note note) => Add(Notes, new Note(note));

        /// <summary>
        /// The stored line shares the same SnapPoint objects as the argument, because only the
        /// references are assigned. Its X, Y and ID stay at their defaults, and its Timestamp is
        /// set to the current UTC ticks.
        /// </summary>
        public void NewLine(Line line) => Add(Lines, new Line { Start = line.Start, End = line.End, Width = line.Width, Timestamp = DateTime.UtcNow.Ticks });

        public void NewRoom(Room room) => Add(Rooms, new Room { Start = room.Start, End = room.End, Delete = room.Delete, Timestamp = DateTime.UtcNow.Ticks });

        /// <summary>
        /// Any Tile with the same X and Y matches, since only the "X:Y" key is compared.
        /// </summary>
        public void DeleteTile(Tile tile) => Delete(Map, tile);

        public void DeleteWall(Wall wall) => Delete(Walls, wall);

        public void DeleteOverlay(Overlay overlay) => Delete(Overlays, overlay);

        public void DeleteNote(Note note) => Delete(Notes, note);

        /// <summary>
        /// The indexer replaces an existing entry without complaint, and the event is raised
        /// whether the entry is new or replaced.
        /// </summary>
        private void Add<T>(ConcurrentDictionary<string, T> entities, T entity) where T : BaseMapEntity
        {
            entities[entity.ToString()] = entity;
            MapEntityAdded?.Invoke(this, new MapEntityAddedEventArgs { MapEntity = entity });
        }

        private void Delete<T>(ConcurrentDictionary<string, T> entities, BaseMapEntity entity) where T : BaseMapEntity
        {
            // The key comes from the argument's ToString, so it must produce the same form as the
            // stored entity's key; the event then reports the stored instance.
            if (entities.TryRemove(entity.ToString(), out T removed))
            {
                MapEntityDeleted?.Invoke(this, new MapEntityDeletedEventArgs { MapEntity = removed });
            }
        }
    }
}
