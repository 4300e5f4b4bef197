/*
 * Refreshes profile data asynchronously, while ShowMyTasks answers synchronously.
 */
using System.Threading.Tasks;

namespace Roam.Services
{
    public interface IProfileDataService
    {
        Task UpdateProfileData();
        bool ShowMyTasks();
    }
}
