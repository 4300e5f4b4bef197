/*
 * Records a summary of each uploaded record. It takes the record's values in the order the
 * transient record service returns them for the server data. It moves the first autonumber value
 * to the front and the first date value second, then keeps at most five values with their type,
 * label and display value. These are stored as JSON alongside the server id, form id, form name
 * and upload time.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Roam.Data;
using Roam.Data.Model;
using Roam.Infrastructure;
using Roam.RestApi.DataTransferObjects;

namespace Roam.Services
{
    public class UploadHistoryService : IUploadHistoryService
    {
        private readonly ITransientRecordService _transientRecordService;
        private readonly IRepository _repository;
        private readonly IDateTimeOffsetProvider _dateTimeOffsetProvider;

        public UploadHistoryService(IRepository repository, IDateTimeOffsetProvider dateTimeOffsetProvider, ITransientRecordService transientRecordService)
        {
            _repository = repository;
            _dateTimeOffsetProvider = dateTimeOffsetProvider;
            _transientRecordService = transientRecordService;
        }

        // @pre: The record we are saving always has it's latest records
        // Not enforcing this type of a thing with a READ ONLY type object because
        // the current way we are saving a record is through the ALVOVEX TYPE RECORD
        // But to restate, the client record must be up to date before we try to save it
        public void AddHistoryItem(AlvovexRecord record, RecordDto recordDataReturnedByServer)
        {
            var personalDetails = JsonConvert.SerializeObject(new HistoryRecordDetails
            {
                FieldDetails = GetFieldDetails(record, recordDataReturnedByServer).ToArray()
            });

            var historyData = new AlvovexUploadHistory
            {
                ServerId = recordDataReturnedByServer.UniqueId,
                FormId = record.FormId,
                FormName = record.FormName,
                UploadedOn = _dateTimeOffsetProvider.Now,
                SerializedRecordDetails = personalDetails
            };

            // Pruning runs after the insert on every call, so the new entry is already in the
            // table when it is pruned.
            _repository.InsertOrReplace(historyData);
            _repository.PruneUploadHistoryTable();
        }

        private IEnumerable<HistoryFieldDetails> GetFieldDetails(AlvovexRecord record, RecordDto recordDataReturnedByServer)
        {
            ICollection<TransientRecordValue> orderedValuesEntered =
                _transientRecordService.GetRecordValuesUsingProvidedData(record, recordDataReturnedByServer);

            TransientRecordValue nameValueEntry =
                orderedValuesEntered.FirstOrDefault(rv => rv.Field.FieldType == RoamFormFieldType.AutoNumber);

            TransientRecordValue dateValueEntry =
                orderedValuesEntered.FirstOrDefault(rv => rv.Field.FieldType == RoamFormFieldType.Date);

            // Removing these two stops them appearing twice once the remaining values are
            // appended. When no such field exists, the entry is null and the filter below drops
            // it.
            orderedValuesEntered.Remove(nameValueEntry);
            orderedValuesEntered.Remove(dateValueEntry);

            // For example, an autonumber, a date and six other values give the autonumber, the
            // date and the first three others. Without an autonumber, the date leads and four
            // others follow.
            return new[] {nameValueEntry, dateValueEntry}
                .Concat(orderedValuesEntered)
                .Where(rv => rv != null)
                .Take(5)
                .Select(rv =>
                    new HistoryFieldDetails
                    {
                        FormFieldType = rv.Field.FieldType,
                        Label = rv.Field.Name,
                        Value = rv.FieldHandler.FieldModel.FormDisplayValue
                    });
        }
    }
}
