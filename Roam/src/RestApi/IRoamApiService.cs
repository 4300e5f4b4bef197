/*
 * Lists the app-facing REST operations without any Authorization argument, so callers never handle
 * the header value. Several signatures are reshaped compared with IRoamApi. Filter ids are taken
 * as any sequence rather than an array, and the thumbnail flag is a bool where IRoamApi takes a
 * string.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Roam.RestApi.DataTransferObjects;

namespace Roam.RestApi
{
    public interface IRoamApiService
    {
        Task<string> GetCachedComponentData(string listViewBpdId, IEnumerable<string> filterIds, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the IRoamApi calls, this takes neither an unfiltered flag nor filter hashes;
        /// lastDownloadTime is the only extra input.
        /// </summary>
        Task<ComponentDataDto> GetComponentData(string listViewBpdId, IEnumerable<string> filterIds, string lastDownloadTime, CancellationToken cancellationToken);
        Task<IDictionary<string, string>> GetFilterConditions(string[] filterId);
        Task<string> GetLanguages();
        Task<string> GetFormDefinitionList(bool includeSubforms);
        Task<string> GetFormDefinition(string formId, string languageId);
        Task<Dictionary<string, FormDefinitionSecurityDto>> GetFormDefinitionSecurity();
        /// <summary>
        /// Of the three questionnaire-template methods, only this one takes the modification and
        /// deletion flags and from-strings; GetWalkthroughTemplates takes them too.
        /// </summary>
        Task<Dictionary<string, TemplateDto>> GetQuestionnaireTemplates(bool getAllModifications, bool getAllDeletions, string getModificationsFrom, string getDeletionsFrom, CancellationToken cancellationToken);
        Task<Dictionary<string, TemplateDto>> GetQuestionnaireTemplatesDeltas(CancellationToken cancellationToken);
        Task<Dictionary<string, TemplateDto>> LegacyGetQuestionnaireTemplates(CancellationToken cancellationToken);
        Task<RecordDto> SaveForm(string formId, string data);
        Task<ValidationResultsDto> ValidateRecord(string bpdId, string data);
        Task<RecordDto> GetRecord(string formId, string recordId);
        Task<string> GetImage(string imageId, bool isThumbnail);
        Task<Dictionary<string, JToken>> ProfileData();
        Task<IEnumerable<MyTaskDto>> GetMyTasks(string languageId);
        Task<string> RegisterDevice(DeviceRegistrationDto deviceRegistration);
        Task<string> DeregisterDevice(DeviceRegistrationDeleteDto deviceRegistration);
        Task<NotificationResultsDto> GetNotifications(int offset, int limit);
        Task<NotificationDto> GetNotification(string notificationId);
        Task<string> MarkNotificationAsRead(string notificationId);
        Task<IEnumerable<LookupResponseDto>> GetLookups(IEnumerable<LookupRequestDto> lookups);
        Task<IEnumerable<LocationAwareDto>> GetLocationAwareRecords(string languageId, double latitude, double longitude);
        Task<Dictionary<string, TemplateDto>> GetWalkthroughTemplates(bool getAllModifications, bool getAllDeletions, string getModificationsFrom, string getDeletionsFrom, CancellationToken cancellationToken);
    }
}
