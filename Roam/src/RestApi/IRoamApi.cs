/*
 * Declares the server's REST endpoints for Refit, which builds the HTTP client from these
 * attributes, so each method call becomes one request to the path shown, relative to the client's
 * base address. A parameter with no attribute and no matching {placeholder} in the path goes into
 * the query string under its own name. [Body] parameters become the request content. Every method
 * takes the Authorization header value from its caller. Methods typed Task<string> hand back the
 * raw response body, and the others deserialize it into the declared type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Refit;
using Roam.RestApi.DataTransferObjects;

namespace Roam.RestApi
{
    public interface IRoamApi
    {
        /// <summary>
        /// listViewBpdId and unfiltered go into the query by name. CollectionFormat.Multi repeats
        /// the key once per filter, so {"a","b"} becomes filterId=a&amp;filterId=b. The token
        /// cancels the request.
        /// </summary>
        [Get("/rest/roam/componentData")]
        Task<ComponentDataDto> GetComponentData(string listViewBpdId,
                                                bool unfiltered,
                                                [Query(CollectionFormat.Multi)] string[] filterId,
                                                [Header("Authorization")] string authorization,
                                                CancellationToken cancellationToken);

        /// <summary>
        /// Sends the same query as GetComponentData but to a different path, and returns the body
        /// as a raw string instead of a ComponentDataDto.
        /// </summary>
        [Get("/rest/roam/cachedComponentData")]
        Task<string> GetCachedComponentData(string listViewBpdId,
                                            bool unfiltered,
                                            [Query(CollectionFormat.Multi)] string[] filterId,
                                            [Header("Authorization")] string authorization,
                                            CancellationToken cancellationToken);

        /// <summary>
        /// Posts to the same path that GetComponentData reads with GET. lastDownloadTime travels in
        /// the query string, while filterHashes is serialized as the JSON body, one string value
        /// per key.
        /// </summary>
        [Post("/rest/roam/componentData")]
        Task<ComponentDataDto> GetComponentDataDelta(string listViewBpdId,
                                                     bool unfiltered,
                                                     [Query(CollectionFormat.Multi)] string[] filterId,
                                                     string lastDownloadTime,
                                                     [Body] Dictionary<string, string> filterHashes,
                                                     [Header("Authorization")] string authorization,
                                                     CancellationToken cancellationToken);

        /// <summary>
        /// Takes no cancellation token, so a caller cannot cancel this request.
        /// </summary>
        [Get("/rest/roam/filterConditions")]
        Task<IDictionary<string, string>> GetFilterConditions([Query(CollectionFormat.Multi)] string[] filterId,
                                                              [Header("Authorization")] string authorization);

        /// <summary>
        /// The whole lookups sequence is serialized as one JSON array body, and the reply is read
        /// back as a sequence of LookupResponseDto.
        /// </summary>
        [Post("/rest/roam/simpleLookups")]
        [Headers("Content-Type: application/json")]
        Task<IEnumerable<LookupResponseDto>> GetLookups([Body] IEnumerable<LookupRequestDto> lookups, [Header("Authorization")] string authorization);

        /// <summary>
        /// The Accept header asks for XML while the return type is string, so the XML text reaches
        /// the caller unparsed.
        /// </summary>
        [Get("/rest/roam/languages")]
        [Headers("Accept: application/xml")]
        Task<string> GetLanguages([Header("Authorization")] string authorization);

        /// <summary>
        /// includeSubforms is sent as a query flag. As with GetLanguages, the XML comes back as raw
        /// text.
        /// </summary>
        [Get("/rest/roam/MBPDList")]
        [Headers("Accept: application/xml")]
        Task<string> GetFormDefinitionList(bool includeSubforms, [Header("Authorization")] string authorization);

        /// <summary>
        /// bpdid and languageId are both query parameters, so each call fetches one form definition
        /// in one language.
        /// </summary>
        [Get("/rest/roam/MBPDDefinitions")]
        [Headers("Accept: application/xml")]
        Task<string> GetFormDefinition(string bpdid, string languageId, [Header("Authorization")] string authorization);

        [Get("/rest/roam/MBPDDefinitions/security")]
        [Headers("Accept: application/json")]
        Task<Dictionary<string, FormDefinitionSecurityDto>> GetFormDefinitionSecurity([Header("Authorization")] string authorization);

        /// <summary>
        /// Fetches all templates with one GET. The POST on the same path below sends hashes
        /// instead.
        /// </summary>
        [Get("/rest/roam/QuestionnaireTemplates")]
        [Headers("Accept: application/json")]
        Task<Dictionary<string, TemplateDto>> GetQuestionnaireTemplates([Header("Authorization")] string authorization, CancellationToken cancellationToken);
        
        /// <summary>
        /// Uses the same path as the GET above but with POST: the hashes dictionary goes as a JSON
        /// body, and both Accept and Content-Type are set to JSON.
        /// </summary>
        [Post("/rest/roam/QuestionnaireTemplates")]
        [Headers("Accept: application/json", "Content-Type: application/json")]
        Task<Dictionary<string, TemplateDto>> GetQuestionnaireTemplateDeltas([Body] Dictionary<string, string> hashes, [Header("Authorization")] string authorization, CancellationToken cancellationToken);
        
        /// <summary>
        /// Both booleans and both from-strings are sent as query parameters. The result has the
        /// same shape as the other template calls.
        /// </summary>
        [Get("/rest/roam/QuestionnaireTemplateUpdates")]
        [Headers("Accept: application/json")]
        Task<Dictionary<string, TemplateDto>> GetQuestionnaireTemplateUpdates(bool getAllModifications,
                                                                              bool getAllDeletions, 
                                                                              string getModificationsFrom,
                                                                              string getDeletionsFrom, 
                                                                              [Header("Authorization")] string authorization, 
                                                                              CancellationToken cancellationToken);
        
        /// <summary>
        /// bpdId and includeAllAttachments go into the query. The data string is sent as the
        /// content as it stands, labelled JSON by the header, so the caller supplies text that is
        /// already serialized.
        /// </summary>
        [Post("/rest/roam/saveForm")]
        [Headers("Content-Type: application/json")]
        Task<RecordDto> SaveForm(string bpdId, bool includeAllAttachments, [Body] string data, [Header("Authorization")] string authorization);

        /// <summary>
        /// formId fills the {formId} segment, and AliasAs sends recordId under the query name
        /// objInstanceId. For example, formId "F1" and recordId "R9" give
        /// /rest/roam/form/F1?objInstanceId=R9, plus the includeAllAttachments flag.
        /// </summary>
        [Get("/rest/roam/form/{formId}")]
        [Headers("Accept: application/json")]
        Task<RecordDto> GetRecord(string formId, [AliasAs("objInstanceId")] string recordId, bool includeAllAttachments, [Header("Authorization")] string authorization);

        /// <summary>
        /// imageId fills the path. isThumbnail is a string sent as the thumbnail query value, so
        /// the caller chooses its exact text.
        /// </summary>
        [Get("/rest/roam/file/{imageId}")]
        [Headers("Accept: application/json")]
        Task<string> GetImage(string imageId, [AliasAs("thumbnail")] string isThumbnail, [Header("Authorization")] string authorization);
        
        /// <summary>
        /// Profile data arrives as a map from keys to raw JSON tokens, which leaves each value's
        /// shape to the caller.
        /// </summary>
        [Get("/rest/roam/profileData")]
        Task<Dictionary<string, JToken>> ProfileData(
             [Header("Authorization")] string authorization);
        
        [Get("/rest/roam/mytasks")]
        Task<IEnumerable<MyTaskDto>> GetMyTasks(
            [Header("Authorization")] string authorization, string languageId);

        /// <summary>
        /// languageId, latitude and longitude are all sent as query parameters.
        /// </summary>
        [Get("/rest/roam/locationaware")]
        Task<IEnumerable<LocationAwareDto>> GetLocationAwareRecords([Header("Authorization")] string authorization, string languageId, double latitude, double longitude);

        /// <summary>
        /// bpdId fills the path. As with SaveForm, data is sent as given with a JSON content type.
        /// </summary>
        [Post("/rest/roam/form/validation/{bpdId}")]
        [Headers("Content-Type: application/json")]
        Task<ValidationResultsDto> ValidateRecord(string bpdId, [Body] string data, [Header("Authorization")] string authorization);

        /// <summary>
        /// The DTO is serialized as JSON, and the response body is returned as a raw string.
        /// </summary>
        [Post("/rest/roam/device/registration")]
        [Headers("Content-Type: application/json")]
        Task<string> RegisterDevice([Body] DeviceRegistrationDto deviceRegistration, [Header("Authorization")] string authorization);

        /// <summary>
        /// Unlike registration, this posts a different DTO type to the unregister path.
        /// </summary>
        [Post("/rest/roam/device/unregister")]
        [Headers("Content-Type: application/json")]
        Task<string> DeregisterDevice([Body] DeviceRegistrationDeleteDto deviceRegistration, [Header("Authorization")] string authorization);
        
        /// <summary>
        /// offset and limit go into the query string for paging.
        /// </summary>
        [Get("/rest/roam/systemNotification/list")]
        Task<NotificationResultsDto> GetNotifications([Header("Authorization")] string authorization, int offset, int limit);

        [Get("/rest/roam/systemNotification")]
        Task<NotificationDto> GetNotification([Header("Authorization")] string authorization, string notificationId);

        /// <summary>
        /// A POST with no body: notificationId travels in the query string.
        /// </summary>
        [Post("/rest/roam/systemNotification/read")]
        Task<string> MarkNotificationAsRead([Header("Authorization")] string authorization, string notificationId);
        
        /// <summary>
        /// Uses the same query parameters and result shape as GetQuestionnaireTemplateUpdates, on
        /// the walkthrough path.
        /// </summary>
        [Get("/rest/roam/WalkthroughTemplateUpdates")]
        [Headers("Accept: application/json")]
        Task<Dictionary<string, TemplateDto>> GetWalkthroughTemplateUpdates(bool getAllModifications,
                                                                                  bool getAllDeletions,
                                                                                  string getModificationsFrom,
                                                                                  string getDeletionsFrom,
                                                                                  [Header("Authorization")] string authorization,
                                                                                  CancellationToken cancellationToken);
    }
}
