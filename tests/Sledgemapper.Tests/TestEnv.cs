using System;
using System.IO;
using Microsoft.Identity.Client.Extensions.Msal;

namespace Sledgemapper.Tests
{
    /// <summary>
    /// What Program.Main sets up before the game: the login cache, here in a temp folder.
    /// </summary>
    static class TestEnv
    {
        public static void Init(string server = "http://127.0.0.1:1")
        {
            Environment.SetEnvironmentVariable("SLEDGEMAPPER_SERVER", server);
            var dir = Path.Combine(Path.GetTempPath(), "sledgemapper-tests-" + Guid.NewGuid().ToString("N"));
            var props = new StorageCreationPropertiesBuilder("cache", dir).WithUnprotectedFile().Build();
            Program.helper = MsalCacheHelper.CreateAsync(props).GetAwaiter().GetResult();
        }
    }
}
