/*
 * Sends a record's JSON to the server for validation and stores any field errors locally.
 * ValidateRecord first clears earlier errors for every record in the response. If any record has
 * at least one field result, it saves one error row per message and throws ValidationException,
 * which RecordUploadService records as a validation failure. Each error row carries that record's
 * hierarchy path from the repository.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Roam.Data;
using Roam.Data.Model;
using Roam.Infrastructure;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using Roam.Utils;

namespace Roam.Services
{
    public class RecordValidationService : IRecordValidationService
    {
        private readonly IRoamApiService _roamApiService;
        private readonly IRepository _repository;

        public RecordValidationService(IRoamApiService roamApiService, IRepository repository)
        {
            _roamApiService = roamApiService;
            _repository = repository;
        }

        public async Task ValidateRecord(string bpdid, AlvovexRecord record, string data)
        {
            var response = await _roamApiService.ValidateRecord(bpdid, data);
            var validationResults = response.GetRecordValidationResults().ToArray();

            // Runs even when the response has no errors, so a record that now passes loses its old
            // errors.
            ClearValidationErrors(validationResults);

            if (HasValidationErrors(validationResults))
            {
                PersistValidationErrors(validationResults, record);
                throw new ValidationException();
            }
        }

        private void ClearValidationErrors(IEnumerable<RecordValidationResultDto> recordValidationResults)
        {
            var recordIds = recordValidationResults.Select(x => x.TorbetecId).ToArray();
            _repository.ClearValidationForRecords(recordIds);
        }

        private void PersistValidationErrors(IEnumerable<RecordValidationResultDto> recordValidationResults, AlvovexRecord rootRecord)
        {
            // When the repository returns more than one path for an id, the first one wins; adding
            // a duplicate key would make Add throw.
            var recordHeirarchyPathDictionary = new Dictionary<string, RecordHierarchyPath>();

            var recordHierarchyPaths = _repository.GetRecordHierarchyPaths(rootRecord);
            foreach (var recordHierarchyPath in recordHierarchyPaths)
            {
                if (!recordHeirarchyPathDictionary.ContainsKey(recordHierarchyPath.TorbetecId))
                {
                    recordHeirarchyPathDictionary.Add(recordHierarchyPath.TorbetecId, recordHierarchyPath);
                }
            }

            // Flattens the results to one error per message. A record whose field f1 holds two
            // messages gives two rows for f1.
            var errors = recordValidationResults.SelectMany(r => r.FieldValidationResults,
                    (record, field) => new { record.TorbetecId, field })
                .SelectMany(r => r.field.Value, (item, message) =>
                                                new AlvovexRecordValidationError()
                                                {
                                                    TorbetecId = item.TorbetecId,
                                                    FieldId = item.field.Key,
                                                    Message = message,
                                                    HierarchyPath = recordHeirarchyPathDictionary.GetValueOrDefault(item.TorbetecId, new RecordHierarchyPath()).HierarchyPath
                                                })
                                                .ToArray();

            _repository.InsertAll(errors);
        }

        private static bool HasValidationErrors(IEnumerable<RecordValidationResultDto> recordValidationResults) =>
            recordValidationResults.Any(v => v.FieldValidationResults.Any());
    }
}
