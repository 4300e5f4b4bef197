namespace Roam.Data.Model
{
    /// <summary>
    /// Numbers are stored with records; 4 is unused, so don't reuse it or renumber the rest.
    /// </summary>
    public enum RecordStatus
    {
        CurrentlyEdited = 1,           // you are currently editing this record.
        SubmittedAwaitingUpload = 2,   // you edited this record, completed it and submitted it. It has not uploaded yet though.
        Uploaded = 3,                  // you uploaded this record, and the server has successfully uploaded it. You are finished with this record and you will never revisit it again.
                                       // unless someone else edits it in BMS perhaps.
        InProgress = 5,                // you are editing a record that was downloaded from BMS, you got to upload it before you finish it.
        /// <summary>
        /// A record in Uploading must not be edited until its upload finishes.
        /// </summary>
        Uploading = 6,                 // this record is currently uplaoding in the background. It may not be finished yet, so you cannot edit it.
        Synced = 8,                    // a record fetched from the server and stored locally.
        SyncedSubform = 9,             // a subform record of a Synced record.
        TransientFromServer = 10,      // a record being shown from the server that is not stored.
        Offline = SubmittedAwaitingUpload,  // a background upload failed; the record waits to be uploaded again.
        Draft = CurrentlyEdited,       // a foreground upload failed; the record goes back to being edited.
        ValidationFailure = InProgress // the server rejected this record's values; it waits in My tasks for the user to correct them.
    }
}
