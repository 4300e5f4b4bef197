/*
 * Validates a record, given its bpdid and a data string, asynchronously.
 */
using System.Threading.Tasks;
using Roam.Data.Model;

namespace Roam.Services
{
    public interface IRecordValidationService
    {
        Task ValidateRecord(string bpdid, AlvovexRecord record, string data);
    }
}
