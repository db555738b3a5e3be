namespace Sledgemapper
{
    /// <summary>
    /// What a Ctrl+click on the map places.
    /// </summary>
    public enum InsertMode
    {
        Tile,
        Wall,
        Overlay,
        NewLine,
        NewRoom,
        NewDelete
    }
}
