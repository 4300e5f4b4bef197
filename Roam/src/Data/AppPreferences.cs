/*
 * Stores the server URL under one key in the Xamarin.Forms application property dictionary. Reads
 * return the value as a string, or null when the key is absent. Writes go through SetPreference.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Roam.Data
{
    public class AppPreferences
    {
        private const string ServerUrlSetting = "ServerUrl";

        public AppPreferences()
        {
            
        }
        internal string GetServerUrl()
        {
            return GetPreferenceValue(ServerUrlSetting)?.ToString();
        }
        internal async Task SetServerURL(string serverUrl)
        {
            await SetPreference(ServerUrlSetting, serverUrl);
        }

        private object GetPreferenceValue(string key)
        {
            if (!Application.Current.Properties.ContainsKey(key))
            {
                return null;
            }

            return Application.Current.Properties[key];
        }

        private async Task SetPreference(string key, object value)
        {
            Application.Current.Properties[key] = value;
            // Saving right after the assignment persists the whole property dictionary, not only
            // this key.
            await Application.Current.SavePropertiesAsync();
        }
    }
}
