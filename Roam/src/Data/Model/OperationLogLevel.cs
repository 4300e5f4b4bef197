/*
 * Log severities for IRepository.Log, numbered upward from Verbose 0 to Fatal 5.
 */
namespace Roam.Data.Model
{
    public enum OperationLogLevel
    {
        Verbose = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5
    }
}
