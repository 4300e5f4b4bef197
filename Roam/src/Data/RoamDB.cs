/*
 * Wraps one SQLite connection with locked reads and writes for the app's local store: form
 * definitions (forms, sections, fields, lookups, matrices, templates), records with their
 * per-field values, reference data lists, attached files, settings and an operation log. Nearly
 * every database call runs inside a lock on one static object shared by all instances, and since
 * C# locks are reentrant, locked methods freely call one another. Records are created with a full
 * set of field values, edited, moved through upload statuses, and removed by DeleteSavedRecord,
 * which cascades to children, dependent rows and files on disk. Conditions parsed from XML get
 * callbacks into this class before they are evaluated against the database or in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Roam.Conditions;
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Data.QueryBuilder;
using Roam.Services;
using Roam.Utils;
using SQLite;
using Xamarin.Essentials;
using File = System.IO.File;

namespace Roam.Data
{
	/// <summary>
	/// This class handles all of the app's dependency with the small footprint database
	/// </summary>
	public partial class RoamDB
	{
		/// <summary>
		/// The connection the queries below run on; most of them reach it only while holding
		/// Locker.
		/// </summary>
		private readonly SQLiteConnection _database;
		/// <summary>
		/// Loads, saves and deletes files under the attachments folder; each load and save here
		/// hands it the encryption service.
		/// </summary>
		private readonly IFileUtils _fileUtils;
		private readonly IEncryptionService _encryptionService;

        /// <summary>
        /// Static, so one lock is shared by every RoamDB instance; Monitor locks are reentrant,
        /// which lets a method holding it call others that take it again, such as NewRecord calling
        /// GetSections or SaveSetting calling Update.
        /// </summary>
        private static readonly object Locker = new object();
        /// <summary>
        /// Relative folder that PhotoPath and the attachment methods combine file names under.
        /// </summary>
        private const string AttachmentsFolder = "photos";
		private const string PhotosExtension = ".jpg";
		/// <summary>
		/// Appended to the file name before the extension, so photo "abc" has its thumbnail at
		/// photos/abcT.jpg beside photos/abc.jpg.
		/// </summary>
		private const string ThumbnailSuffix = "T";
		/// <summary>
		/// How many of the newest upload history rows PruneUploadHistoryTable keeps.
		/// </summary>
		private const int CountOfUploadHistoryItemsToRetain = 15;

        public RoamDB(IFileUtils fileUtils, SQLiteConnection connection, IEncryptionService encryptionService)
		{
			this._database = connection;
			this._fileUtils = fileUtils;
		    this._encryptionService = encryptionService;
		}

		/// <summary>
		/// Forms offered for new tasks: top-level, creatable and allowed from the new task page,
		/// sorted by OrderNo with ties by name. Results are materialized with ToList inside the
		/// lock so the query runs before the lock is released.
		/// </summary>
		public IEnumerable<AlvovexForm> GetMainForms()
		{
		    lock (Locker)
		    {
		        return _database.Table<AlvovexForm>()
		            .Where(f => !f.Subform && f.IsCreatable && f.AllowAddFromNewTaskPage)
		            .OrderBy(f => f.OrderNo)
		            .ThenBy(f => f.Name)
		            .ToList();
		    }
		}

		/// <summary>
		/// Top-level forms that have a default component list id and a non-empty attribute list, in
		/// the same OrderNo then Name order as GetMainForms.
		/// </summary>
		public IEnumerable<AlvovexForm> GetSearchableForms()
		{
			lock (Locker)
			{
				return _database.Table<AlvovexForm>()
					.Where(f => !f.Subform && f.DefaultComponentListId != null
					                       && f.DefaultComponentListAttributes != null &&
					                       f.DefaultComponentListAttributes != string.Empty)
					.OrderBy(f => f.OrderNo)
					.ThenBy(f => f.Name)
					.ToArray();
			}
		}

        /// <summary>
        /// Generic writes: each wraps the matching sqlite-net call in the lock so writes from
        /// different threads never overlap on the connection.
        /// </summary>
        public void InsertOrReplace(object obj)
        {
			lock (Locker)
			{
				this._database.InsertOrReplace(obj);
			}
		}

        public void Insert(object obj)
        {
			lock (Locker)
			{
				this._database.Insert(obj);
			}
		}

        /// <summary>
        /// Stores a record-specific reference data entry unless an entry with the same UniqueId
        /// already exists in the shared AlvovexRefDataRecord table, or the same entry is already
        /// stored for this record; both duplicate cases return without writing.
        /// </summary>
        public void Insert(AlvovexRecordRefData recordRefData)
        {
			lock (Locker)
			{
				if (_database.Table<AlvovexRefDataRecord>().FirstOrDefault(r => r.UniqueId == recordRefData.UniqueId) !=
					null)
				{
					return;
				}

				if (_database.Table<AlvovexRecordRefData>().FirstOrDefault(r =>
					r.UniqueId == recordRefData.UniqueId && r.RecordId == recordRefData.RecordId) != null)
				{
					return;
				}

				_database.Insert(recordRefData);
			}
		}

		/// <summary>
		/// Same rule for lookup values: skipped when the lookup already has a shared value with
		/// this Value, or this record already holds it. Matching is by Value and LookupId, not by
		/// row id.
		/// </summary>
		public void Insert(AlvovexRecordLookupValue recordLookupValue)
		{
			lock (Locker)
			{
				if (_database.Table<AlvovexLookupValue>().FirstOrDefault(r =>
						r.Value == recordLookupValue.Value && r.LookupId == recordLookupValue.LookupId)
					!= null)
				{
					return;
				}

				if (_database.Table<AlvovexRecordLookupValue>().FirstOrDefault(r =>
						r.Value == recordLookupValue.Value && r.LookupId == recordLookupValue.LookupId &&
						r.RecordId == recordLookupValue.RecordId)
					!= null)
				{
					return;
				}

				_database.Insert(recordLookupValue);
			}
		}

		public void Update(object obj)
        {
			lock (Locker)
			{
				this._database.Update(obj);
			}
		}

        /// <summary>
        /// Keeps the dirty flag sticky: a value already marked dirty is saved as is; otherwise it
        /// is compared with the stored copy and marked dirty only if the text changed. Example:
        /// stored "5" and new "5" stays clean, new "6" sets IsDirty. The stored row must exist,
        /// since Single throws when it is missing.
        /// </summary>
        public void Update(AlvovexRecordValue recordValue)
        {
			lock (Locker)
			{
				if (recordValue.IsDirty)
				{
					this._database.Update(recordValue);
				}
				else
				{
					var old = _database.Table<AlvovexRecordValue>().Single(r => r.Id == recordValue.Id);
					recordValue.IsDirty = old.Value != recordValue.Value;
					this._database.Update(recordValue);
				}
			}
		}

		public void UpdateAll(IEnumerable objects)
		{
			lock (Locker)
			{
				this._database.UpdateAll(objects);
			}
		}

		public void InsertAll(IEnumerable objects, Type type)
		{
			lock (Locker)
			{
				this._database.InsertAll(objects, type);
			}
		}

		/// <summary>
		/// Swallows only SQLite constraint failures, such as a duplicate primary key; every other
		/// SQLite error, and any other exception, propagates to the caller.
		/// </summary>
		public void InsertIgnoreError(object obj)
        {
			try
			{
				Insert(obj);
			}
			catch (SQLiteException ex)
			{
				if (ex.Result != SQLite3.Result.Constraint)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Raw SQL runner used by the delete helpers below; args bind to the ? placeholders in
		/// order.
		/// </summary>
		internal void ExecuteWithLock(string query, params object[] args)
		{
			lock (Locker)
			{
				_database.Execute(query, args);
			}
		}

        public void Delete(object obj)
        {
			lock (Locker)
			{
				this._database.Delete(obj);
			}
		}

        /// <summary>
        /// Uses the class name as the table name, which matches sqlite-net's default mapping.
        /// </summary>
        public void DeleteAll(Type type)
        {
			ExecuteWithLock("delete from " + type.Name);
		}

        /// <summary>
        /// Removes the table's row from SQLite's sqlite_sequence, which resets the AUTOINCREMENT
        /// counter so ids restart once the table is empty.
        /// </summary>
        public void ResetAutoIncrement(Type type)
        {
			ExecuteWithLock($"delete from sqlite_sequence where name = ?", type.Name);
		}

		/// <summary>
		/// With excludeSubforms only a top-level form matches; otherwise the first form with that
		/// id is returned, subform or not. Null when nothing matches.
		/// </summary>
		public AlvovexForm GetForm(string uniqueId, bool excludeSubforms = false)
		{
		    lock (Locker)
		    {
		        if (excludeSubforms)
		            return _database.Table<AlvovexForm>().FirstOrDefault(x => !x.Subform && x.UniqueId == uniqueId);

		        return _database.Table<AlvovexForm>().FirstOrDefault(x => x.UniqueId == uniqueId);
		    }
		}

		/// <summary>
		/// Loads every form and matches in memory because the comparison ignores case with the
		/// invariant culture; SingleOrDefault throws if two forms have names differing only in
		/// case.
		/// </summary>
		public AlvovexForm GetFormByName(string formName)
		{
			lock (Locker)
            {
                return _database.Table <AlvovexForm>().ToList().SingleOrDefault(f => f.Name.Equals(formName, StringComparison.InvariantCultureIgnoreCase));
			}
		}

		public IEnumerable<AlvovexFormSection> GetSections(AlvovexForm form)
		{
            lock (Locker)
            {
                return _database.Table<AlvovexFormSection>()
                .Where(s => s.FormId == form.UniqueId)
                .OrderBy(s => s.DisplayOrder)
                .ToArray();
			}
		}
        
        /// <summary>
        /// Sections of the form that hold at least one value for this record, keeping the
        /// DisplayOrder 0 section always and the others only when some value in them is dirty. The
        /// joins yield one row per value, so distinct collapses them to one row per section. A
        /// section with no values for the record is not returned, even at DisplayOrder 0.
        /// </summary>
        public IEnumerable<AlvovexFormSection> GetSectionsToUpload(AlvovexForm form, string recordId)
        {
            lock (Locker)
            {
                return _database.Query<AlvovexFormSection>(@"
                    select distinct AlvovexFormSection.* from AlvovexFormSection
                    join AlvovexFormField on AlvovexFormField.SectionId = AlvovexFormSection.UniqueId and AlvovexFormSection.FormId = ?
                    join AlvovexRecordValue on AlvovexRecordValue.FieldId = AlvovexFormField.UniqueId and AlvovexRecordValue.RecordId = ?
                    where (AlvovexFormSection.DisplayOrder = 0 or AlvovexRecordValue.IsDirty = 1)
                    ", form.UniqueId, recordId);
            }
        }

        /// <summary>
        /// Finds a field of the given type whose Reference points at relatedField's id; null if
        /// there is none.
        /// </summary>
        public AlvovexFormField GetRelatedFormFieldOfType(RoamFormFieldType type, AlvovexFormField relatedField)
        {
			lock (Locker)
			{
				return _database.Query<AlvovexFormField>("select * from AlvovexFormField where Type = ? and Reference = ?",
					(int)type, relatedField.UniqueId).FirstOrDefault();
			}
		}

        /// <summary>
        /// The parent's value for its subform field: the field of Subform type whose Reference is
        /// the subform's id, joined to the parent record's values. Null when the parent form has no
        /// such field or the value row does not exist.
        /// </summary>
        public AlvovexRecordValue GetSubformRecordValue(AlvovexRecord parentRecord, AlvovexForm subform)
        {
			lock (Locker)
			{
				var query = @"
                    select
                        AlvovexRecordValue.*
                    from
                        AlvovexRecordValue
                        join AlvovexFormField
                            on AlvovexFormField.UniqueId = AlvovexRecordValue.FieldId
                            and AlvovexFormField.Reference = ?
                            and AlvovexFormField.Type = ?
                    where
                        AlvovexRecordValue.RecordId = ?
                ";
				return _database.Query<AlvovexRecordValue>(query, subform.UniqueId, (int)RoamFormFieldType.Subform, parentRecord.Id).FirstOrDefault();
			}
		}

        /// <summary>
        /// Writes only when the flag actually changes, and does nothing when the subform value is
        /// missing.
        /// </summary>
        public void SetSubformRecordValueDirtyFlag(AlvovexRecord record, AlvovexForm subform, bool isDirty)
        {
			var subformRecordValue = GetSubformRecordValue(record, subform);
			if (subformRecordValue == null || subformRecordValue.IsDirty == isDirty) return;
			subformRecordValue.IsDirty = isDirty;
			Update(subformRecordValue);
		}

		public AlvovexRecordValue GetRecordValueById(string recordValueId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexRecordValue>().FirstOrDefault(rv => rv.Id == recordValueId);
			}
		}

		public AlvovexFormField GetFormField(string uniqueId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexFormField>().FirstOrDefault(x => x.UniqueId == uniqueId);
			}
		}

        /// <summary>
        /// No ordering is applied, so fields come back in table order.
        /// </summary>
        public IEnumerable<AlvovexFormField> GetFields(AlvovexFormSection section)
        {
			lock (Locker)
            {
                return _database.Query<AlvovexFormField>("select * from AlvovexFormField where SectionId = ?", section.UniqueId);
			}
        }

		/// <summary>
		/// Fields flagged Searchable in any section of the form, found by joining through the
		/// sections.
		/// </summary>
		public IEnumerable<AlvovexFormField> GetSearchableFields(string formId)
		{
			lock (Locker)
		    {
			    var query = @"
                                select AlvovexFormField.* 
                                from AlvovexFormField
                                join AlvovexFormSection on AlvovexFormSection.UniqueId = AlvovexFormField.SectionId
                                where AlvovexFormSection.FormId = ? and AlvovexFormField.Searchable = 1
                             ";

				return _database.Query<AlvovexFormField>(query, formId);
			}
		}

		/// <summary>
		/// Children are found through AlvovexFormFieldRelationship rows whose ParentFieldId is this
		/// field's id; the unqualified column names resolve to the only table that has each.
		/// </summary>
		public IEnumerable<AlvovexFormField> GetDynamicChildFields(AlvovexFormField field)
		{
			lock (Locker)
			{
				string query = @"
                                select AlvovexFormField.* from AlvovexFormField
                                join AlvovexFormFieldRelationship on UniqueId = ChildFieldId
                                where ParentFieldId = ?
                            ";

				return _database.Query<AlvovexFormField>(query, field.UniqueId);
			}
		}

        /// <summary>
        /// Returns the first record in CurrentlyEdited status with its form attached; if several
        /// exist, only one is returned.
        /// </summary>
        public AlvovexRecord GetCurrentlyEditedRecord()
        {
			lock (Locker)
			{
				var currentlyEditedRecord =
					_database.Table<AlvovexRecord>().FirstOrDefault(r => r.Status == (int)RecordStatus.CurrentlyEdited);

				if (currentlyEditedRecord != null) currentlyEditedRecord.Form = GetForm(currentlyEditedRecord.FormId);
				return currentlyEditedRecord;
			}
		}

        /// <summary>
        /// Reuses whichever record is being edited, whatever its form; a new record for form is
        /// created and inserted only when none exists.
        /// </summary>
        public AlvovexRecord GetCurrentlyEditedRecord(AlvovexForm form)
        {
			var currentlyEditedRecord = GetCurrentlyEditedRecord();
			if (currentlyEditedRecord == null)
			{
				currentlyEditedRecord = NewRecord(form, null);
			}
			return currentlyEditedRecord;
		}

		/// <summary>
		/// Inserts a record in CurrentlyEdited status with a new GUID, then one value per field of
		/// every section, built by GetRecordValue with defaults and permissions applied. The record
		/// row is written first so its id exists before its values, which go in through one
		/// InsertAll call. A non-null parentRecord makes this a child record.
		/// </summary>
		public AlvovexRecord NewRecord(AlvovexForm form, AlvovexRecord parentRecord)
        {
			var record = new AlvovexRecord
			{
				Id = Guid.NewGuid().ToString(),
				Status = (int)RecordStatus.CurrentlyEdited,
				Created = DateTime.Now,
				FormId = form.UniqueId,
				Form = form,
			};
			if (parentRecord != null)
			{
				record.ParentId = parentRecord.Id;
			}
			Insert(record);

            var recordValues = new List<AlvovexRecordValue>();

			foreach (var section in this.GetSections(form))
			{
				foreach (var field in this.GetFields(section))
				{
					var recordValue = GetRecordValue(record, field);
					recordValues.Add(recordValue);
				}
			}

			InsertAll(recordValues, typeof(AlvovexRecordValue));

			return record;
		}

		/// <summary>
		/// Returns the stored value for the record and field, or builds a new unsaved one with a
		/// new GUID, the field's component id and its effective write permission. A null Value is
		/// filled from the field default, and IsDefaultedFieldValue records whether a default was
		/// found; a stored non-null value is left alone. Record and Field are attached on every
		/// return.
		/// </summary>
		public AlvovexRecordValue GetRecordValue(AlvovexRecord record, AlvovexFormField field)
        {
			lock (Locker)
			{
				var value =
					_database.Table<AlvovexRecordValue>()
						.FirstOrDefault(rv => rv.RecordId == record.Id && rv.FieldId == field.UniqueId);
				if (value == null)
				{
					value = new AlvovexRecordValue
					{
						Id = Guid.NewGuid().ToString(),
						RecordId = record.Id,
						FieldId = field.UniqueId,
						ComponentFieldId = field.ComponentFieldId,
						IsWritable = GetEffectiveCreatablePermission(field),
						IsReadable = true
					};
				}

				if (value.Value == null)
				{
					value.Value = field.GetDefaultValue();
					value.IsDefaultedFieldValue = value.Value != null;
				}

				value.Record = record;
				value.Field = field;
				return value;
			}
		}

		/// <summary>
		/// A non-subform field is writable when it can be created; a subform field also needs its
		/// referenced form to exist and allow creation. Example: field.CanCreate true but no form
		/// with that Reference gives false.
		/// </summary>
		private bool GetEffectiveCreatablePermission(AlvovexFormField field)
		{
			if (!field.IsSubform()) return field.CanCreate;
            var subform = GetForm(field.Reference);
			var subformIsCreatable = subform?.CanCreate ?? false;

			return subformIsCreatable && field.CanCreate;
		}

		/// <summary>
		/// Local records in Uploaded status, with their forms attached.
		/// </summary>
		public IList<AlvovexRecord> GetUploadedRecords()
		{
			lock (Locker)
			{
				var query = _database.Table<AlvovexRecord>()
					.Where(r => !r.IsOnlineRecord && r.Status == (int)RecordStatus.Uploaded);
				return RecordsWithForms(query, null);
			}
		}

		public IList<AlvovexRecord> GetRecordsAwaitingUploadOrCurrentlyUploading()
		{
			// Contains on this array is turned by sqlite-net into an IN test, so both statuses
			// match in one query.
			var statuses = new[] {(int)RecordStatus.Uploading, (int)RecordStatus.SubmittedAwaitingUpload};

			lock (Locker)
			{
				var query = _database.Table<AlvovexRecord>()
					.Where(r => !r.IsOnlineRecord && statuses.Contains(r.Status));
				return RecordsWithForms(query, null);
			}
		}

		public IList<AlvovexRecord> GetInProgressRecords()
		{
			lock (Locker)
			{
				var query = _database.Table<AlvovexRecord>()
					.Where(r => !r.IsOnlineRecord && r.Status == (int)RecordStatus.InProgress);
				return RecordsWithForms(query, null);
			}
		}

		/// <summary>
		/// Materializes the records, then sets on each its Form (null if the form row is missing),
		/// the optional parent and its page visibility rows. Only records with a null FormId are
		/// dropped; a record whose form row is gone stays with Form null. The forms query is built
		/// once but run again for each record.
		/// </summary>
		private IList<AlvovexRecord> RecordsWithForms(IEnumerable<AlvovexRecord> savedRecords, AlvovexRecord parentRecord)
        {
            lock (Locker)
            {
                var records = savedRecords.ToList();
                var formIds = records.Select(r => r.FormId);

			    var query = _database.Table<AlvovexForm>().Where(f => formIds.Contains(f.UniqueId));
                foreach (var record in records)
			    {				
				    var form = query.FirstOrDefault(f => record.FormId == f.UniqueId);
				    record.Form = form;
				    if (parentRecord != null) record.ParentRecord = parentRecord;
                    record.PageVisibilityValues = GetVisibilityRecords(record.Id);				    
                }

				return records.Where(r => r.FormId != null).ToList();
            }
		}

        /// <summary>
        /// Page visibility rows for one record; RecordsWithForms attaches them to every record it
        /// returns.
        /// </summary>
        public List<AlvovexRecordPageVisibility> GetVisibilityRecords(string recordId)
        {
            lock (Locker)
            {
                return _database.Table<AlvovexRecordPageVisibility>().Where(f => f.RecordId == recordId).ToList();
            }
        }

        /// <summary>
        /// Only top-level, local records awaiting upload qualify, so child records are never picked
        /// here; the form is attached when one is found.
        /// </summary>
        public AlvovexRecord GetNextRecordToUpload()
        {
			lock (Locker)
			{
				var nextRecordToUpload = _database.Table<AlvovexRecord>()
					.OrderBy(r => r.LastUploadAttempt)
					.OrderBy(r => r.Created)
					.Where(r => r.Status == (int)RecordStatus.SubmittedAwaitingUpload && r.ParentId == null && !r.IsOnlineRecord).FirstOrDefault();

				if (nextRecordToUpload != null) {
					nextRecordToUpload.Form = GetForm(nextRecordToUpload.FormId);
				}

				return nextRecordToUpload;
			}
		}

        /// <summary>
        /// Returns every record left in Uploading to SubmittedAwaitingUpload, so
        /// GetNextRecordToUpload and the awaiting-upload list see it again.
        /// </summary>
        public void ResetUploadingRecords()
		{
			lock (Locker)
			{
                string query = "update AlvovexRecord set Status = ? where Status = ?";
                var cmd = _database.CreateCommand(query, RecordStatus.SubmittedAwaitingUpload, RecordStatus.Uploading);
                cmd.ExecuteNonQuery();
            }
		}

		/// <summary>
		/// All fields of a form across its sections, joined through AlvovexFormSection; no
		/// ordering.
		/// </summary>
		internal IEnumerable<AlvovexFormField> GetFields(string formUniqueId)
		{
			lock (Locker)
			{
				string query = @"
                                select AlvovexFormField.* 
                                from AlvovexForm 
                                join AlvovexFormSection on AlvovexForm.UniqueId = AlvovexFormSection.FormId 
                                join AlvovexFormField on AlvovexFormField.SectionId = AlvovexFormSection.UniqueId 
                                where AlvovexForm.UniqueId = ? ";

				return _database.Query<AlvovexFormField>(query, formUniqueId);
			}
		}

		/// <summary>
		/// Before listing a parent's child records of this form, each child still InProgress is
		/// fully deleted through DeleteSavedRecord, files and descendants included; the remaining
		/// children come back oldest first with forms attached.
		/// </summary>
		public IList<AlvovexRecord> GetSubformRecords(AlvovexForm form, AlvovexRecord parentRecord)
		{
			lock (Locker)
			{
				foreach (var inProgress in _database.Query<AlvovexRecord>(
					"select * from AlvovexRecord where FormId = ? and ParentId = ? and Status = ? order by Created",
					form.UniqueId, parentRecord.Id, RecordStatus.InProgress))
				{
					DeleteSavedRecord(inProgress);
				}

				var dbRecord = _database.Query<AlvovexRecord>(
					"select * from AlvovexRecord where FormId = ? and ParentId = ? order by Created", form.UniqueId,
					parentRecord.Id);
				return RecordsWithForms(dbRecord, parentRecord);
			}
		}

		/// <summary>
		/// Finds child records whose link field value is JSON text containing the given
		/// questionnaireName, sectionIndex and questionIndex, matched with LIKE on the raw text.
		/// The patterns expect exactly one space after each colon, and linkData must hold integer
		/// sectionIndex and questionIndex or the casts throw.
		/// </summary>
		public IList<AlvovexRecord> GetQuestionRelatedRecords(AlvovexForm form, AlvovexRecord parentRecord, AlvovexFormField linkField, JObject linkData)
		{
			lock (Locker)
			{
				var newlineSuffix = "\n%";
				var carriageReturnSuffix = "\r%";
				var commaSuffix = ",%";
				// Each index pattern must be followed by a newline, carriage return or comma, so
				// one index cannot match a longer one: for sectionIndex 1 the three patterns end
				// in "1\n%", "1\r%" and "1,%", so a stored "sectionIndex": 12 matches none of
				// them.
				var sectionIndexPrefix = "%\"sectionIndex\": " + ((int)linkData["sectionIndex"]).ToString();

				var sectionIndexNewlineFilter = sectionIndexPrefix + newlineSuffix;
				var sectionIndexCarriageReturnFilter = sectionIndexPrefix + carriageReturnSuffix;
				var sectionIndexCommaFilter = sectionIndexPrefix + commaSuffix;

				var questionIndexPrefix = "%\"questionIndex\": " + ((int)linkData["questionIndex"]).ToString();

				var questionIndexNewlineFilter = questionIndexPrefix + newlineSuffix;
				var questionIndexCarriageReturnFilter = questionIndexPrefix + carriageReturnSuffix;
				var questionIndexCommaFilter = questionIndexPrefix + commaSuffix;

				var questionnaireNameFilter = "%\"questionnaireName\": \"" + linkData["questionnaireName"]?.ToString() + "\"%";

				var query = "select r.* from AlvovexRecord r join AlvovexRecordValue rv on (rv.RecordId = r.Id and rv.FieldId = ? and rv.Value LIKE ? and (rv.Value LIKE ? OR rv.Value LIKE ? OR rv.Value LIKE ?) and (rv.Value LIKE ? OR rv.Value LIKE ? OR rv.Value LIKE ?))where FormId = ? and ParentId = ? order by Created";
				var dbRecord = _database.Query<AlvovexRecord>(query,
					linkField.UniqueId, questionnaireNameFilter,
					sectionIndexNewlineFilter, sectionIndexCarriageReturnFilter, sectionIndexCommaFilter,
					questionIndexNewlineFilter, questionIndexCarriageReturnFilter, questionIndexCommaFilter,
					form.UniqueId, parentRecord.Id);
				return RecordsWithForms(dbRecord, parentRecord);
			}
        }

		/// <summary>
		/// Loads every lookup and matches in memory; SingleOrDefault throws if two rows share the
		/// id.
		/// </summary>
		internal AlvovexLookup GetLookup(string uniqueId)
        {
			lock (Locker)
			{
				return _database.Table<AlvovexLookup>().ToList().SingleOrDefault(l => l.UniqueId == uniqueId);
			}
		}

		/// <summary>
		/// Example: PhotoPath("abc", true) gives photos/abcT.jpg with the platform separator; with
		/// false it gives photos/abc.jpg.
		/// </summary>
		private string PhotoPath(string fileName, bool thumbnail)
		{
			if (thumbnail)
				fileName += ThumbnailSuffix;

			var path = Path.Combine(AttachmentsFolder, fileName) + PhotosExtension;
			return path;
		}

		public void DeleteFile(string fileName)
		{
			this._fileUtils.DeleteFile(fileName);
		}

		/// <summary>
		/// Any failure while reading or decrypting yields null instead of an exception, so callers
		/// get null for a missing photo.
		/// </summary>
		public byte[] LoadPhotoData(string fileName, bool thumbnail)
		{
			var photoPath = PhotoPath(fileName, thumbnail);

			try
			{
				return this._fileUtils.LoadFileData(photoPath, this._encryptionService);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Attachments keep their own name and extension, unlike photos, which get ".jpg" appended.
		/// </summary>
		public byte[] LoadFileData(string fileName)
		{
			var photoPath = Path.Combine(AttachmentsFolder, fileName);

			try
			{
				return this._fileUtils.LoadFileData(photoPath, this._encryptionService);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Saves the full image and its thumbnail from the same source bytes, passing 1296 and 256
		/// as the size argument of the resize call.
		/// </summary>
		public void ResizePhotoAndCreateThumbnail(byte[] photoData, string fileName)
		{
			var path = PhotoPath(fileName, false);
			this._fileUtils.ResizeAndSavePhoto(path, photoData, 1296, this._encryptionService);
			var thumbnailPath = PhotoPath(fileName, true);
			this._fileUtils.ResizeAndSavePhoto(thumbnailPath, photoData, 256, this._encryptionService);
		}

		public void SaveAttachmentFile(byte[] fileData, string fileName)
		{
			var path = Path.Combine(AttachmentsFolder, fileName);
			this._fileUtils.SaveFile(path, fileData, this._encryptionService);
		}

		/// <summary>
		/// Deletes both the full image and its "T" thumbnail.
		/// </summary>
		public void DeletePhotoFiles(string photoId)
		{
			var path = PhotoPath(photoId, false);
			_fileUtils.DeleteFile(path);
			var thumbnailPath = PhotoPath(photoId, true);
			_fileUtils.DeleteFile(thumbnailPath);
		}

		public void DeleteAttachmentFile(string fileName)
		{
			var path = Path.Combine(AttachmentsFolder, fileName);
			_fileUtils.DeleteFile(path);
		}

		/// <summary>
		/// Walks sections, then questions, then photosAttached in questionnaire JSON. An object
		/// entry carries fileId and fileName: a name with an image extension deletes the photo and
		/// thumbnail, any other deletes an attachment stored under the id. A plain string entry is
		/// treated as a photo id. Questions whose photosAttached is not an array are skipped.
		/// </summary>
		public void DeleteQuestionnairePhotos(JObject questionnaireData)
		{
			foreach (JToken section in questionnaireData["sections"].Children())
			{
				var questions = section["questions"].Children();

				foreach (JToken question in questions)
				{
					JToken photoIds = question["photosAttached"];

					if (photoIds is JArray)
					{
                        
                        foreach (JToken photoId in photoIds)
						{
                            if (photoId is JObject)
                            {
                                string id = photoId["fileId"].ToString();
                                if (photoId["fileName"].ToString().HasImageExtension())
                                {
                                    DeletePhotoFiles(id);
                                }
                                else
                                {
                                    DeleteAttachmentFile(id);
                                }
                            }
                            else
                            {
                                DeletePhotoFiles((string)photoId);
                            }
						}
					}
				}
			}
		}

		/// <summary>
		/// Discards local edits on an online subform record: throws unless the record is online and
		/// has a parent, and returns at once when no value is dirty. Otherwise it deletes photo
		/// files named in questionnaire values, removes local file rows while keeping online ones,
		/// copies ServerValue back into Value with IsDirty cleared, and removes validation errors.
		/// </summary>
		public void RestoreOnlineRecord(AlvovexRecord record)
		{
			if (!record.IsOnlineRecord || record.ParentId.IsNullOrWhiteSpace())
			{
				throw new InvalidOperationException("Only online subform records can be restored.");
			}
			if (!RecordIsDirty(record)) return;

            lock (Locker)
			{
				DeleteQuestionnairePhotos(record);
				DeletePhotos(record, true);
				RestoreRecordValues(record);
				DeleteValidationErrors(record);

				// Children are handled after the parent's values are reset: online children are
				// restored the same way, returning early when clean, and local children are
				// deleted outright.
				var childRecords = _database.Table<AlvovexRecord>().Where(r => r.ParentId == record.Id).ToList();
				foreach (var childRecord in childRecords) {
					if (childRecord.IsOnlineRecord) {
						RestoreOnlineRecord(childRecord);	
					} else {
						DeleteSavedRecord(childRecord);
					}
				}
			}
		}

		/// <summary>
		/// True when at least one value of the record is dirty.
		/// </summary>
		private bool RecordIsDirty(AlvovexRecord record)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexRecordValue>().Count(rv => rv.RecordId == record.Id && rv.IsDirty) > 0;
			}
		}

		/// <summary>
		/// Cascading delete. Files go first because DeleteQuestionnairePhotos reads the record's
		/// values, which are removed near the end. Each child record is deleted recursively before
		/// the record's ref data, lookup values, page visibility rows, validation errors and
		/// values, with the record row last.
		/// </summary>
		public void DeleteSavedRecord(AlvovexRecord record)
        {
            lock (Locker)
            {
				DeleteQuestionnairePhotos(record);
				DeletePhotos(record, false);
				DeleteCachedAttachments(record.Id);

				_database.Table<AlvovexRecord>().Where(r => r.ParentId == record.Id).ToList()
					.ForEach(DeleteSavedRecord); // Delete all child records

				_database.Table<AlvovexRecordRefData>().Where(r => r.RecordId == record.Id).ToList()
					.ForEach(r => _database.Delete(r)); // Delete all RecordRefDatas

				_database.Table<AlvovexRecordLookupValue>().Where(r => r.RecordId == record.Id).ToList()
					.ForEach(r => _database.Delete(r)); // Delete all LookupValues

				_database.Table<AlvovexRecordPageVisibility>().Where(f => f.RecordId == record.Id).ToList()
					.ForEach(r => _database.Delete(r)); // Delete all PageVisibilities

				DeleteValidationErrors(record);
                _database.Execute("delete from AlvovexRecordValue where RecordId = ?", record.Id);
                _database.Delete(record);
            }
		}

		/// <summary>
		/// Validation errors are keyed by TorbetecId, not by the record's Id.
		/// </summary>
		private void DeleteValidationErrors(AlvovexRecord record)
		{
			_database.Table<AlvovexRecordValidationError>().Where(r => r.TorbetecId == record.TorbetecId).ToList()
				.ForEach(r => _database.Delete(r));
		}

		/// <summary>
		/// Files not marked online are removed from disk. Their rows are deleted as well; with
		/// localOnly, rows of online files are kept, and online files never have disk copies
		/// removed here.
		/// </summary>
		private void DeletePhotos(AlvovexRecord record, bool localOnly)
		{
			var photos = _database.Table<AlvovexFile>().Where(p => p.RecordId == record.Id).ToList();

			foreach (var photo in photos)
			{
				if (!photo.IsOnline)
				{
					DeletePhotoFiles(photo.FileId);
				}

				if (localOnly && photo.IsOnline) continue;
				_database.Delete(photo);
			}
		}

		/// <summary>
		/// A per-record folder under the app cache directory, named by record id, removed
		/// recursively with its contents.
		/// </summary>
		private void DeleteCachedAttachments(string recordId)
		{
			var path = Path.Combine(FileSystem.CacheDirectory, recordId);

			if (!Directory.Exists(path)) return;
			Directory.Delete(path, true);
		}

		/// <summary>
		/// Finds the non-null values of Questionnaire-type fields for the record and deletes the
		/// files their JSON lists; each such value must parse as a JSON object.
		/// </summary>
		private void DeleteQuestionnairePhotos(AlvovexRecord record)
		{
			var recordValues = _database.Query<AlvovexRecordValue>(@"
                select 
                    AlvovexRecordValue.*
                from 
                    AlvovexRecordValue
	                join AlvovexFormField on AlvovexFormField.UniqueId = AlvovexRecordValue.FieldId 
                        and AlvovexFormField.Type = ?
                where 
                    AlvovexRecordValue.RecordId = ? and AlvovexRecordValue.Value is not null
            ", (int) RoamFormFieldType.Questionnaire, record.Id);

			foreach (var recordValue in recordValues)
			{
				DeleteQuestionnairePhotos(JObject.Parse(recordValue.Value));
			}
		}

		/// <summary>
		/// Overwrites Value with ServerValue and clears IsDirty for every value of the record in
		/// one statement.
		/// </summary>
		private void RestoreRecordValues(AlvovexRecord record)
		{
		    _database.Execute(@"
                update
                    AlvovexRecordValue
                set
                    Value = ServerValue,
                    IsDirty = 0
                where
                    AlvovexRecordValue.RecordId = ?
            ", record.Id);
		}

		/// <summary>
		/// Lookup values for a field after conditions. If the lookup has any condition rows, a
		/// value shows only when it has a row whose condition is empty or met for record; with no
		/// condition rows, every non-hidden value shows. Record-specific values are then merged in
		/// and the result sorted by OrderNo.
		/// </summary>
		public IEnumerable<AlvovexLookupValue> GetLookupValues(AlvovexFormField field, AlvovexRecord record = null,
			string[] selectedValues = null)
		{
			lock (Locker)
			{
				var valueConds = _database.Table<AlvovexLookupValueCondition>()
					.Where(lvc => lvc.LookupId == field.Reference).ToArray();

				var visibleValues = valueConds.Where(lvc =>
							string.IsNullOrEmpty(lvc.Condition) || ConditionIsMet(lvc.Condition, record))
						.Select(lvc => lvc.LookupValueId);

                // The && binds tighter than ||, so a value whose Value is in selectedValues is
                // kept even when hidden or its condition fails. visibleValues is lazy, so its
                // conditions are evaluated again for each candidate value.
                var lookupValues = _database.Table<AlvovexLookupValue>().Where(l => l.LookupId == field.Reference)
                    .ToArray()
                    .Where(l => !l.IsHidden && (!valueConds.Any() || visibleValues.Any(v => v.Equals(l.Id))) ||
                                selectedValues?.Contains(l.Value) == true)
                    .ToArray();
                    

				return WithRecordSpecificLookupValues(lookupValues, record?.Id, field.Reference).OrderBy(l => l.OrderNo)
					.ToList();
			}
		}

		/// <summary>
		/// All values of a lookup by id, without conditions or record-specific values.
		/// </summary>
		public IEnumerable<AlvovexLookupValue> GetLookupValues(string lookupUniqueId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexLookupValue>().Where(l => l.LookupId == lookupUniqueId).ToList();
			}
		}


		/// <summary>
		/// Lookup values for the field plus this record's own values, kept only when their Value is
		/// in selectedIds (matched by Value, not Id), sorted by OrderNo.
		/// </summary>
		public IEnumerable<AlvovexLookupValue> GetSelectedLookupValues(AlvovexFormField field, IEnumerable<string> selectedIds,
			string recordId)
		{
			lock (Locker)
			{
				var query = _database.Table<AlvovexLookupValue>().Where(l => l.LookupId == field.Reference);
				return WithRecordSpecificLookupValues(query, recordId, field.Reference)
					.Where(l => selectedIds.Contains<string>(l.Value)).OrderBy(l => l.OrderNo)
					.ToList();
			}
		}

		/// <summary>
		/// Visible fields of ComponentLookup or ComponentLivePicker type; the enum integers are
		/// written into the SQL text.
		/// </summary>
		public IEnumerable<AlvovexFormField> GetComponentLookupFormFields()
		{
			lock (Locker)
			{
				return _database.Query<AlvovexFormField>("select * from AlvovexFormField where Hidden = 0 " +
				                                      $" and (Type = {(int) RoamFormFieldType.ComponentLookup}" +
				                                      $" or Type = {(int) RoamFormFieldType.ComponentLivePicker})");
			}
		}

		/// <summary>
		/// Searches a reference data list for a picker. SQL narrows by ListId, then by exact BmsId
		/// or LIKE on Value or ExtraInfo, the per-field filter and any dynamic condition, keeping
		/// the first 30 by Value. Record-specific entries are merged in afterwards, so the search
		/// text is applied again in memory before sorting by Value then ExtraInfo. A blank
		/// searchFor skips both search steps.
		/// </summary>
		public IList<AlvovexRefDataRecord> GetReferentialData(string recordId, AlvovexFormField field, string searchFor,
			bool isSearchForBmsId)
		{
			// The condition is parsed before taking the lock; it alters the query only when it is
			// a dynamic filter.
			var condition = Condition.FromXml(field.LookupFilterCondition);

			lock (Locker)
			{
				var query = Query.Where(Query.Select<AlvovexRefDataRecord>("RefData"), field.Reference,
					EqualityOperator.Equals, r => r.ListId);

				if (!string.IsNullOrWhiteSpace(searchFor))
				{
					if (isSearchForBmsId)
					{
						query = Query.Where(query, searchFor, EqualityOperator.Equals, x => x.BmsId);
					}
					else
					{
						query = Query.OrWhere(Query.Where(query, searchFor, EqualityOperator.Like, x => x.Value),
							searchFor, EqualityOperator.Like, x => x.ExtraInfo);
					}
				}

				if (field.FilterId.HasValue())
				{
					query = ApplyPerFieldFilter(query, field.FilterId, "RefData");
				}

				if (condition.IsDynamicFilter)
				{
					SetDynamicConditionProvider(condition);
					query = condition.Apply<AlvovexRefDataRecord>(query, recordId);
				}

				// Take(30) limits only rows from the list; entries added by the union are not
				// counted, so more than 30 can be returned.
				var refData = Query.Execute<AlvovexRefDataRecord>(
					Query.OrderBy(query, x => x.Value, "RefData").Take(30), _database);

				return WithRecordSpecificReferenceData(refData, recordId, field.Reference).Where(r =>
						searchFor.IsNullOrWhiteSpace() || r.Value.CaseInsensitiveContains(searchFor) ||
						r.ExtraInfo.CaseInsensitiveContains(searchFor) || r.BmsId.Equals(searchFor))
					.OrderBy(r => r.Value).ThenBy(r => r.ExtraInfo).ToList();
			}
		}

		/// <summary>
		/// Every entry of the field's list with both coordinates non-zero, after the per-field
		/// filter and any dynamic condition; no limit or ordering.
		/// </summary>
		public IList<AlvovexRefDataRecord> GetReferentialDataWithLocation(string recordId, AlvovexFormField field)
		{
			var condition = Condition.FromXml(field.LookupFilterCondition);

			lock (Locker)
			{
				var query = Query.Where(
					Query.Where(
						Query.Where(Query.Select<AlvovexRefDataRecord>("RefData"), field.Reference,
							EqualityOperator.Equals,
							r => r.ListId), 0d, EqualityOperator.NotEquals, r => r.Latitude), 0d, EqualityOperator.NotEquals,
					r => r.Longitude);

				if (field.FilterId.HasValue())
				{
					query = ApplyPerFieldFilter(query, field.FilterId, "RefData");
				}

				if (condition.IsDynamicFilter)
				{
					SetDynamicConditionProvider(condition);
					query = condition.Apply<AlvovexRefDataRecord>(query, recordId);
				}

				return Query.Execute<AlvovexRefDataRecord>(query, _database);
			}
		}

		/// <summary>
		/// Joins ref data to AlvovexRefDataRecordFilter on the ref data UniqueId under the "Filter"
		/// alias and keeps rows whose FilterId matches.
		/// </summary>
		private static IQueryBuilder<AlvovexRefDataRecord> ApplyPerFieldFilter(IQueryBuilder<AlvovexRefDataRecord> query,
			string filterId, string refDataAlias)
		{
			return Query.Where(Query.Join(query, On.Table<AlvovexRefDataRecordFilter>(),
						o => o.UniqueId, i => i.AlvovexRefDataRecordUniqueId, "Filter"), filterId, EqualityOperator.Equals,
					x => x.FilterId)
				.With<AlvovexRefDataRecord>(refDataAlias);
		}

		/// <summary>
		/// Treats the list as hierarchical when the one row checked has a HierarchyValue; an empty
		/// list gives false.
		/// </summary>
		public bool IsReferentialDataHierarchy(string listId)
		{
			lock (Locker)
			{
				var item = _database
					.Query<AlvovexRefDataRecord>("select * from AlvovexRefDataRecord where ListId = ? limit 1",
						listId).FirstOrDefault();

				return item?.HierarchyValue != null;
			}
		}

		/// <summary>
		/// True when at least one entry of the list has both coordinates non-zero.
		/// </summary>
		public bool HasLocationData(string listId)
		{
			lock (Locker)
			{
				var item = _database
					.Query<AlvovexRefDataRecord>(
						"select * from AlvovexRefDataRecord where ListId = ? and Latitude <> 0 and Longitude <> 0 limit 1",
						listId).FirstOrDefault();

				return item != null;
			}
		}

		/// <summary>
		/// Record id of the QR target entry matching list, attribute and scanned value, or null.
		/// </summary>
		public string GetSelectedQRTargetValueId(string listId, string attrib, string value)
		{
			return _database.Table<AlvovexRefDataRecordQRTarget>().Where(r =>
				r.ListId == listId && r.Attribute == attrib && r.Value == value).FirstOrDefault()?.RecordId;
		}

		public List<string> GetQRCodeTargetAttribs(string listId)
		{
			lock (Locker)
			{
			    return RoamDBQueries.GetQrCodeTargetAttribs(_database, listId);
			}
		}

		/// <summary>
		/// Selected entries by UniqueId, including this record's own entries; selectedIds is
		/// applied again after the union because those entries are added unfiltered. Sorted by
		/// Value.
		/// </summary>
		public IEnumerable<AlvovexRefDataRecord> GetSelectedReferentialData(AlvovexFormField field,
			IEnumerable<string> selectedIds, string recordId)
		{
			lock (Locker)
			{
				var query = _database.Table<AlvovexRefDataRecord>()
					.Where(r => r.ListId == field.Reference && selectedIds.Contains(r.UniqueId));

				return WithRecordSpecificReferenceData(query, recordId, field.Reference)
					.Where(r => selectedIds.Contains(r.UniqueId)).OrderBy(r => r.Value).ToList();
			}
		}

		/// <summary>
		/// Parent entry within the same list, or null when ParentId is null or names an entry
		/// outside the list.
		/// </summary>
		public AlvovexRefDataRecord GetReferentialDataParent(AlvovexFormField field, AlvovexRefDataRecord child)
		{
			lock (Locker)
			{
				var data = _database
					.Query<AlvovexRefDataRecord>("select * from AlvovexRefDataRecord where ListId = ? and UniqueId = ?",
						field.Reference, child.ParentId)
					.ToList();

				return data.Count > 0 ? data.First() : null;
			}
		}

		/// <summary>
		/// Returns one level of a list's hierarchy. With a parent, its direct children; without a
		/// parent and no filter, the level-0 entries. Without a parent but with a filter, every
		/// filtered entry is fetched and those whose parent is also in the result are dropped, so
		/// filtered entries with no visible parent act as roots.
		/// </summary>
		public IList<AlvovexRefDataRecord> GetReferentialDataChildren(AlvovexFormField field, AlvovexRefDataRecord parent)
		{
			lock (Locker)
			{
				var query = Query.Where(Query.Select<AlvovexRefDataRecord>("AlvovexRefDataRecord"), field.Reference,
					EqualityOperator.Equals, record => record.ListId);

				if (field.FilterId.HasValue())
				{
					query = Query.Where(Query.Join(query, On.Table<AlvovexRefDataRecordFilter>(),
							record => record.UniqueId, filter => filter.AlvovexRefDataRecordUniqueId,
							"AlvovexRefDataRecordFilter"),
						field.FilterId, EqualityOperator.Equals, filter => filter.FilterId)
						.With<AlvovexRefDataRecord>("AlvovexRefDataRecord");
				}

				if (parent == null)
				{
					if (field.FilterId.IsNullOrWhiteSpace())
					{
						query = Query.Where(query, 0, EqualityOperator.Equals, record => record.HierarchyLevel);
					}
				}
				else
				{
					query = Query.Where(query, parent.UniqueId, EqualityOperator.Equals, record => record.ParentId);
				}

				var data = Query.Execute<AlvovexRefDataRecord>(Query.OrderBy(query, record => record.Value), _database);

				if (parent == null && field.FilterId.HasValue())
				{
					// Example: filtered rows A with no parent, B with parent A, and C whose parent
					// X was filtered out leave A and C as roots.
					data = data.Where(d => data.All(p => p.UniqueId != d.ParentId)).ToList();
				}

				// HierarchyLevel and ParentId are rewritten on the returned objects only, not
				// saved; a filtered root gets ParentId null and level 0 even if stored with a
				// parent.
				foreach (var item in data)
				{
					item.HierarchyLevel = parent != null ? parent.HierarchyLevel + 1 : 0;
					item.ParentId = parent?.UniqueId;
				}

				return data;
			}
		}

		/// <summary>
		/// Uses T's class name as the table name; true when the table has at least one row.
		/// </summary>
		internal bool HasRecords<T>()
		{
			lock (Locker)
			{
				var typeName = typeof(T).Name;
				return _database.ExecuteScalar<int>($"select count(1) from {typeName} limit 1") > 0;
			}
		}

		/// <summary>
		/// Writes a row with a new GUID and the local time; without info the exception message
		/// becomes the Info text, and both can end up null.
		/// </summary>
		public void Log(OperationLogLevel level, string info = null, Exception exc = null)
		{
			var log = new AlvovexOperationLog
			{
				Id = Guid.NewGuid().ToString(),
				Timestamp = DateTime.Now,
				Info = info ?? exc?.Message,
				Exception = exc?.Message,
				StackTrace = exc?.StackTrace,
				Level = level
			};

			Insert(log);
		}

		/// <summary>
		/// Every log row, newest first.
		/// </summary>
		public IList<AlvovexOperationLog> GetOperationLogs()
		{
			lock (Locker)
			{
				return _database.Query<AlvovexOperationLog>("SELECT * FROM AlvovexOperationLog ORDER BY Timestamp DESC");
			}
		}
		
        /// <summary>
        /// The stored Timestamp is converted to a Unix time for SQLite's 'unixepoch' modifier and
        /// compared by calendar date, so every entry from two days before today onward matches, a
        /// window spanning parts of three days.
        /// </summary>
        public IList<AlvovexOperationLog> GetOperationLogsLast48Hours()
        {
            lock (Locker)
            {
                return _database.Query<AlvovexOperationLog>("SELECT * FROM AlvovexOperationLog WHERE DATE(DATETIME(\"Timestamp\"/10000000 - 62135596800, 'unixepoch')) >= DATE('now', '-2 days')  ORDER BY Timestamp DESC");
            }
        }

        /// <summary>
        /// Locked wrappers over RoamDBQueries; SetValueConditionProviders hands this method and the
        /// three below to value conditions as callbacks.
        /// </summary>
        public string GetProfileValue(string profileField)
        {
            lock (Locker)
            {
                return RoamDBQueries.GetProfileValue(_database, profileField);
            }
	    }

        public IEnumerable<string> GetRollupValues(string componentRecordId)
        {
            lock (Locker)
            {
                return RoamDBQueries.GetRollupValues(_database, componentRecordId);
            }
        }

        public IEnumerable<AlvovexRefDataRecord> GetRefDataRecords(string recordId, string listId, IEnumerable<string> ids)
        {
            lock (Locker)
            {
                return RoamDBQueries.GetRefDataRecords(_database, recordId, listId, ids);
            }
        }

        public AlvovexFormField GetFormFieldForCondition(string fieldIdentifier)
        {
            lock (Locker)
            {
                return RoamDBQueries.GetFormField(_database, fieldIdentifier);
            }
        }

        /// <summary>
        /// The matrix that owns both axes; null when the axes belong to different matrices or do
        /// not exist.
        /// </summary>
        public AlvovexMatrix GetMatrix(string columnAxisId, string rowAxisId)
		{
			lock (Locker)
			{
				return _database.Query<AlvovexMatrix>(@"select matrix.* from AlvovexMatrix matrix
                        join AlvovexMatrixAxis columnAxis on (columnAxis.MatrixId = matrix.UniqueId and columnAxis.UniqueId = ?)
                        join AlvovexMatrixAxis rowAxis on (rowAxis.MatrixId = matrix.UniqueId and rowAxis.UniqueId = ?)", columnAxisId, rowAxisId)
					.FirstOrDefault();
			}
		}

		/// <summary>
		/// First result whose Value equals resultValue, across all matrices.
		/// </summary>
		public AlvovexMatrixResult GetMatrixResult(string resultValue)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexMatrixResult>().FirstOrDefault(x => x.Value == resultValue);
			}
		}

        /// <summary>
        /// Result at a column and row value pair; the search is not limited to one matrix.
        /// </summary>
        internal AlvovexMatrixResult GetMatrixResult(string columnValue, string rowValue)
        {
			lock (Locker)
			{
				return _database.Query<AlvovexMatrixResult>(
					"select * from AlvovexMatrixResult where ColumnValue = ? and RowValue = ?", columnValue, rowValue)
					.FirstOrDefault();
			}
		}

		/// <summary>
		/// Axis chosen by its OrderNo within the matrix.
		/// </summary>
		public AlvovexMatrixAxis GetMatrixAxis(string matrixId, int axisNo)
		{
			lock (Locker)
			{
				return _database.Query<AlvovexMatrixAxis>("select * from AlvovexMatrixAxis where MatrixId = ? and OrderNo = ?",
					matrixId, axisNo).FirstOrDefault();
			}
		}

		/// <summary>
		/// Values of one axis in OrderNo order.
		/// </summary>
		public IList<AlvovexMatrixValue> GetAxisValues(AlvovexMatrixAxis axis)
		{
			lock (Locker)
			{
				return _database
					.Query<AlvovexMatrixValue>("select * from AlvovexMatrixValue where MatrixAxisId = ? order by OrderNo",
						axis.UniqueId).ToList();
			}
		}

		/// <summary>
		/// Null inputs are stored as empty strings. The password is stored as Base64 of its UTF-8
		/// bytes, for example "abc" becomes "YWJj", and RetrieveCredentials returns it still
		/// encoded.
		/// </summary>
		public void UpdateCredentials(string username, string password)
		{
			username = username ?? "";
			password = password ?? "";
			var encodedPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(password));

			SaveSetting(RoamSetting.UserId, username);
			SaveSetting(RoamSetting.LoginPassword, encodedPassword);
		}

		/// <summary>
		/// Key is the user id and value the encoded password; each is null if never saved.
		/// </summary>
		public KeyValuePair<string, string> RetrieveCredentials()
		{
			var username = GetSettingValue(RoamSetting.UserId);
			var encodedPassword = GetSettingValue(RoamSetting.LoginPassword);
			return new KeyValuePair<string, string>(username, encodedPassword);
		}

		public void UpdateServerUrl(string serverUrl)
		{
			SaveSetting(RoamSetting.ServerUrl, serverUrl);
		}

		/// <summary>
		/// Settings are keyed by the enum's integer value.
		/// </summary>
		private AlvovexSetting GetSetting(RoamSetting key)
		{
			lock (Locker)
			{
				return _database.Query<AlvovexSetting>("select * from AlvovexSetting where Key = ?", (int) key)
					.FirstOrDefault();
			}
		}

		public string GetSettingValue(RoamSetting key)
		{
			return GetSetting(key)?.Value;
		}

		/// <summary>
		/// Null for missing, blank or unparseable text; it never throws on bad text.
		/// </summary>
		public DateTimeOffset? GetDateTimeOffsetSetting(RoamSetting key)
		{
			var value = GetSettingValue(key);

			return value.IsNullOrWhiteSpace() || !DateTimeOffset.TryParse(value, out var dateTimeOffset)
				? null
				: (DateTimeOffset?) dateTimeOffset;
		}

		/// <summary>
		/// Null only when the setting is missing; any other text must parse, or DateTime.Parse
		/// throws.
		/// </summary>
		public DateTime? GetDateTimeSetting(RoamSetting key)
		{
			var value = GetSettingValue(key);

			return value != null ? DateTime.Parse(value) : (DateTime?) null;
		}

		/// <summary>
		/// Upsert: updates the row for the key or inserts a new one, under the lock so two callers
		/// here cannot both insert the same key.
		/// </summary>
		public void SaveSetting(RoamSetting key, object value)
		{
			lock (Locker)
			{
				var existingSetting = GetSetting(key);

				if (existingSetting != null)
				{
					existingSetting.Value = SerializeSettingValue(value);
					Update(existingSetting);
					return;
				}

				var setting = new AlvovexSetting
				{
					Key = (int) key,
					Value = SerializeSettingValue(value)
				};

				Insert(setting);
			}
		}

		/// <summary>
		/// Dates use the round-trip "O" format, which the Parse and TryParse readers above accept;
		/// everything else uses ToString. A null value is stored as null, so clearing a setting
		/// keeps its row with a null Value.
		/// </summary>
		public static string SerializeSettingValue(object value)
		{
			if (value == null)
			{
				return null;
			}

			switch (value)
			{
				case DateTime objValue:   return objValue.ToString("O");
                case DateTimeOffset offsetValue: return offsetValue.ToString("O");
                default:
					return value.ToString();
			}
		}

		/// <summary>
		/// Picks templates for a field. With no FilterId, no KeywordField and no template keyword
		/// rows, every template is returned by name. Otherwise keywords are gathered from FilterId,
		/// the comma-separated value of the keyword field, and the field's template keywords whose
		/// conditions hold for the record or any ancestor; templates whose Keyword matches one,
		/// ignoring case, are returned by name.
		/// </summary>
		public IList<TDataModel> GetMatchingTemplateBasedTemplates<TDataModel>(AlvovexFormField field, AlvovexRecord record)
			where TDataModel : TemplateBasedDataModel, new()
		{
			lock (Locker)
			{
				var keywords = new List<string>();

				var templateKeywords = _database.Table<AlvovexQuestionnaireTemplateKeyword>()
					.Where(tk => tk.FormFieldId == field.UniqueId).ToArray();

				if (field.FilterId.IsNullOrWhiteSpace() && field.KeywordField.IsNullOrWhiteSpace() &&
				    !templateKeywords.Any())
				{
					return _database.Table<TDataModel>().OrderBy(t => t.Name).ToArray();
				}

				if (field.FilterId.HasValue())
				{
					keywords.Add(field.FilterId);
				}

				if (field.KeywordField.HasValue())
				{
					keywords.AddRange(GetKeywordsFromField(field.KeywordField, record));
				}

				var tks = templateKeywords.Where(tk => ConditionIsMet(tk.Condition, record)).Select(tk => tk.Keyword);
				keywords.AddRange(tks);

				var recursiveRecord = record;

				// Walks up ParentId links, testing the same keyword rows against each ancestor; a
				// keyword met at several levels is added more than once, which the Contains test
				// below ignores.
				while (recursiveRecord?.ParentId != null)
				{
					var parentRecord = _database.Table<AlvovexRecord>().FirstOrDefault(r => r.Id == recursiveRecord.ParentId);
					var parentTks = templateKeywords.Where(tk => ConditionIsMet(tk.Condition, parentRecord))
						.Select(tk => tk.Keyword);

					keywords.AddRange(parentTks);
					recursiveRecord = parentRecord;
				}

				// Loads every template and filters in memory for the invariant-culture
				// case-insensitive match.
				return _database.Table<TDataModel>().ToList()
					.Where(t => keywords.Contains(t.Keyword, StringComparer.InvariantCultureIgnoreCase))
					.OrderBy(t => t.Name).ToArray();
			}
		}

		/// <summary>
		/// Example: DisplayValue "Gas, Boiler , " gives ["Gas", "Boiler"]. For a ComponentLookup
		/// field the text is the referenced entry's Value and ExtraInfo joined by a comma, so both
		/// become keywords; a missing entry gives ", " and no keywords. record must not be null.
		/// </summary>
		private IEnumerable<string> GetKeywordsFromField(string fieldId, AlvovexRecord record)
		{
			var delimitedKeywords = string.Empty;
			var field = GetFormField(fieldId);
			var recordValue = record.GetValueForField(field);

			if (recordValue != null)
			{
				delimitedKeywords = field.FieldType == RoamFormFieldType.ComponentLookup
					? $"{GetReferentialDataRecord(recordValue.Value)?.Value}, {GetReferentialDataRecord(recordValue.Value)?.ExtraInfo}"
					: recordValue.DisplayValue;
			}

			return delimitedKeywords.Split(',')
				.Select(keyword => keyword.Trim())
				.Where(keyword => keyword.HasValue())
				.ToArray();
		}

		/// <summary>
		/// A TransientRecord is checked in memory against its own values; any other record, or
		/// null, is checked by a SQL query built from its id and parent id.
		/// </summary>
		private bool ConditionIsMet(string conditionXml, AlvovexRecord record)
		{
			var condition = Condition.FromXml(conditionXml);

			if (record is TransientRecord transientRecord)
			{
				return IsConditionTrue(record.Id, transientRecord.RecordValues, condition);
			}

			return IsConditionTrue(record?.Id, condition, record?.ParentId);
		}

		/// <summary>
		/// TrueCondition short-circuits without touching the database; a condition that yields no
		/// query counts as false.
		/// </summary>
		public bool IsConditionTrue(string recordId, ICondition condition, string parentId = null)
		{
			lock (Locker)
			{
				if (condition is TrueCondition) return true;

				SetValueConditionProviders(condition);

				var query = condition.GetQuery(recordId, parentId);

				return query != null && Query.IsTrue(query, _database);
			}
		}

		/// <summary>
		/// In-memory evaluation; providers are still set so value conditions can call back for
		/// profile, rollup, ref data and field lookups.
		/// </summary>
		public bool IsConditionTrue(string recordId, IEnumerable<AlvovexRecordValue> recordValues, ICondition condition)
		{
			lock (Locker)
			{
				SetValueConditionProviders(condition);

				return condition.Evaluate(recordId, recordValues);
			}
		}

		/// <summary>
		/// Recurses through composites so every nested value condition gets the callbacks. Children
		/// are copied to a list, given providers and assigned back, so the instances set up here
		/// are the ones evaluated later. Other condition kinds are left unchanged.
		/// </summary>
		private void SetValueConditionProviders(ICondition condition)
		{
			switch (condition)
			{
				case ValueCondition valueCondition:
                    valueCondition.ProfileValueProvider = GetProfileValue;
                    valueCondition.RollupProvider = GetRollupValues;
                    valueCondition.RefDataRecordProvider = GetRefDataRecords;
                    valueCondition.FormFieldProvider = GetFormFieldForCondition;
                    break;
				case CompositeCondition compositeCondition:
				{
					var childConditions = compositeCondition.Conditions.ToList();
					childConditions.ForEach(SetValueConditionProviders);
					compositeCondition.Conditions = childConditions;
					break;
				}
			}
		}

		/// <summary>
		/// A composite's children are parsed on each read, so they are kept once before the
		/// dynamic one that Apply uses gets its provider.
		/// </summary>
		private void SetDynamicConditionProvider(ICondition condition)
		{
			if (condition is CompositeCondition compositeCondition)
			{
				compositeCondition.Conditions = compositeCondition.Conditions.ToList();
			}

			if (condition.AsDynamicCondition() is DynamicCondition dynamicCondition)
			{
				dynamicCondition.AlvovexRecordProvider = _database.GetTopmostParentRecord;
			}
		}
		
		/// <summary>
		/// Deletes every online record with everything DeleteSavedRecord cascades to.
		/// </summary>
		public void DeleteOnlineRecords()
		{
            lock (Locker)
            {
				var onlineRecords =
					_database.Table<AlvovexRecord>().Where(cr => cr.IsOnlineRecord).ToArray();

				foreach (var onlineRecord in onlineRecords)
				{
					DeleteSavedRecord(onlineRecord);
				}
			}
        }

		/// <summary>
		/// True when any file row has this FileId.
		/// </summary>
		public bool hasPhoto(String photoId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexFile>().FirstOrDefault(rv => rv.FileId == photoId) != null;
			}
		}

		/// <summary>
		/// Files of one field of one record.
		/// </summary>
		public IEnumerable<AlvovexFile> GetFilesForRecord(string recordId, string fieldId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexFile>().Where(p => p.RecordId == recordId && p.FieldId == fieldId).ToArray();
			}
		}

		/// <summary>
		/// Adds this record's entries for the list; Union compares by UniqueId and keeps the first
		/// seen, so a shared entry wins over a record entry with the same id. Example: shared A, B
		/// with record B', C gives A, B, C.
		/// </summary>
		private IEnumerable<AlvovexRefDataRecord> WithRecordSpecificReferenceData(
			IEnumerable<AlvovexRefDataRecord> refData,
			string recordId,
			string listId)
		{
			var recordValues = _database.Table<AlvovexRecordRefData>()
				.Where(r => r.RecordId == recordId && r.ListId == listId).Select(r => r.ToRefDataRecord()).ToList();

			return refData.Union(recordValues, new AlvovexRefDataRecord.UniqueIdComparer());
		}

		/// <summary>
		/// Without a record id the values pass through unchanged; otherwise they are merged with
		/// Union using ValueComparer, shared values first, so they win on duplicates.
		/// </summary>
		private IEnumerable<AlvovexLookupValue> WithRecordSpecificLookupValues(
			IEnumerable<AlvovexLookupValue> lookupValues,
			string recordId,
			string lookupId)
		{
			if (recordId.IsNullOrWhiteSpace()) return lookupValues;

			var recordValues = _database.Table<AlvovexRecordLookupValue>()
				.Where(r => r.RecordId == recordId && r.LookupId == lookupId);

			return lookupValues.Union(recordValues, new AlvovexLookupValue.ValueComparer());
		}

		/// <summary>
		/// Each transaction call holds the lock only for itself; RunActionsInTransaction holds it
		/// across the whole transaction.
		/// </summary>
		public void BeginTransaction()
		{
			lock (Locker)
			{
				_database.BeginTransaction();
			}
		}

		public void CommitTransaction()
		{
			lock (Locker)
			{
				_database.Commit();
			}
		}

		public void RollbackTransaction()
		{
			lock (Locker)
			{
				_database.Rollback();
			}
		}

		public AlvovexLookup GetLookup(AlvovexFormField field)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexLookup>().ToList().SingleOrDefault(l => l.UniqueId == field.Reference);
			}
		}

		/// <summary>
		/// Deletes errors keyed by TorbetecId for each id given; no ids means nothing is deleted.
		/// </summary>
		public void ClearValidationForRecords(params string[] recordIds)
		{
			lock (Locker)
			{
				foreach (var id in recordIds)
				{
					_database.Execute("delete from AlvovexRecordValidationError where TorbetecId = ?", id);
				}
			}
		}

		/// <summary>
		/// Matches any error whose HierarchyPath contains the record id as a substring, which
		/// includes errors on descendants, since their paths embed each ancestor's id.
		/// </summary>
		public IEnumerable<AlvovexRecordValidationError> GetRecordValidationErrors(AlvovexRecord record)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexRecordValidationError>().Where(r => r.HierarchyPath.Contains(record.Id))
					.ToArray();
			}
		}

		/// <summary>
		/// Recursive query over the record and all its descendants. The seed row is the record
		/// itself with path "FormId.Id/"; each child appends its own "FormId.Id/" to its parent's
		/// path and gets its ServerId as TorbetecId or, without one, a fixed prefix joined to the
		/// first 20 characters of its Id. Example: r1 of form F1 with child r2 of form F2 gives
		/// F1.r1/ and F1.r1/F2.r2/.
		/// </summary>
		public IEnumerable<RecordHierarchyPath> GetRecordHierarchyPaths(AlvovexRecord record)
		{
			lock (Locker)
			{
				var seperatorToken = $"{record.FormId}.{record.Id}/";
				string query = @"
                    with recursive
                        record_hierarchy(TorbetecId, RecordId, HierarchyPath) as (
                            values(?, ?, ?)
                            union all
                            select 
                                coalesce(AlvovexRecord.ServerId, 'AQAA' || substr(AlvovexRecord.Id, 1, 20)),
                                AlvovexRecord.Id, 
                                record_hierarchy.HierarchyPath || AlvovexRecord.FormId || '.' ||  AlvovexRecord.Id || '/'
                            from
                                AlvovexRecord 
                                join record_hierarchy on AlvovexRecord.ParentId = record_hierarchy.RecordId
                        )

                    select
                        record_hierarchy.TorbetecId,
                        record_hierarchy.HierarchyPath
                    from
                        record_hierarchy;
                ";

				return _database.Query<RecordHierarchyPath>(query, record.TorbetecId, record.Id, seperatorToken);
			}
		}

		/// <summary>
		/// Removes reference data for the given lists. Filters and relationships go first because
		/// they are found by joining to AlvovexRefDataRecord; then QR targets, the entries
		/// themselves, and each AlvovexRefDataType row by its key. List ids become SQL literals
		/// with single quotes doubled, so a'b becomes 'a''b'. Each step takes the lock on its own.
		/// </summary>
		public void DeleteBatchedReferentialDataForList(Dictionary<string, IEnumerable<string>> relationshipsGroupedByListId)
        {
            var listIds = string.Join(",", relationshipsGroupedByListId.Keys.Select(i => $"'{i.Replace("'", "''")}'"));
            var refDataListIdPredicate = $@"AlvovexRefDataRecord.ListId in ({listIds})";
            var qrRefDataListIdPredicate = $@"AlvovexRefDataRecordQRTarget.ListId in ({listIds})";

			DeleteAlvovexRefDataRecordFilters(refDataListIdPredicate);
            DeleteBatchedAlvovexRelationships(relationshipsGroupedByListId);
            DeleteAlvovexRefDataRecordQRTarget(qrRefDataListIdPredicate);
            DeleteAlvovexRefDataRecords(refDataListIdPredicate);

			foreach (var listId in relationshipsGroupedByListId.Keys)
			{
				lock (Locker)
				{
					_database.Delete<AlvovexRefDataType>(listId);
				}
			}
		}

		private void DeleteAlvovexRefDataRecords(string predicate, params object[] args)
		{
			var query = $@"
                    delete from AlvovexRefDataRecord
                    where {predicate};";

			ExecuteWithLock(query, args);
		}

		private void DeleteAlvovexRefDataRecordQRTarget(string predicate, params object[] args)
		{
			var query = $@"
                    delete from AlvovexRefDataRecordQRTarget
                    where {predicate};";

			ExecuteWithLock(query, args);
		}

		/// <summary>
		/// Builds one predicate per list joined with OR; AND binds tighter, so no parentheses are
		/// needed. Blank relationship ids are dropped, and a list with none left matches every
		/// relationship touching its entries. Example: L1 with [R1, ""] and L2 with [] give ListId
		/// = 'L1' and RelationshipId in ('R1') or ListId = 'L2'. A relationship matches when its
		/// ForeignKeyValue or PrimaryKeyValue names an entry.
		/// </summary>
		private void DeleteBatchedAlvovexRelationships(Dictionary<string, IEnumerable<string>> relationshipsGroupedByListId)
		{
			Func<IEnumerable<string>, string> buildRelationshipValues = relationships => string.Join(",", relationships.Select(r => $"'{r.Replace("'", "''")}'"));

			var predicates = relationshipsGroupedByListId.Select(r =>
			{
				var predicate = new StringBuilder($"AlvovexRefDataRecord.ListId = '{r.Key.Replace("'", "''")}'");
				var relationships = r.Value.Where(re => !string.IsNullOrEmpty(re));
				if (relationships.Any())
				{
                    predicate.Append($" and AlvovexRelationship.RelationshipId in ({buildRelationshipValues(relationships)})");
                }
				return predicate.ToString();
            });

			var predicate = string.Join(" or ", predicates);

			var query = $@"
                    delete from AlvovexRelationship
                    where AlvovexRelationship.Id in (
	                    select
		                    AlvovexRelationship.Id
	                    from
		                    AlvovexRelationship
		                    join AlvovexRefDataRecord on AlvovexRefDataRecord.UniqueId = AlvovexRelationship.ForeignKeyValue 
			                    or AlvovexRefDataRecord.UniqueId = AlvovexRelationship.PrimaryKeyValue
	                    where {predicate}
                    );";

			ExecuteWithLock(query);
        }

        /// <summary>
        /// Filter rows attached to the entries the predicate selects.
        /// </summary>
        private void DeleteAlvovexRefDataRecordFilters(string predicate, params object[] args)
        {
            var query = $@"
                    delete from AlvovexRefDataRecordFilter
                    where AlvovexRefDataRecordFilter.Id in (
	                    select
		                    AlvovexRefDataRecordFilter.Id
	                    from
		                    AlvovexRefDataRecordFilter
		                    join AlvovexRefDataRecord on AlvovexRefDataRecord.UniqueId = AlvovexRefDataRecordFilter.AlvovexRefDataRecordUniqueId
	                    where {predicate}
                    );";

            ExecuteWithLock(query, args);
        }

        /// <summary>
        /// All entries of one list, unfiltered and unordered.
        /// </summary>
        public IReadOnlyCollection<AlvovexRefDataRecord> GetReferentialDataForList(string listId)
        {
			lock (Locker)
			{
				return _database.Table<AlvovexRefDataRecord>().Where(r => r.ListId == listId).ToList();
			}
		}

        /// <summary>
        /// Hashes for the given filter ids, fetched with one IN test.
        /// </summary>
        public IEnumerable<AlvovexFilterHash> GetFilterHashes(string[] filterIds)
        {
            lock (Locker)
            {
                return _database.Table<AlvovexFilterHash>().Where(f => filterIds.Contains(f.FilterId)).ToList();
            }
        }

        /// <summary>
        /// Every form, subforms included.
        /// </summary>
        public IEnumerable<AlvovexForm> GetAllForms()
        {
            lock (Locker)
            {
                return _database.Table<AlvovexForm>().ToList();
            }
        }

        /// <summary>
        /// Relationships whose parent field belongs to the form, found through the field and
        /// section tables, so this has to run while those rows still exist.
        /// </summary>
        private void DeleteAlvovexFormFieldRelationships(string formId)
		{
            ExecuteWithLock($@"
                    delete from AlvovexFormFieldRelationship
                    where AlvovexFormFieldRelationship.ParentFieldId in (
                        select 
                            AlvovexFormFieldRelationship.ParentFieldId
                        from 
                            AlvovexFormFieldRelationship
                            join AlvovexFormField on AlvovexFormField.UniqueId = AlvovexFormFieldRelationship.ParentFieldId
                            join AlvovexFormSection on AlvovexFormSection.UniqueId = AlvovexFormField.SectionId
                        where
                            AlvovexFormSection.FormId = ?
                    );", formId);
		}

		/// <summary>
		/// Fields are located through the form's sections, so this must run before the sections are
		/// deleted.
		/// </summary>
		private void DeleteAlvovexFormFields(string formId)
		{
            ExecuteWithLock($@"
                    delete from AlvovexFormField
                    where AlvovexFormField.UniqueId in (
                        select
                            AlvovexFormField.UniqueId
                        from
                            AlvovexFormField
                            join AlvovexFormSection on AlvovexFormSection.UniqueId = AlvovexFormField.SectionId
                        where
                            AlvovexFormSection.FormId = ?
                    );", formId);
        }

		private void DeleteAlvovexFormSections(string formId)
		{
            ExecuteWithLock($@"
                    delete from AlvovexFormSection
                    where AlvovexFormSection.FormId = ?;", formId);
        }
        
        /// <summary>
        /// Removes a form's definition from the leaves up: relationships and template keywords,
        /// which locate fields through sections; fields, which locate sections; then sections and
        /// the form. Lookups and matrices are left for DeleteOrphanFormDefinitionData.
        /// </summary>
        public void DeleteFormDefinitionData(string formId)
		{
            DeleteAlvovexFormFieldRelationships(formId);
            DeleteAlvovexQuestionnaireTemplateKeywords(formId);
			DeleteAlvovexFormFields(formId);
            DeleteAlvovexFormSections(formId);
			DeleteAlvovexForm(formId);
        }

        private void DeleteAlvovexForm(string formId)
		{
			lock (Locker)
			{
				_database.Delete<AlvovexForm>(formId);
			}
		}

		/// <summary>
		/// Keywords of fields in the form, found through fields and sections.
		/// </summary>
		private void DeleteAlvovexQuestionnaireTemplateKeywords(string formId)
		{
			var query = $@"
                    delete from AlvovexQuestionnaireTemplateKeyword
                    where AlvovexQuestionnaireTemplateKeyword.FormFieldId in (
                        select
                            AlvovexQuestionnaireTemplateKeyword.FormFieldId
                        from
                            AlvovexQuestionnaireTemplateKeyword
                            join AlvovexFormField on AlvovexFormField.UniqueId = AlvovexQuestionnaireTemplateKeyword.FormFieldId
                            join AlvovexFormSection on AlvovexFormSection.UniqueId = AlvovexFormField.SectionId
                        where
                            AlvovexFormSection.FormId = ?
                    );";

			ExecuteWithLock(query, formId);
		}

		/// <summary>
		/// Lookups that no field's Reference points at.
		/// </summary>
		private void DeleteAlvovexLookupOrphans()
		{
			var query = @"
                    delete from AlvovexLookup
                    where AlvovexLookup.UniqueId not in (
                        select
                            AlvovexFormField.Reference
                        from
                            AlvovexFormField
                    );";

			ExecuteWithLock(query);
		}

		/// <summary>
		/// Values whose lookup no longer exists; run after the lookup cleanup, it also catches
		/// values of lookups just removed.
		/// </summary>
		private void DeleteAlvovexLookupValueOrphans()
		{
			var query = @"
                    delete from AlvovexLookupValue
                    where AlvovexLookupValue.LookupId not in (
                        select
                            AlvovexLookup.UniqueId
                        from
                            AlvovexLookup
                    );";

			ExecuteWithLock(query);
		}

		/// <summary>
		/// Matrices that no field's Reference points at.
		/// </summary>
		private void DeleteAlvovexMatrixOrphans()
		{
			var query = @"
                    delete from AlvovexMatrix
                    where AlvovexMatrix.UniqueId not in (
                        select
                            AlvovexFormField.Reference
                        from
                            AlvovexFormField
                    );";

			ExecuteWithLock(query);
		}

		/// <summary>
		/// Axes whose matrix no longer exists.
		/// </summary>
		private void DeleteAlvovexMatrixAxisOrphans()
		{
			var query = @"
                    delete from AlvovexMatrixAxis
                    where AlvovexMatrixAxis.MatrixId not in (
                        select
                            AlvovexMatrix.UniqueId
                        from
                            AlvovexMatrix
                    );";

			ExecuteWithLock(query);
		}

		/// <summary>
		/// Values whose axis no longer exists.
		/// </summary>
		private void DeleteAlvovexMatrixValueOrphans()
		{
			var query = @"
                    delete from AlvovexMatrixValue
                    where AlvovexMatrixValue.MatrixAxisId not in (
                        select
                            AlvovexMatrixAxis.UniqueId
                        from
                            AlvovexMatrixAxis
                    );";

			ExecuteWithLock(query);
		}

		/// <summary>
		/// Results whose column or row value no longer appears among any matrix values.
		/// </summary>
		private void DeleteAlvovexMatrixResultOrphans()
		{
			var query = @"
                    delete from AlvovexMatrixResult
                    where 
                        AlvovexMatrixResult.ColumnValue not in (select AlvovexMatrixValue.Value from AlvovexMatrixValue)
                        or AlvovexMatrixResult.RowValue not in (select AlvovexMatrixValue.Value from AlvovexMatrixValue);";

			ExecuteWithLock(query);
		}

		/// <summary>
		/// Order matters: each step removes rows whose owner the step before deleted, so an unused
		/// matrix takes its axes, their values and then the results with it in one pass.
		/// </summary>
		public void DeleteOrphanFormDefinitionData()
		{
            DeleteAlvovexLookupOrphans();
            DeleteAlvovexLookupValueOrphans();
            DeleteAlvovexMatrixOrphans();
            DeleteAlvovexMatrixAxisOrphans();
            DeleteAlvovexMatrixValueOrphans();
            DeleteAlvovexMatrixResultOrphans();
        }

		public IEnumerable<AlvovexQuestionnaireTemplate> GetQuestionnaireTemplates()
		{
			lock (Locker)
			{
				return _database.Table<AlvovexQuestionnaireTemplate>().ToList();
			}
		}

		/// <summary>
		/// True when the list has any entry with a parent.
		/// </summary>
		public bool IsHierarchicalListView(string listViewId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexRefDataRecord>().FirstOrDefault(x =>
					x.ListId == listViewId && x.ParentId != null) != null;
			}
		}

		/// <summary>
		/// Entries whose ParentId names no existing entry become roots with ParentId,
		/// HierarchyValue and HierarchyIdPath cleared; the parent is looked up by UniqueId across
		/// all lists, and only the children are limited to listId.
		/// </summary>
		public void PromoteOrphanedHierarchicalReferentialData(string listId)
		{
			const string sql = @"
                    update AlvovexRefDataRecord
                    set ParentId = null, HierarchyValue = null, HierarchyIdPath = null
                    where  AlvovexRefDataRecord.Id in (
                        select Child.Id
                        from AlvovexRefDataRecord Child
                            left join AlvovexRefDataRecord Parent on Child.ParentId = Parent.UniqueId
                        where Child.ParentId is not null 
                            and Parent.Id is null
                            and Child.ListId = ?
                    );";

			ExecuteWithLock(sql, listId);
		}

		/// <summary>
		/// Null when no entry has this UniqueId.
		/// </summary>
		public AlvovexRefDataRecord GetReferentialDataRecord(string uniqueId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexRefDataRecord>().FirstOrDefault(r => r.UniqueId == uniqueId);
			}
		}

		public bool HasReferentialData(string listId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexRefDataRecord>().FirstOrDefault(r => r.ListId == listId) != null;
			}
		}

		/// <summary>
		/// Newest upload first.
		/// </summary>
		public IEnumerable<AlvovexUploadHistory> GetAllUploadHistoryItems()
		{
			lock (Locker)
			{
				return _database.Table<AlvovexUploadHistory>().OrderByDescending(h => h.UploadedOn).ToArray();
			}
		}

		/// <summary>
		/// Keeps the rows whose ServerId is among those of the 15 rows with the latest UploadedOn
		/// and deletes the rest.
		/// </summary>
		public void PruneUploadHistoryTable()
		{
			const string sql = @"
                        delete from AlvovexUploadHistory
                        where ServerId not in (
                            select ServerId
                            from AlvovexUploadHistory
                            order by UploadedOn desc
                            limit ?
                        );";

			ExecuteWithLock(sql, CountOfUploadHistoryItemsToRetain);
		}

		/// <summary>
		/// Lookups with a non-empty MandatoryFilter.
		/// </summary>
		public IEnumerable<AlvovexLookup> GetFilteredLookups()
		{
			lock (Locker)
			{
				return _database.Table<AlvovexLookup>().Where(l => l.MandatoryFilter != null && l.MandatoryFilter != string.Empty).ToList();
			}
		}

		/// <summary>
		/// Record by Id, without its form attached.
		/// </summary>
		public AlvovexRecord GetAlvovexRecord(string recordId)
		{
			lock (Locker)
			{
				return _database.Table<AlvovexRecord>().Where(f => f.Id == recordId).FirstOrDefault();
			}
		}

		/// <summary>
		/// Fields whose FilterId equals filterId.
		/// </summary>
		public List<AlvovexFormField> getFormFieldsWithFilter(string filterId)
		{
			return _database.Table<AlvovexFormField>().Where(f => f.FilterId== filterId).ToList();
		}

		/// <summary>
		/// Runs the actions as one transaction while holding the lock throughout, so no other
		/// locked call can use the connection in between. The first exception stops the remaining
		/// actions, rolls back everything done so far and is rethrown. An empty list commits an
		/// empty transaction.
		/// </summary>
		public void RunActionsInTransaction(List<Action> actionsToRun)
		{
			lock (Locker)
			{
				try
				{
					BeginTransaction();

					actionsToRun.ForEach(action =>
					{
						action.Invoke();
					});

					CommitTransaction();
				}
				catch (Exception ex)
				{
					RollbackTransaction();
					throw ex;
				}
			}
		}

        /// <summary>
        /// First template file with this FileId, or null.
        /// </summary>
        public AlvovexTemplateFile GetTemplateFile(string fileUid)
        {
            return _database.Table<AlvovexTemplateFile>().FirstOrDefault(t => t.FileId == fileUid);
        }
    }
}
