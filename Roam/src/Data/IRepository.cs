/*
 * Contract for the app's local store, covering transactions, server and login settings, form
 * definitions, records and their values, reference data, lookups, matrices, files, templates and
 * logs. Most members read or write directly. The Get...Action and Get...Actions members instead
 * return Action delegates whose types fit RunActionsInTransaction's List<Action> parameter, so a
 * caller can gather several writes before running them as one batch. Conditions are checked
 * through IsConditionTrue, either from a record id alone or with the record values supplied.
 */
using Newtonsoft.Json.Linq;
using Roam.Conditions;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Data.QueryBuilder;
using Roam.Services.Authentication;
using System;
using System.Collections.Generic;

namespace Roam.Data
{
    public interface IRepository
    {
        #region Transactions

        /// <summary>
        /// Begin opens a transaction that a later Commit or Rollback ends. Follow each Begin with
        /// exactly one of them on every path, including exception paths, for example from a
        /// try/finally.
        /// </summary>
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        /// <summary>
        /// Takes its work as a list of delegates. The Get...Actions members below return exactly
        /// this List&lt;Action&gt; type, and the single-Action results can be added to the same
        /// list.
        /// </summary>
        void RunActionsInTransaction(List<Action> actionsToRun);

        #endregion Transactions

        #region Username/Password Querying and Updating

        string GetServerUrl();
        string GetServerRestUrl();
        void UpdateServerUrl(string url);

        void UpdateCredentials(string username, string password);

        (string username, string password) GetCredentials();

        void UpdateLoginStatus(bool loggedIn);

        string GetUserId();

        void UpdateUserId(string userId);

        #endregion Username/Password Querying and Updating

        #region Bms Metadata/Form Definition Querying and Updating

        /// <summary>
        /// The local time is a nullable DateTimeOffset while its server counterpart below is a
        /// plain string, so comparing the two needs a null check and parsing first.
        /// </summary>
        DateTimeOffset? GetLastReferenceDataUpdateLocalTime();

        string GetLastReferenceDataUpdateServerTime();

        void DeleteExisitingFormDefinitionData();

        void ResetAllData();

        /// <summary>
        /// Its string-to-string signature matches ProfileValueProvider, so this method can be
        /// passed wherever that delegate is expected.
        /// </summary>
        string GetProfileValue(string profileField);

        /// <summary>
        /// These four template timestamps are nullable, so callers must handle a missing value
        /// before comparing or formatting them.
        /// </summary>
        DateTime? GetQuestionnaireTemplatesLastModified();

        DateTime? GetQuestionnaireTemplatesLastDeleted();

        DateTime? GetWalkthroughTemplatesLastModified();

        DateTime? GetWalkthroughTemplatesLastDeleted();

        /// <summary>
        /// Writes profile data as raw JToken values keyed by field, while GetProfileValue above
        /// reads single values back as strings.
        /// </summary>
        void UpdateProfileData(Dictionary<string, JToken> profileData);

        #endregion Bms Metadata/Form Definition Querying and Updating

        #region General Querying and Updating

        /// <summary>
        /// info and exception are optional, so Log(level) alone is a valid call. Levels run from
        /// Verbose 0 to Fatal 5.
        /// </summary>
        void Log(OperationLogLevel level, string info = null, Exception exception = null);

        /// <summary>
        /// The value is typed object, so any type is accepted here; how it is stored under the key
        /// is left to the implementation.
        /// </summary>
        void SaveSetting(RoamSetting key, object value);

        IEnumerable<AlvovexFormField> GetComponentLookupFormFields();

        void DeleteAll<T>();

        void Delete<T>(T item);

        void InsertOrReplace<T>(T item);

        /// <summary>
        /// This throws an exception if you attempt to insert a second record with the same primary key into the database.
        /// To update an existing record use InsertOrReplace instead
        /// </summary>
        /// <param name="item"></param>
        void Insert<T>(T item);

        /// <summary>
        /// These non-generic overloads win over Insert&lt;T&gt; when the argument's static type is
        /// exactly AlvovexRecordRefData or AlvovexRecordLookupValue. If the argument is held in a
        /// variable typed as object, Insert&lt;T&gt; is chosen instead.
        /// </summary>
        void Insert(AlvovexRecordRefData recordRefData);

        void Insert(AlvovexRecordLookupValue recordLookupValue);

        void InsertAll<T>(IEnumerable<T> items);

        void UpdateAll<T>(IEnumerable<T> items);

        #endregion General Querying and Updating

        #region Form and Record Value Querying and Updating

        bool IsConditionTrue(string recordId, ICondition condition);

        /// <summary>
        /// This overload takes the same recordId and record-value pair that ICondition.Evaluate
        /// takes. The overload above takes only the record id.
        /// </summary>
        bool IsConditionTrue(string recordId, IEnumerable<AlvovexRecordValue> recordValues, ICondition condition);

        /// <summary>
        /// excludeSubforms defaults to false, so GetForm(id) does not ask to exclude subforms.
        /// </summary>
        AlvovexForm GetForm(string uniqueId, bool excludeSubforms = false);

        void UpdateLoginType(LoginType loginType);

        LoginType GetLoginType();

        IEnumerable<AlvovexFormSection> GetSections(AlvovexForm form);

        IEnumerable<AlvovexFormSection> GetSectionsToUpload(AlvovexForm form, string recordId);

        AlvovexRecord GetCurrentlyEditedRecord();

        AlvovexRecord GetCurrentlyEditedRecord(AlvovexForm form);

        AlvovexRecord NewRecord(AlvovexForm form, AlvovexRecord parentRecord);

        IList<AlvovexRecord> GetSubformRecords(AlvovexForm form, AlvovexRecord parentRecord);

        IList<AlvovexRecord> GetQuestionRelatedRecords(AlvovexForm form, AlvovexRecord parentRecord, AlvovexFormField linkField, JObject linkData);

        IEnumerable<AlvovexFormField> GetDynamicChildFields(AlvovexFormField field);

        IEnumerable<AlvovexFormField> GetFields(AlvovexFormSection section);

        IEnumerable<AlvovexFormField> GetFields(string formUniqueId);

        IEnumerable<AlvovexFormField> GetSearchableFields(string formId);

        AlvovexMatrix GetMatrix(string columnAxisId, string rowAxisId);

        /// <summary>
        /// Its string-to-AlvovexFormField signature matches FormFieldProvider, so it can serve as
        /// that delegate by method group.
        /// </summary>
        AlvovexFormField GetFormField(string uniqueId);

        void Update(object obj);

        void Update(AlvovexRecordValue recordValue);

        /// <summary>
        /// This method does not fit RefDataRecordProvider. That delegate takes recordId first plus
        /// a list id string, while this method takes a field first and recordId last.
        /// </summary>
        IEnumerable<AlvovexRefDataRecord> GetSelectedReferentialData(AlvovexFormField field, IEnumerable<string> selectedIds, string recordId);

        bool IsReferentialDataHierarchy(string listId);

        bool HasLocationData(string listId);

        AlvovexFormField GetRelatedFormFieldOfType(RoamFormFieldType type, AlvovexFormField relatedField);

        AlvovexRecordValue GetRecordValue(AlvovexRecord record, AlvovexFormField field);

        byte[] LoadPhotoData(string fileName, bool thumbnail);

        byte[] LoadFileData(string fileName);

        void DeleteSavedRecord(AlvovexRecord record);

        void DeletePhotoFiles(string photoId);

        void DeleteAttachmentFile(string fileId);

        void ResizePhotoAndCreateThumbnail(byte[] photoData, string fileName);

        void SaveAttachmentFile(byte[] fileData, string fileName);

        void SaveFormIcon(byte[] iconData, string fileName);

        byte[] GetFormIcon(string fileName);

        void DeleteFile(string fileName);

        // Lookup related methods
        AlvovexLookup GetLookup(string uniqueId);

        AlvovexLookup GetLookup(AlvovexFormField field);

        IList<AlvovexRefDataRecord> GetReferentialData(string recordId, AlvovexFormField field, string searchFor);

        IList<AlvovexRefDataRecord> GetReferentialDataFromBmsId(string recordId, AlvovexFormField field, string searchForBmsId);

        IList<AlvovexOperationLog> GetOperationLogs();

        IList<AlvovexOperationLog> GetOperationLogsLast48Hours();

        IList<AlvovexRecord> GetUploadedRecords();

        IList<AlvovexRecord> GetRecordsAwaitingUploadOrCurrentlyUploading();

        /// <summary>
        /// record and selectedValues default to null, so GetLookupValues(field) is a complete call.
        /// </summary>
        IEnumerable<AlvovexLookupValue> GetLookupValues(AlvovexFormField field, AlvovexRecord record = null, string[] selectedValues = null);

        IEnumerable<AlvovexLookupValue> GetLookupValues(string lookupUniqueId);

        IEnumerable<AlvovexLookupValue> GetSelectedLookupValues(AlvovexFormField field, IEnumerable<string> selectedIds, string recordId);

        AlvovexMatrixResult GetMatrixResult(string resultValue);

        AlvovexMatrixResult GetMatrixResult(string columnValue, string rowValue);

        AlvovexMatrixAxis GetMatrixAxis(string matrixId, int axisNo);

        /// <summary>
        /// TDataModel must derive from TemplateBasedDataModel. The new() constraint lets an
        /// implementation create instances with new TDataModel().
        /// </summary>
        IList<TDataModel> GetMatchingTemplateBasedTemplates<TDataModel>(AlvovexFormField field, AlvovexRecord record) where TDataModel : TemplateBasedDataModel, new();

        void DeleteQuestionnairePhotos(JObject questionnaireData);

        IList<AlvovexRefDataRecord> GetReferentialDataWithLocation(string recordId, AlvovexFormField field);

        AlvovexRefDataRecord GetReferentialDataParent(AlvovexFormField field, AlvovexRefDataRecord child);

        IList<AlvovexRefDataRecord> GetReferentialDataChildren(AlvovexFormField field, AlvovexRefDataRecord parent);

        IList<AlvovexMatrixValue> GetAxisValues(AlvovexMatrixAxis axis);

        IEnumerable<AlvovexForm> GetMainForms();

        IEnumerable<AlvovexForm> GetSearchableForms();

        IList<AlvovexRecord> GetInProgressRecords();

        AlvovexRecord GetNextRecordToUpload();

        void ResetUploadingRecords();

        void SetFilterCondition(string filterId, string condition);

        void DeleteOnlineRecords();

        bool hasPhoto(string photoId);

        IEnumerable<AlvovexFile> GetFilesForRecord(string recordId, string fieldId);

        /// <summary>
        /// With params, callers can list ids directly or pass an array. A call with no arguments
        /// gives an empty array, not null.
        /// </summary>
        void ClearValidationForRecords(params string[] recordIds);

        string GetWebAppVersion();

        void UpdateWebAppVersion(string version);

        string GetPushNotificationServiceToken();

        void UpdatePushNotificationServiceToken(string token);

        string GetOrCreateInstallationId();

        /// <summary>
        /// Read counterpart of UpdatePnsTokenSyncStatus below; both carry a single bool.
        /// </summary>
        bool GetPnsTokenSyncStatus();

        void UpdatePnsTokenSyncStatus(bool isSynced);

        IEnumerable<AlvovexRecordValidationError> GetRecordValidationErrors(AlvovexRecord record);

        IEnumerable<RecordHierarchyPath> GetRecordHierarchyPaths(AlvovexRecord record);

        AlvovexRecordValue GetRecordValueById(string recordValueId);

        void RestoreOnlineRecord(AlvovexRecord record);

        void SetSubformRecordValueDirtyFlag(AlvovexRecord record, AlvovexForm subform, bool isDirty);

        /// <summary>
        /// The argument is grouped by list id, each key holding that list's relationship strings,
        /// so one call can cover several lists.
        /// </summary>
        void DeleteBatchedReferentialDataForList(
            Dictionary<string, IEnumerable<string>> relationshipsGroupedByListId);

        IReadOnlyCollection<AlvovexRefDataRecord> GetReferentialDataForList(string listId);

        IEnumerable<AlvovexFilterHash> GetFilterHashes(string[] filterIds);

        IEnumerable<AlvovexForm> GetAllForms();

        void DeleteFormDefinitionData(string formId);

        void DeleteOrphanFormDefinitionData();

        IEnumerable<AlvovexQuestionnaireTemplate> GetQuestionnaireTemplates();

        bool IsHierarchicalListView(string listViewId);

        /// <summary>
        /// Any existing items that are in part of the specified hierarchy but are identified as being
        /// its root will be demoted and the special addition will identify root member of the hierarchy.
        /// </summary>
        /// <param name="listId">An identifier for the type of list it identifies a collection of hierarchies.</param>
        void PromoteOrphanedHierarchicalReferentialData(string listId);

        AlvovexRefDataRecord GetReferentialDataRecord(string uniqueId);

        bool HasReferentialData(string listId);

        IEnumerable<AlvovexUploadHistory> GetAllUploadHistoryItems();

        void PruneUploadHistoryTable();

        IEnumerable<AlvovexLookup> GetFilteredLookups();

        IEnumerable<AlvovexRecordPageVisibility> GetAlvovexRecordPageVisibilityRecords(string recordId);

        AlvovexRecord GetAlvovexRecord(string recordId);

        void UpdateRetryConnectivityLength(int retryConnectivityLength);

        int GetRetryConnectivityLength();

        bool SkipJailbreakCheck();

        bool CheckExpiredPassword();

        string GetSelectedQRTargetValueId(string listId, string attrib, string value);

        List<string> GetQRCodeTargetAttribs(string listId);

        int GetDeltaDownloadFrequency();

        int GetMaxDaysWithoutDeltaDownload();

        /// <summary>
        /// Whatever the returned delegates do happens only when they are invoked, for example
        /// through RunActionsInTransaction.
        /// </summary>
        List<Action> GetDeleteReferentialDataForRecordListActions(string listId,
            IEnumerable<string> bmsIds, IEnumerable<string> relationships, bool deleteRecord);

        List<Action> GetUpdateHierarchyPathActions(IReadOnlyCollection<AlvovexRefDataRecord> refDataRecords);

        List<Action> GetInsertOrReplaceAllActions<T>(IEnumerable<T> items);

        /// <summary>
        /// Single-Action factories like this one can be added to a List&lt;Action&gt; next to the
        /// list-returning factories before the batch is run.
        /// </summary>
        Action GetInsertOrUpdateAction(AlvovexRefDataRecord dataRecord);

        Action GetInsertAction<T>(T item);

        Action GetInsertAllAction<T>(IEnumerable<T> items);

        List<Action> GetInsertAllIgnoreErrorsActions<T>(IEnumerable<T> items);

        List<Action> GetDeleteActions<T>(string[] primaryKeys);

        DateTimeOffset? GetLastFormsUpdateDateTime();

        int GetAttachmentsMaxSize();

        string GetAttachmentsWhitelist();

        /// <summary>
        /// There are two overloads. This one also takes the file uids to keep active; the other
        /// takes only the template uid.
        /// </summary>
        Action GetRemoveDeletedTemplateFilesAction(string templateUid,
            IEnumerable<string> activeFileUids);

        Action GetRemoveDeletedTemplateFilesAction(string templateUid);

        List<Action> GetInsertOrUpdateTemplateFilesAction(IEnumerable<AlvovexTemplateFile> files);

        byte[] GetTemplateFileBytes(string fileUid);

        string[] GetAccentColorCodes();

        /// <summary>
        /// Both this method and GetLinkCount are keyed by LinkCountType, which has three members.
        /// </summary>
        void UpdateLinkCount(LinkCountType link, int count);

        AlvovexLinkCount GetLinkCount(LinkCountType link);

        void DeleteExistingReferentialData();

        #endregion Form and Record Value Querying and Updating
    }
}
