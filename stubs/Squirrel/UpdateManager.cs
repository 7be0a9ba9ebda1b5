/*
 * Plain stand-in for the update manager of the squirrel.windows package (not served here).
 * There is no update server: UpdateApp completes with nothing to update.
 */
using System;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        public UpdateManager(string urlOrPath, string applicationName, string rootDirectory, object urlDownloader)
        {
        }

        public Task UpdateApp()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
