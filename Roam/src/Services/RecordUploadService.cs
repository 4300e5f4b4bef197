/*
 * Uploads saved form records to the server, either one at a time or in a background loop over all
 * outstanding records. Upload builds the record JSON off the calling thread and marks the record
 * as uploading. It optionally sends a photo-stripped copy for server-side validation, then posts
 * the full data and saves the resulting status. On success it adds an upload history item and
 * deletes every record stored as uploaded. UploadAllOutstandingRecords keeps asking the repository
 * for the next record, stops when offline, out of records or on a repeat, and shows one local
 * notification if any record failed validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Features;
using Roam.Infrastructure;
using Roam.Notifications;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using Roam.Utils;
using Serilog;

namespace Roam.Services
{
    public class RecordUploadService : IRecordUploadService
    {
        private readonly IRoamApiService _roamApiService;
        private readonly IRecordValidationService _recordValidationService;
        private readonly ILocalNotificationService _localNotificationService;
        private readonly IUploadHistoryService _uploadHistoryService;
        private readonly IRepository _repository;
        private readonly ITransientRecordService _transientRecordService;

        public RecordUploadService(IRoamApiService roamApiService,
            IRepository repository,
            ITransientRecordService transientRecordService,
            IRecordValidationService recordValidationService,
            ILocalNotificationService localNotificationService,
            IUploadHistoryService uploadHistoryService)
        {
            _roamApiService = roamApiService;
            _repository = repository;
            _transientRecordService = transientRecordService;
            _recordValidationService = recordValidationService;
            _localNotificationService = localNotificationService;
            _uploadHistoryService = uploadHistoryService;
        }

        public async Task<RecordDto> Upload(AlvovexRecord record, AlvovexForm form, bool isBackgroundUpload = false)
        {
            var data = await Task.Run(() =>
            {
                IList<JProperty> multipleRecordData = new List<JProperty>();
                // ToJsonThreadSafe also fills multipleRecordData with extra properties, which are
                // merged into the result below.
                var recordData = new JObject(record.ToJsonThreadSafe(form, subformParentFieldId: null, ref multipleRecordData, _repository, _transientRecordService));
                var recordObj = new JObject(
                    new JProperty(form.UniqueId, recordData)
                );

                foreach (var innerRecordData in multipleRecordData)
                {
                    // When the name already exists at top level, the child properties are added
                    // into the main form's object. Adding a second property with the same name
                    // would make JObject throw.
                    if (recordObj[innerRecordData.Name] != null)
                    {
                        foreach (var child in innerRecordData.Value)
                        {
                            var prop = (JProperty)child;
                            ((JObject)recordObj[form.UniqueId]).Add(prop);
                        }
                    }
                    else
                        recordObj.Add(innerRecordData);
                }

                return recordObj;
            });
            
            RecordDto result;
            try
            {
                // Attempt count, time and Uploading status are saved before any network call, so
                // even an interrupted upload shows as attempted.
                record.UploadsAttempts++;
                record.LastUploadAttempt = System.DateTime.Now;
                record.Status = (int)RecordStatus.Uploading;
                _repository.Update(record);

                if (Feature.IsEnabled<ServersideValidationFeature>())
                {
                    // Validation receives a copy with photo data replaced by a placeholder, while
                    // the full data is still uploaded below. A ValidationException thrown here
                    // skips the upload.
                    var dataAsString = data.ToString(Formatting.None, new PhotoSubstitutionConverter());

                    await _recordValidationService.ValidateRecord(form.UniqueId, record, dataAsString);
                }

                string dataToUpload = data.ToString(Formatting.None);
                // Turns the escaped sequence \r\n in the serialized text into \n, so string values
                // with Windows line breaks are sent with line feeds only.
                dataToUpload = dataToUpload.Replace("\\r\\n", "\\n");

                result = await _roamApiService.SaveForm(form.UniqueId, dataToUpload);

                record.Status = (int)RecordStatus.Uploaded;
                
                Log.Information(AppResources.RecordUploaded);
            }
            catch (ValidationException)
            {
                // Rethrown so callers such as UploadAllOutstandingRecords can tell validation
                // failures from other errors.
                record.Status = (int)RecordStatus.ValidationFailure;
                throw;
            }
            catch (Exception)
            {
                // Other failures set a background upload back to Offline and a foreground upload
                // back to Draft.
                record.Status = (int)(isBackgroundUpload ? RecordStatus.Offline : RecordStatus.Draft);
                Log.Information(AppResources.RecordUploadFailure);
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the status set above is always saved; on
                // failure the exception continues after this.
                _repository.Update(record);
            }

            // Only reached on success, because both catch blocks rethrow.
            if (record.Status == (int)RecordStatus.Uploaded)
            {
                _uploadHistoryService.AddHistoryItem(record, result);
                DeleteUploadedRecords();
            }

            return result;
        }

        private void DeleteUploadedRecords()
        {
            // Deletes every record the repository holds as uploaded, not only this one. A failed
            // delete is logged and the rest still go ahead.
            var uploadedRecords = _repository.GetUploadedRecords();
            foreach (var uploadedRecord in uploadedRecords)
            {
                try
                {
                    _repository.DeleteSavedRecord(uploadedRecord);
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                }
            }
        }

        public async Task UploadAllOutstandingRecords(CancellationToken cancellationToken)
        {
            // Stops the loop if the repository returns a record already tried in this run, so the
            // loop cannot cycle on the same record.
            var seenRecords = new HashSet<string>();
            var validationErrorsFound = false;

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (!await App.ConnectivityOn())
                    break;

                var record = _repository.GetNextRecordToUpload();

                if (record == null || seenRecords.Contains(record.Id))
                    break;

                seenRecords.Add(record.Id);

                try
                {
                    await Upload(record, record.Form, true);
                }
                catch (ValidationException)
                {
                    validationErrorsFound = true;
                }
                catch (System.Exception e) when (!e.IsUnauthorizedException())
                {
                    Log.Error(e, e.Message);
                }

                // Pauses one second between records. Cancelling during the pause throws
                // TaskCanceledException.
                await Task.Delay(System.TimeSpan.FromSeconds(1), cancellationToken);
            }

            if (validationErrorsFound)
            {
                // Shows one notification per run, however many records failed. Its
                // IsOfflineValidationError payload makes a tap open My Tasks through
                // NotificationNavigationService.
                _localNotificationService.Show(
                    AppResources.ValidationErrorNotificationTitle,
                    AppResources.ValidationErrorNotificationBody, 
                    1, 
                    new ExtraNotificationData
                    {
                        IsOfflineValidationError = true
                    });
            }
        }

      
    }
}
