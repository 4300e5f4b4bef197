/*
 * Wraps each call to the Roam HTTP API with authentication, Serilog logging, timing and a named
 * Polly resilience policy, and keeps some local link counts in the repository up to date from the
 * responses. Every public method funnels through DoApiCall, which fetches the auth header, looks
 * up the policy by name and runs DoApiCallWithTimingInfo inside it. That method times and logs the
 * call and, on certain failures, checks for a certificate pinning failure and forces a logout.
 * Component data and questionnaire templates switch to delta downloads when DeltaDownloadFeature
 * is enabled, sending hashes read from the repository.
 */
using Refit;
using Roam.Data;
using Roam.Features;
using Roam.RestApi.DataTransferObjects;
using Roam.Services.Authentication;
using Roam.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Serilog;
using Polly;
using Polly.Registry;

namespace Roam.RestApi
{
    /// <summary>
    /// The Roam Mobile service layer on top of the raw HTTP API.  It wraps up some additional functionality, including:
    /// <ul>
    /// <li>Authentication (fetching auth tokens)</li>
    /// <li>Logging</li>
    /// <li>Resilience policies</li>
    /// </ul>
    /// </summary>
    public class RoamApiService : IRoamApiService
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IRestApiProvider _restApiProvider;
        /// <summary>
        /// Policies are looked up by the string name passed to DoApiCall, such as
        /// ResiliencePolicy.Standard or ResiliencePolicy.None, so each name used here must be
        /// registered.
        /// </summary>
        private readonly IReadOnlyPolicyRegistry<string> _resiliencePolicyRegistry;

        /// <summary>
        /// Gets the standard Roam API service, used in most situations.
        /// </summary>
        private IRoamApi RoamApi => _restApiProvider.For<IRoamApi>(100d);

        /// <summary>
        /// Gets a Roam API service that enables access to future changes that are not yet utilised by the stable Roam API.
        /// </summary>
        private IRoamApi ExtendedRoamApi => _restApiProvider.For<IRoamApi>(420d);
        /// <summary>
        /// Local store used to read filter and template hashes for delta requests and to write the
        /// link counts derived from responses.
        /// </summary>
        private readonly IRepository _repository;

        public RoamApiService(IAuthenticationService authenticationService, IRestApiProvider restApiProvider,
            IReadOnlyPolicyRegistry<string> resiliencePolicyRegistry, IRepository repository)
        {
            _authenticationService = authenticationService;
            _restApiProvider = restApiProvider;
            _resiliencePolicyRegistry = resiliencePolicyRegistry;
            _repository = repository;
            
        }

        /// <summary>
        /// Called once per DoApiCall, before the resilience policy runs, so every attempt of a call
        /// reuses the same header.
        /// </summary>
        private async Task<string> AuthHeader()
        {
            return await _authenticationService.GetAuthenticationHeader();
        }

        public async Task<string> GetCachedComponentData(string listViewBpdId,
            IEnumerable<string> filterIds, CancellationToken cancellationToken)
        {
            Log.Debug("GetCachedComponentData {listViewBpdId}.", listViewBpdId);

            if (filterIds == null)
                throw new ArgumentNullException(nameof(filterIds));

            // Duplicates are removed first; a null entry marks the request as unfiltered, while
            // null and whitespace IDs are dropped from the list sent. For example {"a", null, "a",
            // " "} gives nonBlankFilterIds {"a"} and isUnfiltered true.
            var filtersToSend = filterIds.Distinct().ToArray();
            var nonBlankFilterIds = filtersToSend.Where((filter) => !string.IsNullOrWhiteSpace(filter)).ToArray();
            bool isUnfiltered = filtersToSend.Any((filter) => filter == null);
            // Unlike GetComponentData this uses the None policy and always requests the full
            // cached data.
            return await DoApiCall(ResiliencePolicy.None,
                (header) => ExtendedRoamApi.GetCachedComponentData(
                    listViewBpdId, isUnfiltered, nonBlankFilterIds, header, cancellationToken), cancellationToken);
        }

        public async Task<ComponentDataDto> GetComponentData(string listViewBpdId,
            IEnumerable<string> filterIds, string lastDownloadTime, CancellationToken cancellationToken)
        {
            Log.Debug("ComponentData {listViewBpdId}.", listViewBpdId);

            if (filterIds == null)
                throw new ArgumentNullException(nameof(filterIds));
            
            
            // Same filter normalisation as GetCachedComponentData.
            var filtersToSend = filterIds.Distinct().ToArray();
            var nonBlankFilterIds = filtersToSend.Where((filter) => !string.IsNullOrWhiteSpace(filter)).ToArray();
            bool isUnfiltered = filtersToSend.Any((filter) => filter == null);
            // The delta request is used only when the feature is on and a previous download time
            // is given; otherwise the full component data is requested.
            if (Feature.IsEnabled<DeltaDownloadFeature>() && lastDownloadTime.HasValue())
            {
                // Hashes are keyed by filter ID and cover only the non-blank IDs; ToDictionary
                // throws if the repository returns the same FilterId twice.
                var filterHashes = _repository.GetFilterHashes(nonBlankFilterIds)
                    .ToDictionary(k => k.FilterId, v => v.Hash);


                return await DoApiCall(ResiliencePolicy.Standard,
                    (header) => ExtendedRoamApi.GetComponentDataDelta(
                    listViewBpdId, isUnfiltered, nonBlankFilterIds, lastDownloadTime, filterHashes, header, cancellationToken), cancellationToken);
            }

            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => ExtendedRoamApi.GetComponentData(
                listViewBpdId, isUnfiltered, nonBlankFilterIds, header, cancellationToken), cancellationToken);
        }

        public async Task<IDictionary<string, string>> GetFilterConditions(string[] filterId)
        {
            // The base client is used here, while component data and form definitions go through
            // ExtendedRoamApi.
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetFilterConditions(filterId, header));
        }

        public async Task<string> GetLanguages()
        {
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetLanguages(header));
        }

        public async Task<string> GetFormDefinitionList(bool includeSubforms)
        {
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetFormDefinitionList(includeSubforms, header));
        }

        public async Task<string> GetFormDefinition(string formId, string languageId)
        {
            Log.Debug("Form Definition {formId}.", formId);

            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => ExtendedRoamApi.GetFormDefinition(formId, languageId, header));
        }

        public async Task<Dictionary<string, FormDefinitionSecurityDto>> GetFormDefinitionSecurity()
        {
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetFormDefinitionSecurity(header));
        }

        /// <summary>
        /// The get questionnaire templates
        /// </summary>
        /// <param name="getAllModifications">Intention to pull all data.</param>
        /// <param name="getAllDeletions">Intention to pull all deleted templates.</param>
        /// <param name="getModificationsFrom">Sync from this date.</param>
        /// <param name="getDeletionsFrom">Deleted since this date.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        /// <returns>List of all updated and deleted templates.</returns>
        public async Task<Dictionary<string, TemplateDto>> GetQuestionnaireTemplates
        (
            bool getAllModifications, bool getAllDeletions, string getModificationsFrom, string getDeletionsFrom, CancellationToken cancellationToken
        )
        {
            // With no flag set and both dates null no request is made and null is returned, so
            // callers must handle a null result.
            if (getAllModifications || getAllDeletions || getModificationsFrom != null || getDeletionsFrom != null)
                return await DoApiCall(ResiliencePolicy.Standard, (header) =>
                    RoamApi.GetQuestionnaireTemplateUpdates(getAllModifications,
                    getAllDeletions,
                    getModificationsFrom,
                    getDeletionsFrom,
                    header, cancellationToken), cancellationToken);
            else
                return null;
        }

        public async Task<Dictionary<string, TemplateDto>> GetQuestionnaireTemplatesDeltas(CancellationToken cancellationToken)
        {
            // Every locally stored template is sent with its hash, a missing hash becoming an
            // empty string; duplicate UniqueId values would make ToDictionary throw.
            var hashes = _repository.GetQuestionnaireTemplates().ToDictionary(k => k.UniqueId, v => v.Hash ?? string.Empty);

            return await DoApiCall(ResiliencePolicy.Standard, (header) => 
                RoamApi.GetQuestionnaireTemplateDeltas(hashes, header, cancellationToken), cancellationToken);
        }

        public async Task<Dictionary<string, TemplateDto>> LegacyGetQuestionnaireTemplates(CancellationToken cancellationToken)
        {
            // With the feature enabled this delegates to the hash-based delta request instead of
            // fetching every template.
            if(Feature.IsEnabled<DeltaDownloadFeature>())
            {
                return await GetQuestionnaireTemplatesDeltas(cancellationToken);
            }
            return await DoApiCall(ResiliencePolicy.Standard, (header) => RoamApi.GetQuestionnaireTemplates(header, cancellationToken), cancellationToken);
        }

        public async Task<RecordDto> SaveForm(string formId, string data)
        {
            // No cancellation token is passed, so DoApiCall runs with the default token.
            return await DoApiCall(ResiliencePolicy.None,
                (header) => RoamApi.SaveForm(formId, true, data, header));
        }

        public async Task<ValidationResultsDto> ValidateRecord(string bpdId, string data)
        {
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.ValidateRecord(bpdId, data, header));
        }

        public async Task<RecordDto> GetRecord(string formId, string recordId)
        {
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetRecord(formId, recordId, true, header));
        }

        public async Task<string> GetImage(string imageId, bool isThumbnail)
        {
            // The flag is sent as a string, "True" or "False".
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetImage(imageId, isThumbnail.ToString(), header));
        }

        public async Task<Dictionary<string, JToken>> ProfileData()
        {
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.ProfileData(header));
        }

        public async Task<IEnumerable<MyTaskDto>> GetMyTasks(string languageId)
        {
            var result = await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetMyTasks(header, languageId));

            // The stored MyTasks count is updated only after a successful call; a failed call
            // throws before reaching here.
            UpdateLinkRecordCount(Data.Model.LinkCountType.MyTasks, result);

            return result;
        }

        private void UpdateLinkRecordCount(Data.Model.LinkCountType linkType, IEnumerable<MyTaskDto> records)
        {
            // Sums each task's record total, skipping tasks whose Records is null; e.g. totals 3
            // and 4 plus one task without Records give 7. Enumerable.Sum over nullable ints
            // ignores nulls, so an empty list yields 0.
            var count = records.Sum((mt) => mt.Records?.Total) ?? 0;
            _repository.UpdateLinkCount(linkType, count);
        }

        public async Task<IEnumerable<LocationAwareDto>> GetLocationAwareRecords(string languageId, double latitude, double longitude)
        {
            var result = await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetLocationAwareRecords(header, languageId, latitude, longitude));

            UpdateLinkRecordCount(Data.Model.LinkCountType.LocationAware, result);

            return result;
        }

        public async Task<string> RegisterDevice(DeviceRegistrationDto deviceRegistration)
        {
            return await DoApiCall(ResiliencePolicy.None,
                (header) => RoamApi.RegisterDevice(deviceRegistration, header));
        }

        public async Task<string> DeregisterDevice(DeviceRegistrationDeleteDto deviceRegistration)
        {
            return await DoApiCall(ResiliencePolicy.None,
                (header) => RoamApi.DeregisterDevice(deviceRegistration, header));
        }

        public async Task<NotificationResultsDto> GetNotifications(int offset, int limit)
        {
            var result = await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetNotifications(header, offset, limit));

            // The locally held unread count is replaced with the server's figure on every fetch.
            _repository.UpdateLinkCount(Data.Model.LinkCountType.UnreadNotifications, result.UnreadCount);

            return result;
        }

        public async Task<NotificationDto> GetNotification(string notificationId)
        {
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetNotification(header, notificationId));
        }

        public async Task<string> MarkNotificationAsRead(string notificationId)
        {
            var result = await DoApiCall(ResiliencePolicy.None,
                (header) => RoamApi.MarkNotificationAsRead(header, notificationId));

            //Update record count
            var unreadLinkCount = _repository.GetLinkCount(Data.Model.LinkCountType.UnreadNotifications);
            // The local count is decremented instead of refetched, floored at zero so it never
            // goes negative: 1 becomes 0 and 0 stays 0. This runs only after the server call
            // succeeded.
            var currentUnreadCount = unreadLinkCount.Count;
            currentUnreadCount = currentUnreadCount > 0 ? currentUnreadCount - 1 : 0;
            unreadLinkCount.Count = currentUnreadCount;

            _repository.InsertOrReplace(unreadLinkCount);
            
            return result;
        }

        public async Task<IEnumerable<LookupResponseDto>> GetLookups(IEnumerable<LookupRequestDto> lookups)
        {
            return await DoApiCall(ResiliencePolicy.Standard,
                (header) => RoamApi.GetLookups(lookups, header));
        }
        /// <summary>
        /// The header is fetched once outside the policy, so every attempt the policy makes reuses
        /// it. CallerMemberName supplies the public caller's name, which is passed on so the timing
        /// logs name that method rather than DoApiCall.
        /// </summary>
        private async Task<T> DoApiCall<T>(string resiliencePolicy, Func<string, Task<T>> apiCall, CancellationToken cancellationToken = default, [CallerMemberName]string methodName = null)
        {
            var header = await AuthHeader();
            var policy = _resiliencePolicyRegistry.Get<IAsyncPolicy>(resiliencePolicy);
            // The policy's context argument is ignored; the cancellation token goes to the policy,
            // while the API call itself only sees a token if the caller's lambda captured one.
            return await policy.ExecuteAsync(_ => DoApiCallWithTimingInfo(() => apiCall.Invoke(header), methodName), cancellationToken);
        }
        private async Task<T> DoApiCallWithTimingInfo<T>(Func<Task<T>> apiCall, [CallerMemberName]string methodName = null)
        {
            // Started before the call and stopped in finally, so the elapsed time is logged
            // whether the call returns or throws.
            var watch = Stopwatch.StartNew();

            try
            {
                Log.Debug("Starting Roam API call {methodName}.", methodName);

                return await apiCall.Invoke();
            }
            catch (HttpRequestException e)
            {
                Log.Error(e, e.Message);

                // Any HTTP failure is checked for pinning; a pinning failure forces logout before
                // the exception is rethrown.
                await CheckForCertPinningFailure(e);

                throw;
            }
            catch (OperationCanceledException e)
            {
                Log.Error(e, e.Message);

                // Cancellations are checked only when the message names a pinning failure, so
                // ordinary cancellations are just logged and rethrown.
                if(e.Message.Contains("Certificate pinning failure"))
                    await CheckForCertPinningFailure(e);

                throw;
            }
            catch (AggregateException e) when (e.InnerExceptions?.Any() ?? false)
            {
                // Only aggregates with at least one inner exception reach this handler; others
                // fall through to the general one.
                Log.Error(e, e.Message);

                foreach (var innerException in e.InnerExceptions)
                {
                    await CheckForCertPinningFailure(e);
                    throw;
                }

                throw;
            }
            catch (Exception e)
            {
                // Every other exception is logged and rethrown unchanged.
                Log.Error(e, e.Message);
                throw;
            }
            finally
            {
                watch.Stop();

                Log.Debug("Roam API call {methodName} took {elapsedMs} milliseconds.", methodName, watch.ElapsedMilliseconds);
            }
        }

        private async Task CheckForCertPinningFailure(Exception e)
        {
            // On a pinning failure the running App is told to force a logout; the caller still
            // rethrows the original exception afterwards.
            if (e.IsPinningFailureException())
                await (Application.Current as App).ForceLogout();
        }

        public async Task<Dictionary<string, TemplateDto>> GetWalkthroughTemplates
        (
            bool getAllModifications, bool getAllDeletions, string getModificationsFrom, string getDeletionsFrom, CancellationToken cancellationToken
        )
        {
            // Same rule as GetQuestionnaireTemplates: without a flag or date no request is made
            // and null is returned.
            if (getAllModifications || getAllDeletions || getModificationsFrom != null || getDeletionsFrom != null)
                return await DoApiCall(ResiliencePolicy.Standard, (header) => RoamApi.GetWalkthroughTemplateUpdates(
                    getAllModifications,
                    getAllDeletions,
                    getModificationsFrom,
                    getDeletionsFrom,
                    header, cancellationToken), cancellationToken);
            else
                return null;
        }
    }
}
