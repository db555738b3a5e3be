/*
 * Runs the game for one frame with a throwaway login cache, then checks that placing an overlay on
 * a floor tile changes the pixel drawn at that tile's centre. Test parallelization is off for the
 * whole assembly, and TestEnv sets process-wide state.
 */
using System.Reflection;
using Microsoft.Xna.Framework;
using Sledgemapper.Shared.Entities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sledgemapper.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameLoadsContentAndBuildsUiInOneFrame()
        {
            TestEnv.Init();
            using var game = new global::Sledgemapper.Sledgemapper();
            game.RunOneFrame();

            // What is placed on a tile of a loaded map is drawn over it.
            var session = (Session)typeof(global::Sledgemapper.Sledgemapper).GetField("_sessionData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            session.NewTile(new Tile { X = 2, Y = 2 }, "floor");
            // Baseline colour with only the floor tile placed.
            var tileOnly = CellCentrePixel(game, 2, 2);
            session.NewOverlay(new Overlay { X = 2, Y = 2 }, "chest");
            Assert.NotEqual(tileOnly, CellCentrePixel(game, 2, 2));
        }

        private static Color CellCentrePixel(Game game, int x, int y)
        {
            // Game.Draw is protected, so it is called through reflection to render the current
            // session before the back buffer is read.
            typeof(Game).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { new GameTime() });
            var state = State.Instance;
            var pixel = new Color[1];
            // The cell centre is the viewport centre plus x tiles plus half a tile; with
            // ViewportCenter.X 400, TileSize 30 and x 2 that gives 400 + 60 + 15 = 475.
            game.GraphicsDevice.GetBackBufferData(new Rectangle((int)state.ViewportCenter.X + (x * state.TileSize) + (state.TileSize / 2), (int)state.ViewportCenter.Y + (y * state.TileSize) + (state.TileSize / 2), 1, 1), pixel, 0, 1);
            return pixel[0];
        }
    }
}
