using System;
using System.Threading.Tasks;
using Serilog;

namespace Roam.Utils
{
    public static class ExceptionHandler
    {
        /// <summary>
        /// Runs the action and never lets its exception escape: it is logged, then passed to
        /// onError when one is given. onFinally runs in every case.
        /// </summary>
        public static async Task Run(Func<Task> action, Func<Exception, Task> onError = null, Func<Task> onFinally = null)
        {
            try
            {
                await action();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                if (onError != null)
                {
                    await onError(e);
                }
            }
            finally
            {
                if (onFinally != null)
                {
                    await onFinally();
                }
            }
        }
    }
}
