/*
 * Keeps the server URL in settings.json through IFileUtils. Load must run first: it reads the
 * file, or starts empty when no contents come back. Until Load runs, _settings is null, so
 * SetServerUrl, GetServerUrl and Save would throw NullReferenceException. SetServerUrl changes
 * memory only; Save rewrites the whole file and leaves a null ServerUrl out of the JSON.
 */
using Newtonsoft.Json;
using Roam.Utils;

namespace Roam.Data
{
    internal class SettingsFile
    {
        private class SettingsFileValues
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string ServerUrl { get; set; }
        }

        private const string FileName = "settings.json";
        private readonly IFileUtils _fileUtils;

        private SettingsFileValues _settings;

        public SettingsFile(IFileUtils fileUtils)
        {
            _fileUtils = fileUtils;
        }

        internal SettingsFile Load()
        {
            var json = _fileUtils.GetTextFileContents(FileName);
            _settings = json != null
                ? JsonConvert.DeserializeObject<SettingsFileValues>(json)
                : new SettingsFileValues();

            return this;
        }

        internal SettingsFile SetServerUrl(string serverUrl)
        {
            _settings.ServerUrl = serverUrl;

            return this;
        }

        internal string GetServerUrl()
        {
            return _settings.ServerUrl;
        }

        internal SettingsFile Save()
        {
            string json = JsonConvert.SerializeObject(_settings);

            _fileUtils.ReplaceTextFileContents(FileName, json);

            return this;
        }
    }
}
