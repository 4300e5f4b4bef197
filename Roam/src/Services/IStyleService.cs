/*
 * Applies styling synchronously and downloads a custom logo asynchronously.
 */
using System.Threading.Tasks;

namespace Roam.Services
{
    public interface IStyleService
    {
        void UpdateStyling();
        Task DownloadCustomLogo();
    }
}
