/*
 * Store keyed by string for reference-type values, with get, set and remove.
 */
namespace Roam.Data
{
    public interface ISecureRepository
    {
        T Get<T>(string key) where T : class;

        void Set<T>(string key, T value) where T : class;

        void Remove(string key);
    }
}
