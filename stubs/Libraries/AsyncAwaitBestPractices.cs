// Stand-in for the AsyncAwaitBestPractices library (not served by the package registry):
// SafeFireAndForget runs a task without awaiting it and keeps its exception from crashing the program.
using System;
using System.Threading.Tasks;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        public static async void SafeFireAndForget(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }
    }
}
