using System.Globalization;
using System.Resources;

namespace Roam
{
    /// <summary>
    /// Strongly-typed access to the strings in AppResources.resx, looked up in the current
    /// <see cref="Culture"/>.
    /// </summary>
    public static class AppResources
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The resx sits in src/Resources, so its manifest name follows that folder.
        /// </summary>
        public static ResourceManager ResourceManager =>
            _resourceManager ??= new ResourceManager("Roam.src.Resources.AppResources", typeof(AppResources).Assembly);

        /// <summary>
        /// The culture used for every look-up; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string AboutPageTitle => ResourceManager.GetString(nameof(AboutPageTitle), Culture);
        public static string All => ResourceManager.GetString(nameof(All), Culture);
        public static string Annotations => ResourceManager.GetString(nameof(Annotations), Culture);
        public static string AppVersion => ResourceManager.GetString(nameof(AppVersion), Culture);
        public static string AuthenticationFailed => ResourceManager.GetString(nameof(AuthenticationFailed), Culture);
        public static string CannotSetMultipleValues => ResourceManager.GetString(nameof(CannotSetMultipleValues), Culture);
        public static string ChangeServer => ResourceManager.GetString(nameof(ChangeServer), Culture);
        public static string ChromeInstallPrompt => ResourceManager.GetString(nameof(ChromeInstallPrompt), Culture);
        public static string Clear => ResourceManager.GetString(nameof(Clear), Culture);
        public static string ClearLog => ResourceManager.GetString(nameof(ClearLog), Culture);
        public static string ClearLogConfirmation => ResourceManager.GetString(nameof(ClearLogConfirmation), Culture);
        public static string ContactAdministrator => ResourceManager.GetString(nameof(ContactAdministrator), Culture);
        public static string DataExpiredDownloadFormsAndDataQuestion => ResourceManager.GetString(nameof(DataExpiredDownloadFormsAndDataQuestion), Culture);
        public static string DiscardChangesQuestion => ResourceManager.GetString(nameof(DiscardChangesQuestion), Culture);
        public static string Distance => ResourceManager.GetString(nameof(Distance), Culture);
        public static string DownloadFormsAndData => ResourceManager.GetString(nameof(DownloadFormsAndData), Culture);
        public static string DownloadFormsAndDataQuestion => ResourceManager.GetString(nameof(DownloadFormsAndDataQuestion), Culture);
        public static string DualLoginQuestion => ResourceManager.GetString(nameof(DualLoginQuestion), Culture);
        public static string ErrorLoadingLocationAwareRecords => ResourceManager.GetString(nameof(ErrorLoadingLocationAwareRecords), Culture);
        public static string ErrorLoadingOnlineTasks => ResourceManager.GetString(nameof(ErrorLoadingOnlineTasks), Culture);
        public static string FieldCannotBeSet => ResourceManager.GetString(nameof(FieldCannotBeSet), Culture);
        public static string FieldClearConfirmation => ResourceManager.GetString(nameof(FieldClearConfirmation), Culture);
        public static string FilesAttached => ResourceManager.GetString(nameof(FilesAttached), Culture);
        public static string FilesInfo => ResourceManager.GetString(nameof(FilesInfo), Culture);
        public static string FilesLimitReached => ResourceManager.GetString(nameof(FilesLimitReached), Culture);
        public static string Filter => ResourceManager.GetString(nameof(Filter), Culture);
        public static string From => ResourceManager.GetString(nameof(From), Culture);
        public static string InactiveLoginDownloadFormsAndDataQuestion => ResourceManager.GetString(nameof(InactiveLoginDownloadFormsAndDataQuestion), Culture);
        public static string IncompatibleRoamVersion => ResourceManager.GetString(nameof(IncompatibleRoamVersion), Culture);
        public static string Info => ResourceManager.GetString(nameof(Info), Culture);
        public static string InvalidServerAddress => ResourceManager.GetString(nameof(InvalidServerAddress), Culture);
        public static string Later => ResourceManager.GetString(nameof(Later), Culture);
        public static string Loading => ResourceManager.GetString(nameof(Loading), Culture);
        public static string LocationAware => ResourceManager.GetString(nameof(LocationAware), Culture);
        public static string LocationAwareNotAvailableOffline => ResourceManager.GetString(nameof(LocationAwareNotAvailableOffline), Culture);
        public static string LocationAwareUnlocatable => ResourceManager.GetString(nameof(LocationAwareUnlocatable), Culture);
        public static string LocationSetInfo => ResourceManager.GetString(nameof(LocationSetInfo), Culture);
        public static string Login => ResourceManager.GetString(nameof(Login), Culture);
        public static string LoginCancelled => ResourceManager.GetString(nameof(LoginCancelled), Culture);
        public static string LoginError => ResourceManager.GetString(nameof(LoginError), Culture);
        public static string LoginRetry => ResourceManager.GetString(nameof(LoginRetry), Culture);
        public static string LoginUseAlternativeMethod => ResourceManager.GetString(nameof(LoginUseAlternativeMethod), Culture);
        public static string Logout => ResourceManager.GetString(nameof(Logout), Culture);
        public static string LogoutConfirmMessage => ResourceManager.GetString(nameof(LogoutConfirmMessage), Culture);
        public static string LogoutConfirmNo => ResourceManager.GetString(nameof(LogoutConfirmNo), Culture);
        public static string LogoutConfirmTitle => ResourceManager.GetString(nameof(LogoutConfirmTitle), Culture);
        public static string LogoutConfirmYes => ResourceManager.GetString(nameof(LogoutConfirmYes), Culture);
        public static string MatrixResultInfo => ResourceManager.GetString(nameof(MatrixResultInfo), Culture);
        public static string MaxLoginAttemptsReached => ResourceManager.GetString(nameof(MaxLoginAttemptsReached), Culture);
        public static string Module => ResourceManager.GetString(nameof(Module), Culture);
        public static string MoreThanOneValueFound => ResourceManager.GetString(nameof(MoreThanOneValueFound), Culture);
        public static string MyHistory => ResourceManager.GetString(nameof(MyHistory), Culture);
        public static string MyTasks => ResourceManager.GetString(nameof(MyTasks), Culture);
        public static string MyTasksOfflineHeader => ResourceManager.GetString(nameof(MyTasksOfflineHeader), Culture);
        public static string MyTasksOfflineMessage => ResourceManager.GetString(nameof(MyTasksOfflineMessage), Culture);
        public static string NavigatorPageTitle => ResourceManager.GetString(nameof(NavigatorPageTitle), Culture);
        public static string NewTask => ResourceManager.GetString(nameof(NewTask), Culture);
        public static string No => ResourceManager.GetString(nameof(No), Culture);
        public static string NoFieldFound => ResourceManager.GetString(nameof(NoFieldFound), Culture);
        public static string NoNotifications => ResourceManager.GetString(nameof(NoNotifications), Culture);
        public static string NoRecordsToDisplay => ResourceManager.GetString(nameof(NoRecordsToDisplay), Culture);
        public static string NoTasksAvailable => ResourceManager.GetString(nameof(NoTasksAvailable), Culture);
        public static string NoValueFound => ResourceManager.GetString(nameof(NoValueFound), Culture);
        public static string NotApplicable => ResourceManager.GetString(nameof(NotApplicable), Culture);
        public static string NotApplicableConfirmation => ResourceManager.GetString(nameof(NotApplicableConfirmation), Culture);
        public static string NotificationDetails => ResourceManager.GetString(nameof(NotificationDetails), Culture);
        public static string NotificationLoadError => ResourceManager.GetString(nameof(NotificationLoadError), Culture);
        public static string NotificationNavigationError => ResourceManager.GetString(nameof(NotificationNavigationError), Culture);
        public static string NotificationNavigationMessage => ResourceManager.GetString(nameof(NotificationNavigationMessage), Culture);
        public static string Notifications => ResourceManager.GetString(nameof(Notifications), Culture);
        public static string NotificationsDownloadError => ResourceManager.GetString(nameof(NotificationsDownloadError), Culture);
        public static string NotificationsUnavailableOffline => ResourceManager.GetString(nameof(NotificationsUnavailableOffline), Culture);
        public static string OK => ResourceManager.GetString(nameof(OK), Culture);
        public static string Password => ResourceManager.GetString(nameof(Password), Culture);
        public static string PleaseWait => ResourceManager.GetString(nameof(PleaseWait), Culture);
        public static string PleaseWaitWhilstUpdate => ResourceManager.GetString(nameof(PleaseWaitWhilstUpdate), Culture);
        public static string PrivacyPolicyLink => ResourceManager.GetString(nameof(PrivacyPolicyLink), Culture);
        public static string QuestionAttachments => ResourceManager.GetString(nameof(QuestionAttachments), Culture);
        public static string QuestionNoQROrAddress => ResourceManager.GetString(nameof(QuestionNoQROrAddress), Culture);
        public static string QuestionnaireReplaceConfirmation => ResourceManager.GetString(nameof(QuestionnaireReplaceConfirmation), Culture);
        public static string RecordSearchError => ResourceManager.GetString(nameof(RecordSearchError), Culture);
        public static string RecordUploadFailure => ResourceManager.GetString(nameof(RecordUploadFailure), Culture);
        public static string RecordUploaded => ResourceManager.GetString(nameof(RecordUploaded), Culture);
        public static string RecordValidationFailed => ResourceManager.GetString(nameof(RecordValidationFailed), Culture);
        public static string RecordsAttached => ResourceManager.GetString(nameof(RecordsAttached), Culture);
        public static string RequiredField => ResourceManager.GetString(nameof(RequiredField), Culture);
        public static string ScanQRCode => ResourceManager.GetString(nameof(ScanQRCode), Culture);
        public static string Search => ResourceManager.GetString(nameof(Search), Culture);
        public static string SearchNoMatchingFields => ResourceManager.GetString(nameof(SearchNoMatchingFields), Culture);
        public static string SearchNoResults => ResourceManager.GetString(nameof(SearchNoResults), Culture);
        public static string SearchResults => ResourceManager.GetString(nameof(SearchResults), Culture);
        public static string SearchUnavailableOffline => ResourceManager.GetString(nameof(SearchUnavailableOffline), Culture);
        public static string Searching => ResourceManager.GetString(nameof(Searching), Culture);
        public static string SendLogs => ResourceManager.GetString(nameof(SendLogs), Culture);
        public static string Server => ResourceManager.GetString(nameof(Server), Culture);
        public static string ServerAddress => ResourceManager.GetString(nameof(ServerAddress), Culture);
        public static string ServerAuthConfigCheckingError => ResourceManager.GetString(nameof(ServerAuthConfigCheckingError), Culture);
        public static string ServerVersion => ResourceManager.GetString(nameof(ServerVersion), Culture);
        public static string SetupSystemPleaseWait => ResourceManager.GetString(nameof(SetupSystemPleaseWait), Culture);
        public static string ShutDown => ResourceManager.GetString(nameof(ShutDown), Culture);
        public static string ShutDownJailbroken => ResourceManager.GetString(nameof(ShutDownJailbroken), Culture);
        public static string SubformValidationErrors => ResourceManager.GetString(nameof(SubformValidationErrors), Culture);
        public static string Submit => ResourceManager.GetString(nameof(Submit), Culture);
        public static string SystemLogs => ResourceManager.GetString(nameof(SystemLogs), Culture);
        public static string To => ResourceManager.GetString(nameof(To), Culture);
        public static string TypeServerAddress => ResourceManager.GetString(nameof(TypeServerAddress), Culture);
        public static string UpdateData => ResourceManager.GetString(nameof(UpdateData), Culture);
        public static string UpdateDataFailure => ResourceManager.GetString(nameof(UpdateDataFailure), Culture);
        public static string UpdateDataSuccess => ResourceManager.GetString(nameof(UpdateDataSuccess), Culture);
        public static string UploadedOn => ResourceManager.GetString(nameof(UploadedOn), Culture);
        public static string Username => ResourceManager.GetString(nameof(Username), Culture);
        public static string ValidationErrorNotificationBody => ResourceManager.GetString(nameof(ValidationErrorNotificationBody), Culture);
        public static string ValidationErrorNotificationTitle => ResourceManager.GetString(nameof(ValidationErrorNotificationTitle), Culture);
        public static string ValidationNavigationMessage => ResourceManager.GetString(nameof(ValidationNavigationMessage), Culture);
        public static string WelcomePageTitle => ResourceManager.GetString(nameof(WelcomePageTitle), Culture);
        public static string Yes => ResourceManager.GetString(nameof(Yes), Culture);
    }
}
