using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using Roam.Services;
using Roam.Utils;
using SQLite;

namespace Roam.Data.Model
{
    /// <summary>
    /// Field-data record stored as a SQLite row. Members marked Ignore are not stored, and setters
    /// raise PropertyChanged only when the value actually changes. Derived properties are notified
    /// too, so bound views refresh.
    /// </summary>
    public class AlvovexRecord : INotifyPropertyChanged
    {
        /// <summary>
        /// Only fields that have a display value count toward this limit. Hidden or empty fields
        /// are passed over.
        /// </summary>
        private const int MaxSummaryInfoFields = 5; 

        public event PropertyChangedEventHandler PropertyChanged;

        private string _id;

        //This is the torbetec local Id
        [PrimaryKey]
        public string Id
        {
            get { return _id; }
            set
            {
                if (String.Equals(_id, value, StringComparison.Ordinal))
                    return;

                _id = value;

                // TorbetecId is built from Id for local records, so it changes with Id.
                OnPropertyChanged(nameof(TorbetecId));
                OnPropertyChanged(nameof(Id));
            }
        }

        private DateTime _created;
        public DateTime Created
        {
            get { return _created; }
            set
            {
                if (DateTime.Equals(_created, value))
                    return;

                _created = value;

                OnPropertyChanged(nameof(Created));
            }
        }

        private DateTime _lastUploadAttempt;
        public DateTime LastUploadAttempt
        {
            get { return _lastUploadAttempt; }
            set
            {
                if (DateTime.Equals(_lastUploadAttempt, value))
                    return;

                _lastUploadAttempt = value;

                OnPropertyChanged(nameof(LastUploadAttempt));
            }
        }

        private int _uploadsAttempts;
        public int UploadsAttempts
        {
            get { return _uploadsAttempts; }
            set
            {
                if (_uploadsAttempts == value)
                    return;

                _uploadsAttempts = value;

                OnPropertyChanged(nameof(UploadsAttempts));
            }
        }

        private int _status;
        public int Status
        {
            get { return _status; }
            set
            {
                if (_status == value)
                    return;

                _status = value;

                // IsEditable reads Status, so bindings on it must refresh too.
                OnPropertyChanged(nameof(IsEditable));
                OnPropertyChanged(nameof(Status));
            }
        }
        private bool _isOnlineRecord;
        public bool IsOnlineRecord
        {
            get { return _isOnlineRecord; }
            set
            {
                if (_isOnlineRecord == value)
                    return;

                _isOnlineRecord = value;

                //Trigger updates to the local record and the Edittable status
                OnPropertyChanged(nameof(IsLocalRecord));
                OnPropertyChanged(nameof(IsEditable));
                // IsOnlineRecord decides whether TorbetecId comes from ServerId or Id.
                OnPropertyChanged(nameof(TorbetecId));
                OnPropertyChanged(nameof(IsOnlineRecord));
            }
        }

        /// <summary>
        /// A TransientRecord is never local, whatever IsOnlineRecord says.
        /// </summary>
        [Ignore]
        public bool IsLocalRecord => !(this is TransientRecord) && !IsOnlineRecord;

        private bool _hasValidationErrors;
        [Ignore]
        public bool HasValidationErrors
        {
            get { return _hasValidationErrors; }
            set
            {
                if (_hasValidationErrors == value)
                    return;

                _hasValidationErrors = value;
                OnPropertyChanged(nameof(HasValidationErrors));
            }
        }

        private string _serverId;
        /// <summary>
        /// This is the id Of the record in the Torbetec Server
        /// </summary>
        [Indexed]
        public string ServerId
        {
            get { return _serverId; }
            set
            {
                if (String.Equals(_serverId, value, StringComparison.Ordinal))
                    return;

                _serverId = value;

                //Update the TorbetecId as well
                OnPropertyChanged(nameof(TorbetecId));
                OnPropertyChanged(nameof(ServerId));
            }
        }

        private string _formId;
        [Indexed]
        public string FormId
        {
            get { return _formId; }
            set
            {
                if (String.Equals(_formId, value, StringComparison.Ordinal))
                    return;

                _formId = value;
                OnPropertyChanged(nameof(FormId));
            }
        }

        private string _parentId;
        [Indexed]
        public string ParentId
        {
            get { return _parentId; }
            set
            {
                //Dont trigger unnecessary updates
                if (String.Equals(_parentId, value, StringComparison.Ordinal))
                    return;

                _parentId = value;

                OnPropertyChanged(nameof(ParentId));
            }
        }

        /// <summary>
        /// Virtual so subclasses can supply values another way. SummaryInfo and ToJsonThreadSafe
        /// call this once per field.
        /// </summary>
        public virtual AlvovexRecordValue GetValueForField(AlvovexFormField field)
        {
            return App.DB.GetRecordValue(this, field);
        }

        private AlvovexForm _form;
        /// <summary>
        /// The Form in which this record is in
        /// </summary>
        [Ignore]
        public AlvovexForm Form
        {
            get { return _form; }
            set
            {
                if (Equals(_form, value))
                    return;

                _form = value;

                OnPropertyChanged(nameof(FormName));
                OnPropertyChanged(nameof(SummaryInfo));
                OnPropertyChanged(nameof(Form));
            }
        }

        [Ignore]
        public string FormName => Form?.Name;

        private AlvovexRecord _parentRecord;

        [Ignore]
        public AlvovexRecord ParentRecord
        {
            get { return _parentRecord; }
            set
            {
                if (Equals(_parentRecord, value))
                    return;

                _parentRecord = value;

                // IsEditable falls back to the parent, so a new parent can change it.
                OnPropertyChanged(nameof(IsEditable));
                OnPropertyChanged(nameof(ParentRecord));
            }
        }

        [Ignore]
        //Convenience property rather than inspecting the Status property
        public virtual bool IsEditable
        {
            get
            {
                // Online records are always editable, and so are records with status 1 or 5. Any
                // other status takes its answer from the parent chain, and with no parent the
                // record is read-only.
                if (IsOnlineRecord || Status == (int)RecordStatus.CurrentlyEdited || Status == (int)RecordStatus.InProgress)
                    return true;

                if (ParentRecord != null)
                    return ParentRecord.IsEditable;

                return false;
            }
        }
       
        [Ignore]
        public virtual string SummaryInfo
        {
            // Form must be set before reading this. The result is empty when no visible field has
            // a value. Otherwise each value keeps its separator, so two values give "A; B; " with
            // the trailing "; ".
            get
            {
                var summaryInfoString = string.Empty;
                var fieldCount = 0;

                foreach (var section in Form.GetSections())
                {
                    // The limit is checked in both loops so that no further sections or fields are
                    // read once five values are collected.
                    if (fieldCount >= MaxSummaryInfoFields)
                        break;

                    foreach(var alvovexFormField in section.GetFields())
                    {
                        if (fieldCount >= MaxSummaryInfoFields)
                            break;

                        if(!alvovexFormField.Hidden)
                        {
                            var fieldValue = GetValueForField(alvovexFormField).FieldHandler.FieldModel.FormDisplayValue;
                            if(fieldValue.HasValue())
                            {
                                summaryInfoString += fieldValue + "; ";
                                fieldCount++;
                            }
                        }
                    }
                }
                return summaryInfoString;
            }
        }

        [Ignore]
        public string TorbetecId
        {
            get
            {
                //We dont persist the Torbetec Id, because it will change each time we versions the form
                return IsOnlineRecord ? ServerId : "AQAA" + Id.Substring(0, 20);
            }
        }

        private List<AlvovexRecordPageVisibility> _pageVisibilityValues = new List<AlvovexRecordPageVisibility>();

        /// <summary>
        /// This is for the prev-next to get the correct next and previous record in the filtered page
        /// </summary>
        [Ignore]
        public List<AlvovexRecordPageVisibility> PageVisibilityValues
        {
            get
            {
                return _pageVisibilityValues;
            }
            set
            {
                if (Equals(PageVisibilityValues, value))
                    return;


                _pageVisibilityValues = value;
                OnPropertyChanged(nameof(PageVisibilityValues));
            }
        }

        /// <summary>
        /// True only when the id ends with ".bms_" followed by one of the listed codes.
        /// "a.bms_9999999_86" matches, but "a_9999999_86" does not, because the ".bms_" part is
        /// required.
        /// </summary>
        private bool SkipSaveComponentFieldId(string componentFieldId)
        {
            var alvovexRecordTypeSelectionList = new List<string>();
            alvovexRecordTypeSelectionList.Add("9999999_86");
            alvovexRecordTypeSelectionList.Add("9999999_88");
            alvovexRecordTypeSelectionList.Add("9999999_89");
            alvovexRecordTypeSelectionList.Add("9999999_90");
            alvovexRecordTypeSelectionList.Add("9999999_91");
            alvovexRecordTypeSelectionList.Add("9999999_92");
            alvovexRecordTypeSelectionList.Add("9999999_93");
            alvovexRecordTypeSelectionList.Add("9999999_94");

            var itemStatusSelectionList = new List<string>
            {
                "9999999_08101",
                "9999999_08103",
                "9999999_08104"
            };

            return alvovexRecordTypeSelectionList.Any(compFieldId => componentFieldId.EndsWith(".bms_" + compFieldId)) ||
                   itemStatusSelectionList.Any(compFieldId => componentFieldId.EndsWith(".bms_" + compFieldId));
        }

        /// <summary>
        /// Builds one JSON property named by TorbetecId that holds every field uploaded from the
        /// sections GetSectionsToUpload returns for this Id. subformRecords is passed on to the
        /// serializer. Online records send only dirty, defaulted or AutoNumber values; local
        /// records send every value that passes the other checks.
        /// </summary>
        public JProperty ToJsonThreadSafe(AlvovexForm form, string subformParentFieldId, ref IList<JProperty> subformRecords, IRepository repository, Roam.Services.ITransientRecordService transientRecordService)
        {
            var formRecords = new JObject();
            var sections = form.GetSectionsToUpload(Id);
            foreach (var sec in sections)
            {
                foreach (var f in sec.GetFields())
                {
                    // The value is fetched before the skip checks because most of them read it.
                    var value = GetValueForField(f);
                    //Skip LOCATION field since these are serialized as part
                    //of the OBJECTLOCATION field. Skipping these fields will make sure that we don't
                    //persist the location field values as a yes/no value 
                    if (f.IsLocation() && !f.ComponentFieldId.HasValue())
                        continue;

                    //if this is an Online record, only upload the dirty values
                    if (IsOnlineRecord && !value.IsDirty && !value.IsDefaultedFieldValue && f.FieldType != RoamFormFieldType.AutoNumber)
                        continue;

                    //If the value is not allowed to be changed because a formula is the default, don't save..
                    if (value.Value != null && value.Value == f.GetDefaultValue() && value.Value.StartsWith("."))
                        continue;
                    
                    //Don't try to write the field to the in dict, if there's no value and we're not allowed to write the field's value.
                    if(!value.CanWrite && f.FieldType != RoamFormFieldType.AutoNumber)
                        continue;

                    //Don't save hidden components because event-cee does not allow it.
                    var componentFieldId = value.Field.ComponentFieldId;

                    if (SkipSaveComponentFieldId(componentFieldId))
                        continue;

                    var res =
                        Roam.Data.Model.Serializer.AlvovexRecordSerializer.RetrieveFieldProperties(value, sec, f, subformParentFieldId, ref subformRecords, repository, transientRecordService);
                    // A null result means the serializer produced nothing to send for this field.
                    if (res == null)
                        continue;

                    // JObject.Add throws if a property with the same name is already present, so
                    // each field must yield a distinct name.
                    formRecords.Add(res);
                }
            }

            // For a local record the name comes from Id, so the 20-character rule in TorbetecId
            // applies here too.
            return new JProperty(this.TorbetecId, formRecords);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a listener removed after the null check
            // cannot cause a null invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
