/*
 * Gives the app one data-access entry point over a local SQLite store. Most members pass straight
 * through to a RoamDB instance built in the constructor, which shares one SQLiteConnection with
 * the action builders here. A few setting values (server URL, login type, web app version, push
 * token and its sync status) are memoised in a concurrent dictionary; each Update method removes
 * its cache entry before saving, so the next read goes back to the database. The Get...Action(s)
 * methods run no SQL at once: they return delegates that the caller gathers and then hands to
 * RunActionsInTransaction, so a whole batch commits or fails together. ResetAllData clears
 * records, referential data, templates, form definitions and profile rows, then nulls the
 * sync-related settings.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Roam.Conditions;
using Roam.Data.FormDataUpdates;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Features;
using Roam.Services;
using Roam.Services.Authentication;
using Roam.Utils;
using SQLite;

namespace Roam.Data
{
    public class Repository : IRepository
    {
        /// <summary>
        /// Keys into _cache only, not setting names. Each cached getter and its Update method must
        /// use the same key, or an update would leave a stale value in the cache.
        /// </summary>
        private const string ServerAddressKey = "ServerAddressKey";
        private const string LoginTypeKey = "LoginTypeKey";
        private const string WebAppVersionKey = "WebAppVersionKey";
        private const string PushNotificationServiceTokenKey = "PushNotificationServiceTokenKey";
        private const string PnsTokenSyncStatusKey = "PnsTokenSyncStatusKey";

        /// <summary>
        /// RoamDB and the action builders below use this same connection, so delegates that call
        /// _connection directly take part in transactions begun through _roamDb.
        /// </summary>
        private readonly RoamDB _roamDb;
        private readonly SQLiteConnection _connection;
        private readonly IFileUtils _fileUtils;
        /// <summary>
        /// Both patterns are anchored with $ and ignore case, so they only strip "/ws/mobile" or
        /// "/main" from the very end of the URL. ToRestUrl applies them in this order.
        /// </summary>
        private readonly Regex[] _urlSuffixesToRemove = { new Regex(@"/ws/mobile$", RegexOptions.IgnoreCase), new Regex(@"/main$", RegexOptions.IgnoreCase) };

        /// <summary>
        /// Filled only through GetFromCache and emptied only through InvalidateCacheItem. Nothing
        /// expires, so an entry holds until its matching Update method runs. Null results are
        /// stored as well.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _cache = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// The connection is fetched once here and reused for the whole life of the repository.
        /// </summary>
        public Repository(IFileUtils fileUtils, ISQLite database, IEncryptionService encryptionService)
        {
            _fileUtils = fileUtils;
            _connection = database.GetConnection();
            _roamDb = new RoamDB(fileUtils, _connection, encryptionService);
        }

        public void DeleteAll<T>()
        {
            _roamDb.DeleteAll(typeof(T));
        }

        public void Delete<T>(T item)
        {
            _roamDb.Delete(item);
        }

        /// <summary>
        /// Clears every form-definition table, one table at a time. Nothing here wraps the deletes
        /// in a transaction, so callers that need all-or-nothing must call BeginTransaction first.
        /// </summary>
        public void DeleteExisitingFormDefinitionData()
        {
            DeleteAll<AlvovexForm>();
            DeleteAll<AlvovexFormSection>();
            DeleteAll<AlvovexFormField>();
            DeleteAll<AlvovexFormFieldRelationship>();
            DeleteAll<AlvovexLookup>();
            DeleteAll<AlvovexLookupValue>();
            DeleteAll<AlvovexLookupValueCondition>();
            DeleteAll<AlvovexMatrix>();
            DeleteAll<AlvovexMatrixAxis>();
            DeleteAll<AlvovexMatrixValue>();
            DeleteAll<AlvovexMatrixResult>();
            DeleteAll<AlvovexQuestionnaireTemplateKeyword>();
        }

        /// <summary>
        /// The tables are emptied before ResetAutoIncrement runs, so the reset is applied to an
        /// empty AlvovexRefDataRecord table.
        /// </summary>
        public void DeleteExistingReferentialData()
        {
            DeleteAll<AlvovexRefDataType>();
            DeleteAll<AlvovexRefDataRecord>();
            DeleteAll<AlvovexRefDataRecordFilter>();
            DeleteAll<AlvovexRelationship>();
            DeleteAll<AlvovexRefDataRecordQRTarget>();
            ResetAutoIncrement<AlvovexRefDataRecord>();
        }

        private void DeleteExistingTemplatesAndHashes()
        {
            DeleteAll<AlvovexQuestionnaireTemplate>();
            DeleteAll<AlvovexFilterHash>();
            DeleteAll<AlvovexWalkthroughTemplate>();
            DeleteAll<AlvovexTemplateFile>();
        }

        /// <summary>
        /// ResetAutoIncrement for AlvovexRecordRefData comes after all deletes, for the same reason
        /// as in DeleteExistingReferentialData.
        /// </summary>
        private void DeleteExistingRecordData()
        {
            DeleteAll<AlvovexRecord>();
            DeleteAll<AlvovexRecordValue>();
            DeleteAll<AlvovexFile>();
            DeleteAll<AlvovexRecordLookupValue>();
            DeleteAll<AlvovexRecordRefData>();
            DeleteAll<AlvovexUploadHistory>();
            DeleteAll<AlvovexLinkCount>();
            ResetAutoIncrement<AlvovexRecordRefData>();
        }

        /// <summary>
        /// Data is removed first and settings second. Each setting is saved as null rather than
        /// removed. No _cache entry is invalidated here, and none of the cached keys maps to a
        /// setting nulled below. Custom images are deleted only while CustomStylingFeature is
        /// enabled.
        /// </summary>
        public void ResetAllData()
        {
            DeleteExistingRecordData();
            DeleteExistingReferentialData();
            DeleteExistingTemplatesAndHashes();
            DeleteExisitingFormDefinitionData();
            DeleteProfileData();

            SaveSetting(RoamSetting.LastFormsUpdate, null);
            SaveSetting(RoamSetting.LastRefDataUpdateLocalTime, null);
            SaveSetting(RoamSetting.LastRefDataUpdateServerTime, null);
            SaveSetting(RoamSetting.UserId, null);
            SaveSetting(RoamSetting.QuestionnaireTemplateLastModified, null);
            SaveSetting(RoamSetting.QuestionnaireTemplateLastDelete, null);
            SaveSetting(RoamSetting.WalkthroughTemplateLastModified, null);
            SaveSetting(RoamSetting.WalkthroughTemplateLastDelete, null);
            SaveSetting(RoamSetting.AttachmentsMaxSize, null);
            SaveSetting(RoamSetting.AttachmentsWhitelist, null);
            SaveSetting(RoamSetting.AccentColorCodes, null);

            if (Feature.IsEnabled<CustomStylingFeature>())
                _fileUtils.ClearCustomImages();
        }

        public IEnumerable<AlvovexFormField> GetComponentLookupFormFields()
        {
            return _roamDb.GetComponentLookupFormFields();
        }

        public AlvovexForm GetForm(string uniqueId, bool excludeSubforms = false)
        {
            return _roamDb.GetForm(uniqueId, excludeSubforms);
        }

        public DateTimeOffset? GetLastReferenceDataUpdateLocalTime()
        {
            return _roamDb.GetDateTimeOffsetSetting(RoamSetting.LastRefDataUpdateLocalTime);
        }

        public string GetLastReferenceDataUpdateServerTime()
        {
            return _roamDb.GetSettingValue(RoamSetting.LastRefDataUpdateServerTime);
        }

        public string GetProfileValue(string profileField)
        {
            return _roamDb.GetProfileValue(profileField);
        }

        public DateTime? GetQuestionnaireTemplatesLastModified()
        {
            return _roamDb.GetDateTimeSetting(RoamSetting.QuestionnaireTemplateLastModified);
        }

        public DateTime? GetQuestionnaireTemplatesLastDeleted()
        {
            return _roamDb.GetDateTimeSetting(RoamSetting.QuestionnaireTemplateLastDelete);
        }

        public DateTime? GetWalkthroughTemplatesLastModified()
        {
            return _roamDb.GetDateTimeSetting(RoamSetting.WalkthroughTemplateLastModified);
        }

        public DateTime? GetWalkthroughTemplatesLastDeleted()
        {
            return _roamDb.GetDateTimeSetting(RoamSetting.WalkthroughTemplateLastDelete);
        }

        /// <summary>
        /// Replaces the whole profile table: every old row is deleted, then one row per dictionary
        /// entry is inserted with a fresh GUID as Id. The two steps are not wrapped in a
        /// transaction here. A null dictionary throws from Select after the delete has already run.
        /// </summary>
        public void UpdateProfileData(Dictionary<string, JToken> profileData)
        {
            _roamDb.DeleteAll(typeof(AlvovexProfileData));

            var profileItems = profileData.Select(kvp => new AlvovexProfileData
            {
                Id = Guid.NewGuid().ToString(),
                Name = kvp.Key,
                Value = SerializeJTokenValue(kvp.Value)
            }).ToList();

            _roamDb.InsertAll(profileItems, typeof(AlvovexProfileData));
        }

        /// <summary>
        /// Primitive JSON values (strings, numbers, booleans and JSON null, which is a JValue with
        /// a null Value) go through RoamDB.SerializeSettingValue, the same formatter used for
        /// settings. Objects and arrays are stored as their JSON text. A null token gives null.
        /// </summary>
        private string SerializeJTokenValue(JToken token)
        {
            if (token is JValue jvalue)
                return RoamDB.SerializeSettingValue(jvalue.Value);

            return token?.ToString();
        }

        private void DeleteProfileData()
        {
            _roamDb.DeleteAll(typeof(AlvovexProfileData));
        }

        /// <summary>
        /// Begin, Commit and Rollback pass through to RoamDB. Callers are expected to pair each
        /// BeginTransaction with exactly one Commit or Rollback.
        /// </summary>
        public void BeginTransaction()
        {
            _roamDb.BeginTransaction();
        }

        public void CommitTransaction()
        {
            _roamDb.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            _roamDb.RollbackTransaction();
        }

        /// <summary>
        /// The first call reads the ServerUrl setting and caches it, including a null result. Later
        /// calls return the cached value until UpdateServerUrl clears it.
        /// </summary>
        public string GetServerUrl()
        {
            return GetFromCache(ServerAddressKey, () => _roamDb.GetSettingValue(RoamSetting.ServerUrl));
        }

        public void SaveSetting(RoamSetting key, object value)
        {
            _roamDb.SaveSetting(key, value);
        }

        public string GetServerRestUrl()
        {
           return ToRestUrl(GetServerUrl());
        }

        public void UpdateCredentials(string username, string password)
        {
            _roamDb.UpdateCredentials(username, password);
        }

        /// <summary>
        /// RoamDB returns a key/value pair. Key maps to username and Value to password.
        /// </summary>
        public (string username, string password) GetCredentials()
        {
            var credentials = _roamDb.RetrieveCredentials();
            return (credentials.Key, credentials.Value);
        }

        public void UpdateLoginStatus(bool loggedIn)
        {
            _roamDb.SaveSetting(RoamSetting.IsLoggedIn, loggedIn);
        }

        public void UpdateRetryConnectivityLength(int retryConnectivityLength)
        {
            _roamDb.SaveSetting(RoamSetting.RetryConnectivityLength, retryConnectivityLength);
        }

        /// <summary>
        /// Returns 0 when the setting is missing or not an integer.
        /// </summary>
        public int GetRetryConnectivityLength()
        {
            return GetIntSettingValue(RoamSetting.RetryConnectivityLength, 0);
        }

        /// <summary>
        /// True only when the stored text parses as a boolean true (for example "True" or "true").
        /// Missing or unparseable text gives false.
        /// </summary>
        public bool SkipJailbreakCheck()
        {
            return bool.TryParse(_roamDb.GetSettingValue(RoamSetting.SkipRootCheck), out var skipJailbreakCheck) && skipJailbreakCheck;
        }

        /// <summary>
        /// Parsed the same way as SkipJailbreakCheck: anything other than a parseable true gives
        /// false.
        /// </summary>
        public bool CheckExpiredPassword()
        {
            return bool.TryParse(_roamDb.GetSettingValue(RoamSetting.ExpiredPwdCheck), out var checkExpiredPassword) && checkExpiredPassword;
        }

        public string GetUserId()
        {
            return _roamDb.GetSettingValue(RoamSetting.UserId);
        }
        
        public void UpdateUserId(string userId)
        {
            _roamDb.SaveSetting(RoamSetting.UserId, userId);
        }

        /// <summary>
        /// The cache entry is removed before the save. If the save throws, the next GetServerUrl
        /// reads the database again instead of serving the old cached value.
        /// </summary>
        public void UpdateServerUrl(string url)
        {
            InvalidateCacheItem(ServerAddressKey);
            _roamDb.UpdateServerUrl(url);
        }

        private string ToRestUrl(string serverUrl)
        {
            if (serverUrl == null)
                return null;
            
            serverUrl = serverUrl.TrimEnd('/');
            return _urlSuffixesToRemove.Aggregate(serverUrl, (trimmedUrl, regex) => regex.Replace(trimmedUrl, ""));
        }

        public void InsertOrReplace<T>(T item)
        {
            _roamDb.InsertOrReplace(item);
        }

        public void Insert<T>(T item)
        {
            _roamDb.Insert(item);
        }

        public void Insert(AlvovexRecordRefData recordRefData)
        {
            _roamDb.Insert(recordRefData);
        }

        public void Insert(AlvovexRecordLookupValue recordLookupValue)
        {
            _roamDb.Insert(recordLookupValue);
        }

        public void InsertAll<T>(IEnumerable<T> items)
        {
            _roamDb.InsertAll(items, typeof(T));
        }

        public void UpdateAll<T>(IEnumerable<T> items)
        {
            _roamDb.UpdateAll(items);
        }

        private void ResetAutoIncrement<T>()
        {
            _roamDb.ResetAutoIncrement(typeof(T));
        }

        /// <summary>
        /// Passes null for the record values, letting RoamDB evaluate the condition without
        /// caller-supplied values.
        /// </summary>
        public bool IsConditionTrue(string recordId, ICondition condition)
        {
            return _roamDb.IsConditionTrue(recordId, condition, null);
        }

        public bool IsConditionTrue(string recordId, IEnumerable<AlvovexRecordValue> recordValues, ICondition condition)
        {
            return _roamDb.IsConditionTrue(recordId, recordValues, condition);
        }

        /// <summary>
        /// The enum is saved through the object-typed SaveSetting. GetLoginType parses it back from
        /// text.
        /// </summary>
        public void UpdateLoginType(LoginType loginType)
        {
            InvalidateCacheItem(LoginTypeKey);
            _roamDb.SaveSetting(RoamSetting.LoginType, loginType);
        }

        /// <summary>
        /// Enum.TryParse accepts the enum name or its numeric text. Missing or unrecognised text
        /// gives NotLoggedIn, and that fallback is cached like a real value until UpdateLoginType
        /// runs.
        /// </summary>
        public LoginType GetLoginType()
        {
            return GetFromCache(LoginTypeKey, () =>
            {
                var succees = Enum.TryParse(_roamDb.GetSettingValue(RoamSetting.LoginType), out LoginType storedLoginType);
                return succees ? storedLoginType : LoginType.NotLoggedIn;
            });
        }

        public IEnumerable<AlvovexFormSection> GetSections(AlvovexForm form)
        {
            return _roamDb.GetSections(form);
        }

        public IEnumerable<AlvovexFormSection> GetSectionsToUpload(AlvovexForm form, string recordId)
        {
            return _roamDb.GetSectionsToUpload(form, recordId);
        }

        public AlvovexRecord GetCurrentlyEditedRecord()
        {
            return _roamDb.GetCurrentlyEditedRecord();
        }

        public AlvovexRecord GetCurrentlyEditedRecord(AlvovexForm form)
        {
            return _roamDb.GetCurrentlyEditedRecord(form);
        }

        public AlvovexRecord NewRecord(AlvovexForm form, AlvovexRecord parentRecord)
        {
            return _roamDb.NewRecord(form, parentRecord);
        }

        public IList<AlvovexRecord> GetSubformRecords(AlvovexForm form, AlvovexRecord parentRecord)
        {
            return _roamDb.GetSubformRecords(form, parentRecord);
        }

        public IList<AlvovexRecord> GetQuestionRelatedRecords(AlvovexForm form, AlvovexRecord parentRecord, AlvovexFormField linkField, JObject linkData)
        {
            return _roamDb.GetQuestionRelatedRecords(form, parentRecord, linkField, linkData);
        }

        public IEnumerable<AlvovexFormField> GetDynamicChildFields(AlvovexFormField field)
        {
            return _roamDb.GetDynamicChildFields(field);
        }

        public IEnumerable<AlvovexFormField> GetFields(AlvovexFormSection section)
        {
            return _roamDb.GetFields(section);
        }

        public IEnumerable<AlvovexFormField> GetFields(string formUniqueId)
        {
            return _roamDb.GetFields(formUniqueId);
        }

        public IEnumerable<AlvovexFormField> GetSearchableFields(string formId)
        {
            return _roamDb.GetSearchableFields(formId);
        }

        public AlvovexMatrix GetMatrix(string columnAxisId, string rowAxisId)
        {
            return _roamDb.GetMatrix(columnAxisId, rowAxisId);
        }

        public AlvovexFormField GetFormField(string uniqueId)
        {
            return _roamDb.GetFormField(uniqueId);
        }

        public void Update(object obj)
        {
            _roamDb.Update(obj);
        }

        public void Update(AlvovexRecordValue recordValue)
        {
            _roamDb.Update(recordValue);
        }

        public string GetSelectedQRTargetValueId(string listId, string attrib, string value)
        {
            return _roamDb.GetSelectedQRTargetValueId(listId, attrib, value);
        }

        public List<string> GetQRCodeTargetAttribs(string listId)
        {
            return _roamDb.GetQRCodeTargetAttribs(listId);
        }

        public IEnumerable<AlvovexRefDataRecord> GetSelectedReferentialData(AlvovexFormField field, IEnumerable<string> selectedIds, string recordId)
        {
            return _roamDb.GetSelectedReferentialData(field, selectedIds, recordId);
        }

        public bool IsReferentialDataHierarchy(string listId)
        {
            return _roamDb.IsReferentialDataHierarchy(listId);
        }

        public bool HasLocationData(string listId)
        {
            return _roamDb.HasLocationData(listId);
        }

        public AlvovexFormField GetRelatedFormFieldOfType(RoamFormFieldType type, AlvovexFormField relatedField)
        {
            return _roamDb.GetRelatedFormFieldOfType(type, relatedField);
        }

        public AlvovexRecordValue GetRecordValue(AlvovexRecord record, AlvovexFormField field)
        {
            return _roamDb.GetRecordValue(record, field);
        }

        public byte[] LoadPhotoData(string fileName, bool thumbnail)
        {
            return _roamDb.LoadPhotoData(fileName, thumbnail);
        }

        public byte[] LoadFileData(string fileName)
        {
            return _roamDb.LoadFileData(fileName);
        }

        public void DeleteSavedRecord(AlvovexRecord record)
        {
            _roamDb.DeleteSavedRecord(record);
        }

        public void DeletePhotoFiles(string photoId)
        {
            _roamDb.DeletePhotoFiles(photoId);
        }

        public void DeleteAttachmentFile(string photoId)
        {
            _roamDb.DeleteAttachmentFile(photoId);
        }

        public void ResizePhotoAndCreateThumbnail(byte[] photoData, string fileName)
        {
            _roamDb.ResizePhotoAndCreateThumbnail(photoData, fileName);
        }

        public void SaveAttachmentFile(byte[] fileData, string fileName)
        {
            _roamDb.SaveAttachmentFile(fileData, fileName);
        }

        public void SaveFormIcon(byte[] iconData, string fileName)
        {
            _fileUtils.SaveFormIcon(iconData, fileName);
        }

        public byte[] GetFormIcon(string fileName)
        {
            return _fileUtils.GetFormIcon(fileName);
        }

        public void DeleteFile(string fileName)
        {
            _roamDb.DeleteFile(fileName);
        }

        public AlvovexLookup GetLookup(string uniqueId)
        {
            return _roamDb.GetLookup(uniqueId);
        }

        public AlvovexLookup GetLookup(AlvovexFormField field)
        {
            return _roamDb.GetLookup(field);
        }

        /// <summary>
        /// Same RoamDB call as GetReferentialDataFromBmsId. Only the final flag differs: false
        /// here, true there, to select what searchFor is matched against.
        /// </summary>
        public IList<AlvovexRefDataRecord> GetReferentialData(string recordId, AlvovexFormField field, string searchFor)
        {
            return _roamDb.GetReferentialData(recordId, field, searchFor, false);
        }

        public IList<AlvovexRefDataRecord> GetReferentialDataFromBmsId(string recordId, AlvovexFormField field, string searchForBmsId)
        {
            return _roamDb.GetReferentialData(recordId, field, searchForBmsId, true);
        }

        public IList<AlvovexOperationLog> GetOperationLogs()
        {
            return _roamDb.GetOperationLogs();
        }

        public IList<AlvovexOperationLog> GetOperationLogsLast48Hours()
        {
            return _roamDb.GetOperationLogsLast48Hours();
        }

        public IList<AlvovexRecord> GetUploadedRecords()
        {
            return _roamDb.GetUploadedRecords();
        }

        public IList<AlvovexRecord> GetRecordsAwaitingUploadOrCurrentlyUploading()
        {
            return _roamDb.GetRecordsAwaitingUploadOrCurrentlyUploading();
        }

        public IEnumerable<AlvovexLookupValue> GetLookupValues(AlvovexFormField field, AlvovexRecord record = null, string[] selectedValues = null)
        {
            return _roamDb.GetLookupValues(field, record, selectedValues);
        }

        public IEnumerable<AlvovexLookupValue> GetLookupValues(string lookupUniqueId)
        {
            return _roamDb.GetLookupValues(lookupUniqueId);
        }

        public IEnumerable<AlvovexLookupValue> GetSelectedLookupValues(AlvovexFormField field, IEnumerable<string> selectedIds, string recordId)
        {
            return _roamDb.GetSelectedLookupValues(field, selectedIds, recordId);
        }

        public AlvovexMatrixResult GetMatrixResult(string resultValue)
        {
            return _roamDb.GetMatrixResult(resultValue);
        }

        public AlvovexMatrixResult GetMatrixResult(string columnValue, string rowValue)
        {
            return _roamDb.GetMatrixResult(columnValue, rowValue);
        }

        public AlvovexMatrixAxis GetMatrixAxis(string matrixId, int axisNo)
        {
            return _roamDb.GetMatrixAxis(matrixId, axisNo);
        }

        public IList<TDataModel> GetMatchingTemplateBasedTemplates<TDataModel>(AlvovexFormField field, AlvovexRecord record)
            where TDataModel : TemplateBasedDataModel, new()
        {
            return _roamDb.GetMatchingTemplateBasedTemplates<TDataModel>(field, record);
        }

        public void DeleteQuestionnairePhotos(JObject questionnaireData)
        {
            _roamDb.DeleteQuestionnairePhotos(questionnaireData);
        }

        public IList<AlvovexRefDataRecord> GetReferentialDataWithLocation(string recordId, AlvovexFormField field)
        {
            return _roamDb.GetReferentialDataWithLocation(recordId, field);
        }

        public AlvovexRefDataRecord GetReferentialDataParent(AlvovexFormField field, AlvovexRefDataRecord child)
        {
            return _roamDb.GetReferentialDataParent(field, child);
        }

        public IList<AlvovexRefDataRecord> GetReferentialDataChildren(AlvovexFormField field, AlvovexRefDataRecord parent)
        {
            return _roamDb.GetReferentialDataChildren(field, parent);
        }

        public IList<AlvovexMatrixValue> GetAxisValues(AlvovexMatrixAxis axis)
        {
            return _roamDb.GetAxisValues(axis);
        }

        public IEnumerable<AlvovexForm> GetMainForms()
        {
            return _roamDb.GetMainForms();
        }

        public IEnumerable<AlvovexForm> GetSearchableForms()
        {
            return _roamDb.GetSearchableForms();
        }

        public IList<AlvovexRecord> GetInProgressRecords()
        {
            return _roamDb.GetInProgressRecords();
        }

        public AlvovexRecord GetNextRecordToUpload()
        {
            return _roamDb.GetNextRecordToUpload();
        }

        public void ResetUploadingRecords()
        {
            _roamDb.ResetUploadingRecords();
        }

        /// <summary>
        /// The condition is written onto every field that uses this filter. Then each field's
        /// parent–child relationship row is replaced, for fields that have a related field.
        /// Fields without a related field are skipped.
        /// </summary>
        public void SetFilterCondition(string filterId, string condition)
        {
            // ForEach is used on the result, so this is a List of fields. Each field is modified
            // in memory and then persisted by UpdateAll before any relationship rows change.
            var fields = _roamDb.getFormFieldsWithFilter(filterId);
            fields.ForEach(f => f.LookupFilterCondition = condition);
            UpdateAll(fields);
            // The relationships are built after the new condition is assigned, so
            // GetRelatedFieldId sees the updated field. This query is lazy and runs only when
            // InsertAll enumerates it after the deletes. Fields whose related id is null produce
            // no row.
            var relationships = fields.Select(f => new AlvovexFormFieldRelationship
            {
                ParentFieldId = f.GetRelatedFieldId(),
                ChildFieldId = f.UniqueId
            }).Where(f => f.ParentFieldId != null);
            // Deletes existing relationship rows for every field, including those without a
            // related field. A field whose related field has gone is therefore left with no
            // relationship row.
            fields.ForEach(f => _roamDb.ExecuteWithLock("delete from AlvovexFormFieldRelationship where ChildFieldId = ?", f.UniqueId));
            InsertAll(relationships);
        }

        public void DeleteOnlineRecords()
        {
            _roamDb.DeleteOnlineRecords();
        }

        public bool hasPhoto(string photoId)
        {
            return _roamDb.hasPhoto(photoId);
        }

        public IEnumerable<AlvovexFile> GetFilesForRecord(string recordId, string fieldId)
        {
            return _roamDb.GetFilesForRecord(recordId, fieldId);
        }

        public void ClearValidationForRecords(params string[] recordIds)
        {
            _roamDb.ClearValidationForRecords(recordIds);
        }

        public string GetWebAppVersion()
        {
            return GetFromCache(WebAppVersionKey, () => _roamDb.GetSettingValue(RoamSetting.WebAppVersion));
        }

        public void UpdateWebAppVersion(string version)
        {
            InvalidateCacheItem(WebAppVersionKey);
            _roamDb.SaveSetting(RoamSetting.WebAppVersion, version);
        }

        public string GetPushNotificationServiceToken()
        {
            return GetFromCache(PushNotificationServiceTokenKey, () => _roamDb.GetSettingValue(RoamSetting.PushNotificationServiceToken));
        }

        public void UpdatePushNotificationServiceToken(string token)
        {
            InvalidateCacheItem(PushNotificationServiceTokenKey);
            _roamDb.SaveSetting(RoamSetting.PushNotificationServiceToken, token);
        }

        /// <summary>
        /// Whitespace-only values count as missing. The id is not cached: the first call creates
        /// and saves a GUID, and later calls read it from the database.
        /// </summary>
        public string GetOrCreateInstallationId()
        {
            var installationId = _roamDb.GetSettingValue(RoamSetting.InstallationId);
            if (!string.IsNullOrWhiteSpace(installationId))
                return installationId;

            var newInstallationId = Guid.NewGuid().ToString();
            _roamDb.SaveSetting(RoamSetting.InstallationId, newInstallationId);
            return newInstallationId;
        }

        /// <summary>
        /// The raw text is cached and parsed on every call. Missing or unparseable text gives
        /// false.
        /// </summary>
        public bool GetPnsTokenSyncStatus()
        {
            var storedInDb = GetFromCache(PnsTokenSyncStatusKey, () => _roamDb.GetSettingValue(RoamSetting.IsPnsTokenSyncedToServer));
            return bool.TryParse(storedInDb, out var output) && output;
        }

        /// <summary>
        /// Removing the cache entry first makes the next GetPnsTokenSyncStatus read the saved
        /// value.
        /// </summary>
        public void UpdatePnsTokenSyncStatus(bool isSynced)
        {
            InvalidateCacheItem(PnsTokenSyncStatusKey);
            _roamDb.SaveSetting(RoamSetting.IsPnsTokenSyncedToServer, isSynced);
        }

        public IEnumerable<AlvovexRecordValidationError> GetRecordValidationErrors(AlvovexRecord record)
        {
            return _roamDb.GetRecordValidationErrors(record);
        }

        public IEnumerable<RecordHierarchyPath> GetRecordHierarchyPaths(AlvovexRecord record)
        {
            return _roamDb.GetRecordHierarchyPaths(record);
        }

        public AlvovexRecordValue GetRecordValueById(string recordValueId)
        {
            return _roamDb.GetRecordValueById(recordValueId);
        }

        public void RestoreOnlineRecord(AlvovexRecord record)
        {
            _roamDb.RestoreOnlineRecord(record);
        }

        public void SetSubformRecordValueDirtyFlag(AlvovexRecord record, AlvovexForm subform, bool isDirty)
        {
            _roamDb.SetSubformRecordValueDirtyFlag(record, subform, isDirty);
        }

        public void DeleteBatchedReferentialDataForList(Dictionary<string, IEnumerable<string>> relationshipsGroupedByListId)
        {
            _roamDb.DeleteBatchedReferentialDataForList(relationshipsGroupedByListId);
        }

        public IReadOnlyCollection<AlvovexRefDataRecord> GetReferentialDataForList(string listId)
        {
            return _roamDb.GetReferentialDataForList(listId);
        }

        public IEnumerable<AlvovexFilterHash> GetFilterHashes(string[] filterIds)
        {
            return _roamDb.GetFilterHashes(filterIds);
        }

        public IEnumerable<AlvovexForm> GetAllForms()
        {
            return _roamDb.GetAllForms();
        }

        public void DeleteFormDefinitionData(string formId)
        {
            _roamDb.DeleteFormDefinitionData(formId);
        }

        public void DeleteOrphanFormDefinitionData()
        {
            _roamDb.DeleteOrphanFormDefinitionData();
        }

        public IEnumerable<AlvovexQuestionnaireTemplate> GetQuestionnaireTemplates()
        {
            return _roamDb.GetQuestionnaireTemplates();
        }

        public bool IsHierarchicalListView(string listViewId)
        {
            return _roamDb.IsHierarchicalListView(listViewId);
        }

        public void PromoteOrphanedHierarchicalReferentialData(string listId)
        {
            _roamDb.PromoteOrphanedHierarchicalReferentialData(listId);
        }

        public AlvovexRefDataRecord GetReferentialDataRecord(string uniqueId)
        {
            return _roamDb.GetReferentialDataRecord(uniqueId);
        }

        public bool HasReferentialData(string listId)
        {
            return _roamDb.HasReferentialData(listId);
        }

        public IEnumerable<AlvovexUploadHistory> GetAllUploadHistoryItems()
        {
            return _roamDb.GetAllUploadHistoryItems();
        }

        public void PruneUploadHistoryTable()
        {
            _roamDb.PruneUploadHistoryTable();
        }

        public IEnumerable<AlvovexLookup> GetFilteredLookups()
        {
            return _roamDb.GetFilteredLookups();
        }

        public void Log(OperationLogLevel level, string info = null, Exception exc = null)
        {
            _roamDb.Log(level, info, exc);
        }

        /// <summary>
        /// GetOrAdd runs setter only when the key is absent. Under concurrent first calls,
        /// ConcurrentDictionary may run the factory more than once but keeps a single value. The
        /// cast requires each key to be used with one T only; a key used with two types would throw
        /// InvalidCastException.
        /// </summary>
        private T GetFromCache<T>(string key, Func<T> setter)
        {
            return (T)_cache.GetOrAdd(key, k => setter());
        }

        /// <summary>
        /// Does nothing when the key is not cached.
        /// </summary>
        private void InvalidateCacheItem(string key)
        {
            _cache.TryRemove(key, out var _);
        }

        public IEnumerable<AlvovexRecordPageVisibility> GetAlvovexRecordPageVisibilityRecords(string recordId)
        {
            return _roamDb.GetVisibilityRecords(recordId);
        }

        public AlvovexRecord GetAlvovexRecord(string recordId)
        {
            return _roamDb.GetAlvovexRecord(recordId);
        }

        public int GetDeltaDownloadFrequency()
        {
            return GetIntSettingValue(RoamSetting.DeltaDownloadFrequency, 0);
        }

        /// <summary>
        /// Zero, negative, missing or non-numeric values fall back to 14. Example: a stored "7"
        /// gives 7, while "0" or "-3" gives 14.
        /// </summary>
        public int GetMaxDaysWithoutDeltaDownload()
        {
            var maxDays = GetIntSettingValue(RoamSetting.MaxDaysWithoutDeltaDownload, 0);
            return maxDays <= 0 ? 14 : maxDays;
        }

        /// <summary>
        /// Any value int.TryParse rejects, including null and out-of-range numbers, yields
        /// defaultValue.
        /// </summary>
        private int GetIntSettingValue(RoamSetting setting, int defaultValue)
        {
            var strValue = _roamDb.GetSettingValue(setting);
            return int.TryParse(strValue, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// The table checks run now, when the list is built, not when the actions execute. A table
        /// that was empty at build time gets no delete action. Filters, relationships and QR
        /// targets come before the records themselves, and the record delete is added only when
        /// deleteRecord is true. bmsIds and relationships are captured, not copied, so lazy
        /// sequences are enumerated when the actions run.
        /// </summary>
        public List<Action> GetDeleteReferentialDataForRecordListActions(string listId,
            IEnumerable<string> bmsIds,
            IEnumerable<string> relationships,
            bool deleteRecord)
        {
            var result = new List<Action>();
            if (_roamDb.HasRecords<AlvovexRefDataRecordFilter>())
                result.Add(() => ReferentialDataDBQueries.DeleteAlvovexRefDataRecordFiltersList(_connection, bmsIds, listId));
            if (_roamDb.HasRecords<AlvovexRelationship>())
                result.Add(() => ReferentialDataDBQueries.DeleteAlvovexRelationshipsList(_connection, relationships, bmsIds, listId));
            if (_roamDb.HasRecords<AlvovexRefDataRecordQRTarget>())
                result.Add(() => ReferentialDataDBQueries.DeleteAlvovexRefDataRecordQRTargetList(_connection, bmsIds, listId));
            if (deleteRecord)
                result.Add(() => ReferentialDataDBQueries.DeleteAlvovexRefDataRecordsList(_connection, bmsIds, listId));
            return result;
        }

        /// <summary>
        /// The SQL is built once from the sqlite-net table mapping, leaving out auto-increment
        /// columns. Column values are read from each object now, so later changes to an object do
        /// not reach the database. Example: columns Id (auto-increment), Name and Value give
        /// "insert or replace into T (Name,Value) values (?,?)". Null or empty input returns an
        /// empty list. The sequence is enumerated twice, by Any and by foreach.
        /// </summary>
        public List<Action> GetInsertOrReplaceAllActions<T>(IEnumerable<T> objects)
        {
            var actions = new List<Action>();

            if (objects != null && objects.Any())
            {
                var map = _connection.GetMapping(typeof(T));
                var insertCols = map.Columns.Where(c => !c.IsAutoInc).ToArray();
                var insertVals = insertCols.Select(c => "?").ToArray();
                var insertColNames = string.Join(",", insertCols.Select(c => c.Name));
                var insertVal = string.Join(",", insertVals);
                var command = "insert or replace into " + map.TableName + " (" + insertColNames + ") values (" + insertVal + ")";

                foreach (var obj in objects)
                {
                    var values = insertCols.Select(c => c.GetValue(obj)).ToArray();
                    actions.Add(() => _connection.Execute(command, values));
                }
            }

            return actions;
        }

        /// <summary>
        /// Builds one delegate per item. Nothing is inserted until the list is run.
        /// </summary>
        public List<Action> GetInsertAllIgnoreErrorsActions<T>(IEnumerable<T> items)
        {
            var actions = new List<Action>();

            foreach (var item in items)
                actions.Add(() => _roamDb.InsertIgnoreError(item));

            return actions;
        }

        public void RunActionsInTransaction(List<Action> actionsToRun)
        {
            _roamDb.RunActionsInTransaction(actionsToRun);
        }

        /// <summary>
        /// One delegate per record. Each captures its own record through the foreach variable.
        /// </summary>
        public List<Action> GetUpdateHierarchyPathActions(IReadOnlyCollection<AlvovexRefDataRecord> refDataRecords)
        {
            var actions = new List<Action>();
            foreach (var refDataRecord in refDataRecords)
                actions.Add(() => ReferentialDataDBQueries.UpdateHierarchyPaths(_connection, refDataRecord));

            return actions;
        }

        /// <summary>
        /// The existence check runs now, not when the action executes, so a record inserted between
        /// building and running would not be seen. The incoming object is modified: it gets the
        /// existing Id, and when Value and ParentId are unchanged it also gets the stored hierarchy
        /// fields. Otherwise its own hierarchy values are written as they are.
        /// </summary>
        public Action GetInsertOrUpdateAction(AlvovexRefDataRecord refDataRecord)
        {
            var existingRecord = GetReferentialDataRecord(refDataRecord.UniqueId);
            if (existingRecord == null)
                return () => _connection.Insert(refDataRecord);

            if (existingRecord.Value == refDataRecord.Value && existingRecord.ParentId == refDataRecord.ParentId)
            {
                refDataRecord.HierarchyIdPath = existingRecord.HierarchyIdPath;
                refDataRecord.HierarchyLevel = existingRecord.HierarchyLevel;
                refDataRecord.HierarchyValue = existingRecord.HierarchyValue;
            }
            refDataRecord.Id = existingRecord.Id; //Id has to be the same as the existing record for this to be an update query as otherwise it may insert a new record
            return () => _connection.Update(refDataRecord);
        }

        public Action GetInsertAction<T>(T item)
        {
            return () => _connection.Insert(item);
        }

        /// <summary>
        /// Asks sqlite-net to run the bulk insert inside a transaction. The items sequence is
        /// captured and enumerated only when the action runs.
        /// </summary>
        public Action GetInsertAllAction<T>(IEnumerable<T> items)
        {
            return () => _connection.InsertAll(items, typeof(T), runInTransaction: true);
        }

        /// <summary>
        /// Each action deletes one row of T by primary key. An empty key array gives an empty list.
        /// </summary>
        public List<Action> GetDeleteActions<T>(string[] primaryKeys)
        {
            var deleteActions = new List<Action>();
            foreach (var primaryKey in primaryKeys)
                deleteActions.Add(() => _connection.Delete<T>(primaryKey));
            return deleteActions;
        }

        public DateTimeOffset? GetLastFormsUpdateDateTime()
        {
            return _roamDb.GetDateTimeOffsetSetting(RoamSetting.LastFormsUpdate);
        }

        /// <summary>
        /// Missing or non-integer text gives 35.
        /// </summary>
        public int GetAttachmentsMaxSize()
        {
            if (int.TryParse(_roamDb.GetSettingValue(RoamSetting.AttachmentsMaxSize), out var result))
                return result;
            return 35;
        }

        /// <summary>
        /// A missing setting gives ".*".
        /// </summary>
        public string GetAttachmentsWhitelist()
        {
            return _roamDb.GetSettingValue(RoamSetting.AttachmentsWhitelist) ?? ".*";
        }

        /// <summary>
        /// Builds one "?" per active file id, so every value is bound as a parameter. Example: the
        /// ids "a" and "b" give "not in (?,?)" with the arguments [templateUid, "a", "b"]. The list
        /// is materialised once, so the placeholder count and the argument list always match. Table
        /// and column names come from nameof, so renaming the model properties changes the SQL.
        /// </summary>
        public Action GetRemoveDeletedTemplateFilesAction(string templateUid, IEnumerable<string> activeFileUids)
        {
            var activeFileUidList = activeFileUids.ToList();
            var activeFileUidParameters = string.Join(",", activeFileUidList.Select(uid => "?"));
            var query = $@"
                    delete from {nameof(AlvovexTemplateFile)}
                    where {nameof(AlvovexTemplateFile.RecordId)} = ?
                    and {nameof(AlvovexTemplateFile.FileId)} not in ({activeFileUidParameters});";
            var args = new object[] { templateUid }.Concat(activeFileUidList.Cast<object>()).ToArray();
            return () => _connection.Execute(query, args);
        }

        /// <summary>
        /// Removes every file row for the template, whatever its file id.
        /// </summary>
        public Action GetRemoveDeletedTemplateFilesAction(string templateUid)
        {
            var query = $@"
                    delete from {nameof(AlvovexTemplateFile)}
                    where {nameof(AlvovexTemplateFile.RecordId)} = ?;";
            return () => _connection.Execute(query, templateUid);
        }

        /// <summary>
        /// One InsertOrReplace delegate per file. Replacement is decided by the AlvovexTemplateFile
        /// primary key.
        /// </summary>
        public List<Action> GetInsertOrUpdateTemplateFilesAction(IEnumerable<AlvovexTemplateFile> files)
        {
            var actions = new List<Action>();
            foreach (var file in files)
                actions.Add(() => _connection.InsertOrReplace(file));

            return actions;
        }

        /// <summary>
        /// Returns null when no template file matches fileUid.
        /// </summary>
        public byte[] GetTemplateFileBytes(string fileUid)
        {
            return _roamDb.GetTemplateFile(fileUid)?.FileData;
        }

        /// <summary>
        /// Splits on commas without trimming. For example, "a,b" gives ["a","b"]. A missing setting
        /// gives null, not an empty array.
        /// </summary>
        public string[] GetAccentColorCodes()
        {
            return _roamDb.GetSettingValue(RoamSetting.AccentColorCodes)?.Split(',');
        }

        /// <summary>
        /// Runs at once, not as a deferred action. Timestamp uses local time. InsertOrReplace
        /// replaces an existing row only when its AlvovexLinkCount primary key matches.
        /// </summary>
        public void UpdateLinkCount(LinkCountType link, int count)
        {
            var linkCount = new AlvovexLinkCount()
            {
                LinkName = link.ToString(),
                Count = count,
                Timestamp = DateTime.Now
            };

            _connection.InsertOrReplace(linkCount);
        }

        /// <summary>
        /// The name is computed outside the predicate, so the sqlite-net query compares LinkName
        /// with a plain string. Returns null when no row matches.
        /// </summary>
        public AlvovexLinkCount GetLinkCount(LinkCountType link)
        {
            string linkName = link.ToString();
            return _connection.Table<AlvovexLinkCount>().Where(table => table.LinkName == linkName).FirstOrDefault();
        }
    }
}
