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
        }
    }
}
