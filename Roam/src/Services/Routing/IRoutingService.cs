/*
 * Routes one URL string asynchronously.
 */
using System.Threading.Tasks;

namespace Roam.Services.Routing
{
    public interface IRoutingService
    {
        Task Route(string url);
    }
}
