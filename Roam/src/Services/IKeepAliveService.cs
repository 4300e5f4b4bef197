/*
 * Start is asynchronous, while Stop returns at once.
 */
using System.Threading.Tasks;

namespace Roam.Services
{
    public interface IKeepAliveService
    {
        Task Start();
        void Stop();
    }
}
