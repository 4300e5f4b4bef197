/*
 * Refreshes the user's profile data from the API into the repository, and reads the myTasksPresent
 * profile flag from it.
 */
using System.Threading.Tasks;
using Roam.Data;
using Roam.Features;
using Roam.RestApi;
using Roam.Utils;

namespace Roam.Services
{
    public class ProfileDataService : IProfileDataService
    {
        private readonly IRepository _repository;
        private readonly IRoamApiService _roamApiService;
        public ProfileDataService(IRepository repository,
            IRoamApiService roamApiService)
        {
            _repository = repository;
            _roamApiService = roamApiService;
        }

        public async Task UpdateProfileData()
        {
            var profile = await _roamApiService.ProfileData();
            _repository.UpdateProfileData(profile);
        }


        public bool ShowMyTasks()
        {
            // A missing or blank value means My Tasks is shown. Otherwise only text that parses as
            // true shows it, so "false" or "yes" hide it.
            var myTasksPresent = _repository.GetProfileValue("myTasksPresent");

            return 
                myTasksPresent.IsNullOrWhiteSpace() 
                || (bool.TryParse(myTasksPresent, out var isVisible) && isVisible);
        }
    }
}
