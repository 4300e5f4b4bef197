/*
 * Exposes one read-only flag saying whether the feature is enabled.
 */
namespace Roam.Features
{
    public interface IFeature
    {
        bool IsEnabled { get; }
    }
}
