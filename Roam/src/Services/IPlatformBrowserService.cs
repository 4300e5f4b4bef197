/*
 * Asynchronously closes a browser on the platform side.
 */
using System.Threading.Tasks;

namespace Roam.Services
{
    public interface IPlatformBrowserService
    {
        Task CloseBrowser();
    }
}
