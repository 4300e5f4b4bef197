/*
 * Synchronises the local store with the server in stages. Settings, profile and styling come
 * first. Form definitions follow, with their filter conditions and lookups, and then the
 * referential component data plus questionnaire and walkthrough templates. The foreground entry
 * point runs every stage inside one repository transaction and rethrows failures. The background
 * entry point commits settings and forms, then runs the data stage on an unawaited task that
 * reports errors to a handler and can be cancelled. Every run shares _isUpdating, the background
 * token source and a cancellation callback, and DisableUpdating resets all three when a run ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Serilog;
using Roam.Data;
using Roam.Data.Model;
using Roam.Features;
using Roam.Infrastructure;
using Roam.MobileBpdParsers;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using Roam.Services.Authentication;
using Roam.Services.FormData;
using Roam.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.Services
{
    /// <summary>
    /// Overlapping runs are refused by checking _isUpdating at the start of both entry points.
    /// Downloads run through DownloadConcurrently, which throttles them with a semaphore and
    /// cancels sibling downloads when one fails.
    /// </summary>
    public class FormDataService : IFormDataService
    {
        /// <summary>
        /// Parallelism for form-definition downloads and the default for DownloadConcurrently. The
        /// long-running referential path overrides it with the number of references, so all of its
        /// polls can run at once.
        /// </summary>
        private const int MaxConcurrentDownloads = 2;
        private readonly IRepository _repository;
        private readonly IRoamApiService _roamApiService;
        private readonly IDateTimeOffsetProvider _dateTimeOffsetProvider;
        private readonly IProfileDataService _profileDataService;
        private readonly IFormDefinitionService _formDefinitionService;
        private readonly IMobileConfigService _mobileConfigService;
        private readonly IStyleService _styleService;
        /// <summary>
        /// The referential and template processors are built here on the same repository the
        /// service uses, so their writes fall inside whatever transaction the service has open.
        /// </summary>
        private readonly ReferentialDataProcessor _referentialDataProcessor;
        private readonly TemplateProcessor _templateProcessor;
        /// <summary>
        /// True from the start of a run until DisableUpdating. While true, both entry points return
        /// immediately and UpdateIsRequired reports false.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Assigned only by RunDataUpdateInBackground and cleared by DisableUpdating. A null value
        /// means no background data stage is running that could be cancelled.
        /// </summary>
        private CancellationTokenSource _runningDataUpdateToken;
        /// <summary>
        /// Set by CancelBackgroundDeltaDataUpdate. When it is non-null at the end of the background
        /// task, that callback runs instead of the exception handler.
        /// </summary>
        private Func<Task> _cancellationCallback;

        public FormDataService(IRepository repository, IDateTimeOffsetProvider dateTimeOffsetProvider, IRoamApiService roamApiService,IProfileDataService profileDataService, IFormDefinitionService formDefinitionService, IMobileConfigService mobileConfigService, IStyleService styleService)
        {
            _repository = repository;
            _dateTimeOffsetProvider = dateTimeOffsetProvider;
            _roamApiService = roamApiService;
            _profileDataService = profileDataService;
            _formDefinitionService = formDefinitionService;
            _mobileConfigService = mobileConfigService;
            _styleService = styleService;
            _referentialDataProcessor = new ReferentialDataProcessor(repository);
            _templateProcessor = new TemplateProcessor(repository);
        }

        /// <summary>
        /// The token only exists during a background data stage. A foreground run leaves it null,
        /// so this returns false then, even though _isUpdating is true.
        /// </summary>
        public bool IsBackgroundDeltaDataUpdateRunning()
        {
            return _runningDataUpdateToken != null && _isUpdating;
        }

        // This method should NOT trap exceptions. The caller MUST be able to catch an error during for example an Add or Edit form, and handle it appropriately
        public async Task RunUpdateFormsAndData(bool forceFullUpdate = false)
        {
            // A call made while any update is running returns at once and does not wait for that
            // update. Its completed task therefore says nothing about whether the data is fresh.
            if (_isUpdating)
            {
                return;
            }

            try
            {
                _isUpdating = true;
                // All three stages share one transaction, so a failure in the data stage also
                // rolls back the forms and settings downloaded just before it.
                _repository.BeginTransaction();

                var config = await Task.Run(UpdateSettings);
                await Task.Run(() => UpdateForms(forceFullUpdate));   
                // This token source is local and never cancelled. A foreground run cannot be
                // stopped through CancelBackgroundDeltaDataUpdate, because _runningDataUpdateToken
                // stays null.
                await Task.Run(() => UpdateData(config, forceFullUpdate, false, new CancellationTokenSource()));

                _repository.CommitTransaction();
            }
            catch (Exception ex) when(ex.IsUnauthorizedException())
            {
                // Unauthorized errors are rolled back and handed to the extension handler instead
                // of being rethrown. Every other error is logged, rolled back and rethrown to the
                // caller.
                _repository.RollbackTransaction();
                ex.HandleUnauthorizedException();
            }
            catch (Exception e)
            {
                Log.Error(e, AppResources.UpdateDataFailure);
                _repository.RollbackTransaction();
                throw;
            }
            finally
            {
                // Runs on success, on an unauthorized error and on a rethrown error alike, so the
                // next update is never blocked by a stale flag.
                DisableUpdating();
            }
        }


        /// <summary>
        /// Cancels the currently running Background Delta Data Update (if there is one). If there is no Background Delta Data Update running then
        /// this method will do nothing. The cancellationCallback is an Asyn method that will be invoked when the cancellation operation has completed.
        /// </summary>
        /// <param name="cancellationCallback">Called after the Background Delta Data Update has been cancelled.</param>
        public void CancelBackgroundDeltaDataUpdate(Func<Task> cancellationCallback)
        {
            Log.Debug("Cancelling Background Delta Data Update.");
            // With no background run, the callback is not stored and is never invoked.
            if (_runningDataUpdateToken == null)
            {
                return;
            }

            // Stored before Cancel so that RunDataUpdateInBackground finds it however the task
            // ends, whether by exception or by finishing normally.
            _cancellationCallback = cancellationCallback;
            _runningDataUpdateToken.Cancel();
            // This will cause any task that is using a cancellation token to stop. There are 2 places that we could be at this point:
            // 1 - We are downloading the referential data meaning that that last task will be cancelled with an OperationCancelledException which we swallow
            // in the method that performs the download
            // 2 - We are performing the Conversion in which case we will throw an Operation Cancelled Exception at some point and exit the conversion.
            _runningDataUpdateToken.Dispose();
        }
        
        /// <summary>
        /// Starts a background task to update all Forms and Data. It will first update the Forms - which will block until complete - then runs the
        /// UpdateData in the background. If there is an exception while updating, the exceptionHandler provided will be run.
        /// </summary>
        /// <param name="exceptionHandler"></param>
        /// <returns></returns>
        public async Task RunUpdateFormsAndDataInBackground(Func<Exception, Task> exceptionHandler)
        {
            // Same guard as the foreground entry point: a second request during any update is
            // dropped silently.
            if (_isUpdating)
            {
                return;
            }

            try
            {
                _isUpdating = true;
                // Settings and forms are committed together, so a failed full download keeps the
                // stored forms.
                _repository.BeginTransaction();
                var config = await Task.Run(UpdateSettings);
                await Task.Run(() => UpdateForms(forceFullUpdate: false));
                _repository.CommitTransaction();
                // Not awaited, so this method returns once forms are committed while the data
                // stage carries on. _isUpdating stays true until that task finishes, and the data
                // stage runs outside any transaction opened here.
                RunDataUpdateInBackground(config, exceptionHandler);
            }
            catch (Exception e)
            {
                // A failure in settings or forms is rolled back and state is reset. The handler
                // then receives the exception; nothing is rethrown to the caller.
                _repository.RollbackTransaction();
                DisableUpdating();
                await exceptionHandler(e);
            }
        }

        // This method should trap all exceptions - it starts a Task running in the background, but there is no one to catch
        // the exception - if it doesn't, the app WILL CRASH
        private async Task RunDataUpdateInBackground(MobileConfig config, Func<Exception, Task> exceptionHandler)
        {
            // Published before the task starts so that IsBackgroundDeltaDataUpdateRunning and
            // CancelBackgroundDeltaDataUpdate can see the run.
            _runningDataUpdateToken = new CancellationTokenSource();
            try
            {   
                // The token is also passed to Task.Run, so a cancel that arrives before the task
                // is scheduled stops UpdateData from starting at all.
                await Task.Run(() => UpdateData(config, forceFullUpdate: false, runningInBackground: true, cancelTokenSource: _runningDataUpdateToken), _runningDataUpdateToken.Token);
                // A cancel that came too late to stop the update still gets its callback.
                if (_cancellationCallback != null)
                {
                    // Throwing routes control into the catch block, which is the single place
                    // where the stored callback runs.
                    throw new OperationCanceledException();
                }
                DisableUpdating();
            }
            catch (Exception e)
            {
                // Captured first because DisableUpdating clears the field.
                var cancelCallBack = _cancellationCallback;
                DisableUpdating();
                if (cancelCallBack != null)
                {
                    Log.Debug("Running cancelled task callback " + cancelCallBack.Method.Name);
                    await cancelCallBack();
                }
                else
                {
                    await exceptionHandler(e);
                }
            }
        }

        /// <summary>
        /// Resets all shared run state. Every run path calls it exactly once at the end so that a
        /// later update can start.
        /// </summary>
        private void DisableUpdating()
        {
            _isUpdating = false;
            _runningDataUpdateToken = null;
            _cancellationCallback = null;
        }

        private async Task<MobileConfig> UpdateSettings()
        {
            // Profile data and the custom logo download alongside the configuration request.
            // Because this method runs under Task.Run, Task.WaitAll blocks a pool thread until all
            // three finish, and any failure surfaces as an AggregateException.
            var mobileConfigTask = _mobileConfigService.GetConfiguration();
            Task.WaitAll(mobileConfigTask, _profileDataService.UpdateProfileData(), _styleService.DownloadCustomLogo());
            // Styling is applied only after the profile and logo have arrived. The returned config
            // supplies the retry and polling settings for the data stage.
            _styleService.UpdateStyling();

            return await mobileConfigTask;
        }

        private async Task UpdateForms(bool forceFullUpdate)
        {
            // The delta path is used unless a full update is forced or the delta feature is
            // disabled.
            if (!forceFullUpdate && Feature.IsEnabled<DeltaDownloadFeature>())
            {
                await UpdateFormDefinitionsDelta();
            }
            else
            {
                await UpdateFormDefinitions();
            }

            // Filter conditions and lookups are derived from the stored form fields, so they are
            // skipped when no forms are stored.
            var allForms = _repository.GetAllForms();
            if (allForms != null && allForms.Any())
            {
                await UpdateFilterConditions();
                await UpdateLookups();
            }
        }

        private async Task UpdateData(MobileConfig config, bool forceFullUpdate, bool runningInBackground, CancellationTokenSource cancelTokenSource)
        {
            // With no stored forms, nothing is downloaded and the last-update settings are left
            // unchanged.
            var allForms = _repository.GetAllForms();
            if (allForms != null && allForms.Any())
            {
                // Referential data is processed first, then questionnaire templates, then
                // walkthrough templates. Each step checks the token on entry, so a cancel stops
                // the sequence at the next boundary.
                await UpdateReferentialData(forceFullUpdate, config, runningInBackground, cancelTokenSource);
                await UpdateQuestionnaireTemplates(runningInBackground, cancelTokenSource.Token);
                if(Feature.IsEnabled<ProceduralWalkthroughFeature>()) await UpdateWalkthroughTemplates(runningInBackground, cancelTokenSource.Token);

                // The server time kept in the profile is saved as the referential-data reference
                // time, together with the device's current time.
                var lastDownloadTime = _repository.GetProfileValue("lastDownloadTime");
                _repository.SaveSetting(RoamSetting.LastRefDataUpdateServerTime, lastDownloadTime);
                _repository.SaveSetting(RoamSetting.LastRefDataUpdateLocalTime, _dateTimeOffsetProvider.Now);
            }

            Log.Information(AppResources.UpdateDataSuccess);
        }

        private async Task UpdateFormDefinitionsDelta()
        {
            // Uses the profile's language, or the server's default language when the profile has
            // none.
            var languageId = _repository.GetProfileValue("languageUid") ?? await GetDefaultLanguage();

            var mobileFormDefinitions = await GetFormList(true);
            // Maps each stored form id to its hash. ToDictionary throws if two stored forms share
            // an id.
            var existingFormHashes = _repository.GetAllForms().ToDictionary(k => k.UniqueId, v => v.Hash);

            // ShouldUpdate receives the stored hashes, and only the definitions it selects are
            // downloaded.
            var formDownloadTasks = mobileFormDefinitions
                .Where(formDefinition => formDefinition.ShouldUpdate(existingFormHashes))
                .ToArray();
            
            if (formDownloadTasks.Any())
            {
                // Downloads at most two forms at a time. The token source is fresh, so only a
                // failing download can cancel its siblings.
                var formDefinitions = await DownloadConcurrently(formDownloadTasks,
                    async formDefinition =>
                    {
                        formDefinition.Definition = await _roamApiService.GetFormDefinition(formDefinition.FormId, languageId);
                        return formDefinition;
                    }, new CancellationTokenSource(), MaxConcurrentDownloads);
                
                // Security information is fetched once and applied to every parsed form.
                var security = await _roamApiService.GetFormDefinitionSecurity();
                foreach (var formDefinition in formDefinitions)
                {
                    // The form's old data is removed before the new definition is saved, so a
                    // changed form replaces its previous version instead of merging with it.
                    _repository.DeleteFormDefinitionData(formDefinition.FormId);
                    var form = FormParser.Parse(formDefinition.Definition, security, formDefinition.FormHash);
                    _formDefinitionService.SaveForm(form);
                }
            }

            // Deletes local forms the server no longer lists; for example, stored {A,B,C} against
            // server {A,C} deletes B. ToArray materialises the ids before any deletion happens.
            foreach (var formId in existingFormHashes.Keys.Except(mobileFormDefinitions.Select(x => x.FormId)).ToArray())
            {
                _repository.DeleteFormDefinitionData(formId);
            }

            // Removes stored data that is no longer attached to any form.
            _repository.DeleteOrphanFormDefinitionData();

            // Records the local time of this forms update.
            _repository.SaveSetting(RoamSetting.LastFormsUpdate, _dateTimeOffsetProvider.Now);
        }

        private async Task UpdateFormDefinitions()
        {
            var languageId = _repository.GetProfileValue("languageUid") ?? await GetDefaultLanguage();

            // Only root forms are requested here. Subforms are found afterwards from the
            // references of the forms that get saved.
            var rootFormsToDownload = await GetFormList(false);

            var security = await _roamApiService.GetFormDefinitionSecurity();

            // Forms in the first pass are roots, and every later pass marks its forms as subforms.
            var isSubform = false;

            // Everything is wiped before the full download; the caller's transaction restores it if
            // the download fails.
            _repository.DeleteExisitingFormDefinitionData();

            // Holds every form id downloaded so far, so a form referenced more than once or in a
            // cycle is fetched only once.
            var processedFormIds = new HashSet<string>();
            IReadOnlyCollection<MobileFormDefinition> remainingFormsToDownload = rootFormsToDownload;

            do
            {
                // Each pass downloads whatever remains from the previous pass, two at a time.
                var downloadedFormDefinitions = await DownloadConcurrently(remainingFormsToDownload,
                    async formDefinition =>
                    {
                        formDefinition.Definition = await _roamApiService.GetFormDefinition(formDefinition.FormId, languageId);
                        return formDefinition;
                    }, new CancellationTokenSource(), MaxConcurrentDownloads);

                var processedFormInPass = new HashSet<string>();
                foreach (var downloadedFormDefinition in downloadedFormDefinitions)
                {
                    // No hash is passed here, unlike the delta path, which stores each form's
                    // hash.
                    var form = FormParser.Parse(downloadedFormDefinition.Definition, security, null);
                    form.Subform = isSubform;
                    // SaveForm returns the ids the form references, and these are collected to
                    // build the next pass.
                    var processedRefenceIds = _formDefinitionService.SaveForm(form);
                    processedFormInPass.AddRange(processedRefenceIds);
                    processedFormIds.Add(downloadedFormDefinition.FormId);
                }

                // For example, pass one saves A and B, A references B and C, and B references C,
                // so the next pass is {C}. If C only references A, the following set is empty and
                // the loop ends. The new entries carry only a FormId.
                remainingFormsToDownload = processedFormInPass.Except(processedFormIds).Select(formId => new MobileFormDefinition {FormId = formId}).ToArray();
                isSubform = true;
            } while (!remainingFormsToDownload.IsNullOrEmpty());

            _repository.SaveSetting(RoamSetting.LastFormsUpdate, _dateTimeOffsetProvider.Now);
        }

        private async Task UpdateFilterConditions()
        {
            // Gathers the distinct filter ids of lookup fields that have both a reference and a
            // filter id.
            var formFieldsWithFilters = _repository.GetComponentLookupFormFields()
                .Where(field => !string.IsNullOrEmpty(field.Reference) && !string.IsNullOrEmpty(field.FilterId))
                .Select(x => x.FilterId).Distinct().ToArray();

            // No request is made when no field carries a filter.
            if (formFieldsWithFilters.Any())
            {
                var mobileFilters = await _roamApiService.GetFilterConditions(formFieldsWithFilters);

                foreach (var filter in mobileFilters)
                {
                    // Each returned key and value is stored as a filter condition.
                    _repository.SetFilterCondition(filter.Key, filter.Value);
                }
            }
        }

        private async Task UpdateLookups()
        {
            // Builds one request for each filtered lookup held in the repository.
            var lookupRequests = _repository.GetFilteredLookups()
                                            .Select(Roam.RestApi.DataTransferObjects.LookupRequestDto.Create)
                                            .ToArray();

            if (lookupRequests.Any())
            {
                foreach (var lookupResponse in await _roamApiService.GetLookups(lookupRequests))
                {
                    // Each stored value of the lookup is matched by name against the values the
                    // server allows.
                    foreach (var lookupValue in _repository.GetLookupValues(lookupResponse.LookupIdentifier))
                    {
                        var lookupValueAllowed =
                            lookupResponse.Values.FirstOrDefault(v => v.Name == lookupValue.Value);

                        // For an allowed value, every server filter is stored as a condition
                        // through InsertOrReplace, with its roles joined by commas.
                        lookupValueAllowed?.Filters?.ToList()
                        .ForEach(f => {
                            var lookupValueCondition = new AlvovexLookupValueCondition
                            {
                                Condition = f.Condition,
                                Roles = string.Join(",", f.Roles),
                                LookupId = lookupResponse.LookupIdentifier,
                                LookupValueId = lookupValue.Id
                            };
                            _repository.InsertOrReplace(lookupValueCondition);
                        });

                        // A value missing from the server response is hidden and a value present
                        // is shown again, for example local "Archived" when the server returns
                        // only "Open" and "Closed". Only rows whose flag changes are written.
                        var isHidden = lookupValueAllowed == null;
                        if (lookupValue.IsHidden != isHidden)
                        {
                            lookupValue.IsHidden = isHidden;
                            _repository.Update(lookupValue);
                        }
                    }
                }
            }
        }

        private async Task UpdateReferentialData(bool forceFullUpdate, MobileConfig config, bool runningInBackground, CancellationTokenSource cancelTokenSource)
        {
            var cancelToken = cancelTokenSource.Token;
            // Stops before any download if cancellation has already been requested.
            cancelToken.ThrowIfCancellationRequested();

            // A null time means a full download, and a forced update ignores the stored time.
            var lastDownloadTime = forceFullUpdate ? null : _repository.GetLastReferenceDataUpdateServerTime();
            
            // Maps each reference of an editable lookup field to its distinct filter ids. For
            // example, fields (R1,f1),(R1,f2),(R1,f1),(R2,null) give R1:{f1,f2} and R2:{null}.
            var formFieldsWithSources = _repository.GetComponentLookupFormFields().Where(field => !string.IsNullOrEmpty(field.Reference) && !field.ReadOnly).GroupBy(field => field.Reference).ToDictionary(refGroup => refGroup.Key, refGroup => refGroup.Select(field => field.FilterId).Distinct());

            // The polling path is used only for a full download with the long-running feature
            // enabled; every other case takes the plain request path.
            var downloadTasks = Feature.IsEnabled<LongRunningRESTFeature>() && string.IsNullOrEmpty(lastDownloadTime)
                ? await DownloadConcurrently(formFieldsWithSources, async field =>
                {
                    var sw = new Stopwatch();
                    sw.Start();

                    string response = null;
                    ComponentDataDto refDataDto = null;
                    // Polls until a non-blank response arrives or RetryLength seconds pass,
                    // waiting PollingFrequency seconds after each empty reply. With 60 and 5, that
                    // allows roughly a dozen polls.
                    while (string.IsNullOrWhiteSpace(response) && (sw.ElapsedMilliseconds < config.RetryLength * 1000))
                    {
                        try
                        {
                            response = await _roamApiService.GetCachedComponentData(field.Key, field.Value, cancelToken);
                        }
                        catch (Exception e)
                        {
                            // The error is logged and rethrown, so StartDownloadTask cancels the
                            // other downloads and the error reaches the caller.
                            Log.Error(e, e.StackTrace);
                            throw;
                        }

                        if (response != null && response.Length > 0)
                        {
                            refDataDto = ComponentDataDto.FromJson(response);
                            refDataDto.ListViewBpdId = field.Key;
                        }
                        else
                        {
                            await Task.Delay(config.PollingFrequency * 1000);
                        }
                    }

                    // Null if time ran out without a response. Null results are filtered out
                    // below.
                    return refDataDto;
                }, cancelTokenSource, formFieldsWithSources.Count)
                : await DownloadConcurrently(formFieldsWithSources, async field =>
                {
                    // Asks only for changes since the last download when this reference already
                    // has local data; otherwise this reference is downloaded in full.
                    var lastRequestTime = lastDownloadTime.HasValue() && _repository.HasReferentialData(field.Key) ? lastDownloadTime : null;

                    var componentDataDto = await _roamApiService.GetComponentData(field.Key, field.Value, lastRequestTime, cancelToken);
                    if (componentDataDto != null)
                    {
                        componentDataDto.ListViewBpdId = field.Key;
                    }
                    return componentDataDto;
                }, cancelTokenSource);

            // Drops null results from cancelled or timed-out downloads, as well as DTOs that have
            // no component id.
            var refDataDtos = downloadTasks?.Where(dto => dto != null && !string.IsNullOrEmpty(dto.ComponentId)).ToList();
            if (refDataDtos != null && refDataDtos.Any())
            {
                // The processor receives the full-update flag, the background flag and the token
                // so it can stop partway through.
                await _referentialDataProcessor.ProcessComponents(refDataDtos, forceFullUpdate, runningInBackground, cancelToken);
            }
        }

        private async Task UpdateQuestionnaireTemplates(bool runningInBackground, CancellationToken cancellationToken)
        {
            // Stops here if the referential stage was cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            // Null when the feature is off or the tracker cannot be built; the legacy download is
            // then used.
            var templateLastUpdated = GetQuestionnaireTemplateLastUpdated();

            var data = await GetQuestionnaireTemplates(templateLastUpdated, cancellationToken);

            if (data != null)
            {
                await _templateProcessor.ProcessTemplates<AlvovexQuestionnaireTemplate>(data, runningInBackground, cancellationToken);
                // Dates are recorded only under the date-based method, since the legacy path has
                // no tracker.
                if (templateLastUpdated != null)
                    SetTemplateLastUpdated(templateLastUpdated, data);
            }
            else
            {
                Log.Debug("No Questionnaire Template Data to process.");
            }
        }

        private async Task UpdateWalkthroughTemplates(bool runningInBackground, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Walkthroughs always use a date tracker and have no legacy fallback.
            var templateLastUpdated = new WalkthroughTemplateLastUpdated(_repository);

            var data = await _roamApiService.GetWalkthroughTemplates(templateLastUpdated.AllModificationsRequired(), templateLastUpdated.AllDeletionsRequired(), templateLastUpdated.ModificationsRequiredFrom(), templateLastUpdated.DeletionsRequiredFrom(), cancellationToken);

            if (data != null)
            {
                await _templateProcessor.ProcessTemplates<AlvovexWalkthroughTemplate>(data, runningInBackground, cancellationToken);
                // Template files are processed after the templates themselves.
                await _templateProcessor.ProcessTemplateFiles<AlvovexWalkthroughTemplate>(data, runningInBackground, cancellationToken);
                SetTemplateLastUpdated(templateLastUpdated, data);
            }
            else
            {
                Log.Debug("No Walkthrough Template Data to process.");
            }
        }

        private void SetTemplateLastUpdated(TemplateLastUpdated templateLastUpdated,
                    Dictionary<string, TemplateDto> data)
        {
            // A reply without modifications or without deletions leaves that date as it was.
            var lastModified = data.Where(d => !d.Value.IsDeleted).Max(d => (DateTime?)d.Value.LastModified);
            // Casting to DateTime? makes Max return null on an empty set instead of throwing. For
            // example, modifications at times t1 and t2 with one deletion at t3 give lastModified
            // t2 and lastDeleted t3.
            var lastDeleted = data.Where(d => d.Value.IsDeleted).Max(d => (DateTime?)d.Value.LastModified);
            templateLastUpdated.SetLastUpdated(lastModified, lastDeleted);
        }

        private QuestionnaireTemplateLastUpdated GetQuestionnaireTemplateLastUpdated()
        {
            // Date tracking is attempted only when the feature is enabled. A failure while
            // building the tracker is logged and yields null, which selects the legacy download.
            if (Feature.IsEnabled<QuestionnaireTemplateLastDownloadedFeature>())
            {
                try
                {
                    return new QuestionnaireTemplateLastUpdated(_repository);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not determine the last time the Questionnaire Templates were downloaded. The Template updates will now be downloaded using the slower Delta method.");
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the Questionnaire Templates using the appropriate method.
        /// </summary>
        /// <param name="templateLastUpdate">The most recent dates that templates were updated, added, or deleted. If this is passed,
        /// we use the new method of handling Questionnaire Templates. If this is null, we use the slower
        /// Delta Method.</param>
        /// <param name="cancellationToken">A CancellationToken.</param>
        /// <returns>A set of templates to be processed.</returns>
        private async Task<Dictionary<string, TemplateDto>> GetQuestionnaireTemplates(TemplateLastUpdated templateLastUpdate, CancellationToken cancellationToken)
        {
            if (templateLastUpdate == null)
            {
                return await _roamApiService.LegacyGetQuestionnaireTemplates(cancellationToken);
            }

            // Local dates that were never set lead to the deltas endpoint. Otherwise the request
            // carries the tracker's flags and dates.
            return templateLastUpdate.LocalDatesNotInitialised() ?
                 await _roamApiService.GetQuestionnaireTemplatesDeltas(cancellationToken) :
                 await _roamApiService.GetQuestionnaireTemplates(templateLastUpdate.AllModificationsRequired(), templateLastUpdate.AllDeletionsRequired(), templateLastUpdate.ModificationsRequiredFrom(), templateLastUpdate.DeletionsRequiredFrom(), cancellationToken);
        }

        private static async Task<IEnumerable<TOut>> DownloadConcurrently<TIn, TOut>(IEnumerable<TIn> itemsToDownload, Func<TIn, Task<TOut>> downloadFunc, CancellationTokenSource parentCancelTokenSource, int maxConcurrentDownloads = MaxConcurrentDownloads) where TOut : class
        {
            // The linked source is cancelled when the parent is, while a failing download cancels
            // only this linked source and leaves the parent untouched. Both sources are disposed
            // once every task has finished.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(parentCancelTokenSource.Token))
            using (var formDataSemaphore = new SemaphoreSlim(maxConcurrentDownloads))
            {
                // Every task is created when WhenAll enumerates this query, and the semaphore
                // limits how many run downloadFunc at the same moment.
                var tasks = itemsToDownload.Select((item) => StartDownloadTask(() => downloadFunc(item), formDataSemaphore, cts));

                // Results come back in input order, with null in place of any cancelled download.
                return await Task.WhenAll(tasks);
            }
        }

        /*
        * Need to handle potential exceptions within a mini context here - if we don't, DownloadConcurrently could error due to a potential exception error thrown from another task.
        * Essentially this is to prevent a race condition on error.
        */
        private static async Task<T> StartDownloadTask<T>(Func<Task<T>> downloadFunc, SemaphoreSlim semaphore, CancellationTokenSource cts) where T : class
        {
            try
            {
                // If the shared token is cancelled while waiting for a slot, the wait throws and
                // the catch below returns null.
                await semaphore.WaitAsync(cts.Token);
                var downloadResult = await downloadFunc();
                semaphore.Release();
                return downloadResult;
            }
            // A cancellation that the shared token did not cause, such as a request timeout, is a
            // failure like any other.
            catch (OperationCanceledException) when (cts.IsCancellationRequested) //If the task was cancelled manually, we do not want to re-throw the exception.
            {
                // Cancellation therefore yields null results instead of exceptions, and callers
                // filter those nulls out.
                return null;
            }
            catch (Exception) //Signal to the CancelTokenSource that this download failed.
            {
                // Cancelling the shared source makes the waiting and token-aware sibling downloads
                // return null, so WhenAll surfaces this error rather than a cancellation.
                cts.Cancel();
                throw; //Want to throw so the 'real' error is returned, not an OperationCanceledException.
            }
        }

        public bool UpdateIsRequired()
        {
            // Reports false during a run so that a check made mid-update does not trigger another
            // one.
            if (_isUpdating)
            {
                return false;
            }

            var maxDataAgeHours = GetMaxDataAgeHours();
            var lastUpdate = _repository.GetLastReferenceDataUpdateLocalTime();
            if (lastUpdate.HasValue)
            {
                // For example, a maximum of 24 hours and a last update 25 hours ago returns true.
                // With no recorded update at all, the method returns true.
                return _dateTimeOffsetProvider.Now.Subtract(lastUpdate.Value).TotalHours > maxDataAgeHours;
            }

            return true;
        }

        public bool IsDaysWithoutDataUpdateExpired()
        {
            var lastUpdate = _repository.GetLastReferenceDataUpdateLocalTime();
            return IsDaysWithoutDeltaDownloadExpired(lastUpdate);
        }

        public  bool IsDaysWithoutFormUpdateExpired()
        {
            var lastUpdate = _repository.GetLastFormsUpdateDateTime();
            return IsDaysWithoutDeltaDownloadExpired(lastUpdate);
        }

        private bool IsDaysWithoutDeltaDownloadExpired(DateTimeOffset? lastUpdate)
        {
            // A missing last update counts as expired. For example, a maximum of 7 days against
            // 8.5 days elapsed returns true.
            var maxDaysWithoutDeltaDownload = _repository.GetMaxDaysWithoutDeltaDownload();
            if (lastUpdate.HasValue)
            {
                return _dateTimeOffsetProvider.Now.Subtract(lastUpdate.Value).TotalDays > maxDaysWithoutDeltaDownload;
            }

            return true;
        }

        private int GetMaxDataAgeHours()
        {
            // A configured frequency of at least 1 hour is used as the maximum age. Otherwise it
            // is 24 hours with delta downloads enabled and 168 hours (one week) without them.
            var deltaDownloadFrequency = _repository.GetDeltaDownloadFrequency();
            if (deltaDownloadFrequency >= 1)
            {
                return deltaDownloadFrequency;
            }

            return Feature.IsEnabled<DeltaDownloadFeature>() ? 24 : 168;
        }

        private async Task<string> GetDefaultLanguage()
        {
            var languagesData = await _roamApiService.GetLanguages();

            // Returns the uid of the first Object element whose value attribute is "default" and
            // that has a uid. First throws InvalidOperationException if no such element exists.
            var doc = XDocument.Parse(languagesData);
            return doc.Descendants(XName.Get("Object"))
                .Where(element => element.Attribute("value")?.Value == "default")
                .Select(element => element.Attribute("uid")?.Value)
                .First(s => s != null);

        }

        private async Task<MobileFormDefinition[]> GetFormList(bool includeSubforms)
        {
            var formListXml = await _roamApiService.GetFormDefinitionList(includeSubforms);
            // isSubform counts only when its attribute parses as true. A missing allowAddNew
            // defaults to true, but only the exact text "true" counts, so "True" gives false.
            var doc = XDocument.Parse(formListXml);

            // Has to be a Distinct because it is possible for mobile forms to belong to multiple workflow groups resulting in the same form
            // coming back multiple times. This messes up the UpdateFormDefinitionDelta because it detects the same ID twice and tries to add the 
            // encrypted tables twice. 
            return doc.Descendants(XName.Get("Object")).Select(form => new MobileFormDefinition
            {
                FormId = form.Attribute("uid")?.Value,
                FormHash = form.Attribute("formHash")?.Value,
                IsSubform = bool.TryParse(form.Attribute("isSubform")?.Value, out bool subForm) && subForm,
                AllowAddNew = (form.Attribute("allowAddNew")?.Value ?? "true") == "true"
            }).Distinct(MobileFormDefinition.Comparer).ToArray();
        }
    }
}
