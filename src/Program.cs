/*
 * Sets up the persisted login cache before the game starts, then runs the game until it exits.
 */
using System;
using System.IO;
using Microsoft.Identity.Client.Extensions.Msal;

namespace Sledgemapper
{
    public static class Program
    {
        /// <summary>
        /// Keeps the login between starts, in a plain file in the user's folder.
        /// </summary>
        public static MsalCacheHelper helper;

        [STAThread]
        private static void Main()
        {
            // The cache file "sledgemapper.cache" is kept in a Sledgemapper folder under the local
            // application data folder. The Create option makes sure that base folder exists.
            var storage = new StorageCreationPropertiesBuilder("sledgemapper.cache",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Sledgemapper"))
                .WithUnprotectedFile()
                .Build();
            // Blocks until the helper exists, so Program.helper is set before any game code can
            // read it.
            helper = MsalCacheHelper.CreateAsync(storage).GetAwaiter().GetResult();

            // The using declaration disposes the game once Run returns.
            using var game = new Sledgemapper();
            game.Run();
        }
    }
}
