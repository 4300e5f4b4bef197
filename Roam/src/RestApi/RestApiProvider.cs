/*
 * Hands out Refit API proxies built on HttpClients that are cached per timeout value. A cached
 * client is reused only while the server REST URL and the pinned-key list from settings are
 * unchanged; otherwise a new one is built. When pinned keys exist, a certificate callback is
 * installed. On iOS it goes on the process-wide ServicePointManager, and on Android on the
 * client's handler. The callback rejects any SSL policy error and throws when the server's key is
 * not pinned. ClearCookies disposes and drops all clients, while ResetHttpClient only drops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Refit;
using Roam.Data;
using Roam.Services;
using Roam.Utils;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace Roam.RestApi
{
    public class RestApiProvider : IRestApiProvider
    {
        private readonly IRepository _repository;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// The key list used for the most recent client build, compared on every For call against
        /// the current settings.
        /// </summary>
        private List<string> _keys;
        /// <summary>
        /// Keyed by timeout in seconds, so For(30) and For(60) get separate clients.
        /// </summary>
        private Dictionary<double, HttpClient> _httpClients = new Dictionary<double, HttpClient>();

        public RestApiProvider(IRepository repository,
            ISettingsService settingsService)
        {
            _repository = repository;
            _settingsService = settingsService;
        }

        public TApi For<TApi>(double timeout)
        {
            HttpClient httpClient;
            var serverAddress = new Uri(_repository.GetServerRestUrl());
            var keys = _settingsService.GetPinnedKeys();

            // Compares the lists as sets, ignoring order and duplicates: [a,b] matches [b,a,a]. A
            // null list on only one side counts as a mismatch.
            var keysMatch = (_keys == null && keys == null)
                || (_keys != null && keys != null && _keys.TrueForAll(keys.Contains) && keys.TrueForAll(_keys.Contains));

            //Recreate the HttpClient only if the Config has been updated
            if (_httpClients.ContainsKey(timeout)
                && _httpClients[timeout].BaseAddress.Equals(serverAddress)
                && keysMatch)
            {
                httpClient = _httpClients[timeout];
            }
            else
            {
                // The remembered key list is shared across all timeouts, so a key change drops
                // the clients for all timeouts.
                if (!keysMatch) _httpClients.Clear();
                _keys = keys;
                httpClient = CreateHttpClient(serverAddress, timeout, keys);
                _httpClients[timeout] = httpClient;
            }

            // A fresh Refit proxy is built on every call; only the HttpClient is reused.
            return RestService.For<TApi>(httpClient, new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }

        /// <summary>
        /// Disposing each client also disposes the handler it was built with, and that handler's
        /// cookie store. The next For call therefore starts without cookies.
        /// </summary>
        public void ClearCookies()
        {
            foreach (var httpClient in _httpClients.Values)
            {
                httpClient.Dispose();
            }

            _httpClients.Clear();
        }

        /// <summary>
        /// Unlike ClearCookies, this does not dispose the clients, so proxies already handed out
        /// keep working with them.
        /// </summary>
        public void ResetHttpClient()
        {
            _httpClients.Clear();
        }

        /// <summary>
        /// Returns the live cache rather than a copy, so a caller's changes affect later For calls.
        /// </summary>
        public Dictionary<double, HttpClient> GetHttpClients()
        {
            return _httpClients;
        }

        /// <summary>
        /// keys must not be null, and an empty list means no pinning. Automatic GZip/Deflate
        /// decompression is always enabled.
        /// </summary>
        private HttpClient CreateHttpClient(Uri serverUri, double timeoutInSeconds, List<string> keys = null)
        {
            if (keys == null) throw new ArgumentNullException(nameof(keys));

            var handler = new HttpClientHandler();
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            TimeSpan timeout = TimeSpan.FromSeconds(timeoutInSeconds);

            //Don't apply cert pinning if no cert hashes have been supplied by the server
            if (!keys.Any())
            {
                return new HttpClient(handler) { BaseAddress = serverUri, Timeout = timeout };
            }

            // On any platform other than iOS or Android, no callback is set, so the default
            // certificate validation applies.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ServicePointManager.ServerCertificateValidationCallback = LegacyValidateServerCertificate;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                handler.ServerCertificateCustomValidationCallback = ValidateServerCertificate;
            }

            return new HttpClient(handler) { BaseAddress = serverUri, Timeout = timeout };
        }

        /// <summary>
        /// Android handler callback; the key string comes from GetX509v2PinnedKey before the shared
        /// check.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate2 cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var publicKey = cert.GetX509v2PinnedKey();
            return ValidateCerts(publicKey, sslPolicyErrors);
        }

        /// <summary>
        /// iOS ServicePointManager callback; the key string comes from GetX509v3PinnedKey before
        /// the shared check.
        /// </summary>
        public bool LegacyValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var publicKey = cert.GetX509v3PinnedKey();
            return ValidateCerts(publicKey, sslPolicyErrors);
        }

        /// <summary>
        /// Any SSL policy error rejects the certificate. With no pinned keys the certificate is
        /// accepted. With pinned keys, a key not in the list throws instead of returning false.
        /// </summary>
        public bool ValidateCerts(string publicKey, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                return false;
            }

            // Reads the keys fresh at validation time rather than using the list the client was
            // built with.
            var pinnedPublicKeys = _settingsService.GetPinnedKeys();

            if (pinnedPublicKeys.Count == 0 && sslPolicyErrors == SslPolicyErrors.None)
            {
                //Cert pining has not been setup on the server yet so validate as normal
                return true;
            }

            if (!pinnedPublicKeys.Contains(publicKey))
            {
                throw new Exception("Certificate pinning failure");
            }

            return true;
        }
    }
}
