/*
 * Maps by reflection. The destination's writable public instance properties are indexed by name.
 * Each readable, non-indexed source property with the same name and an assignable type is then
 * copied. The generic extensions create or take the destination and return it, so calls can be
 * chained.
 */
using System.Linq;
using System.Reflection;
using Roam.Infrastructure;

namespace Roam.Utils
{
    /// <summary>
    /// Copies the properties that two objects share by name and type, such as a parsed DTO onto its
    /// database model. Properties marked DoNotMap are left alone.
    /// </summary>
    public static class SimpleMapper
    {
        public static void Map(object source, object destination)
        {
            var targets = destination.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetCustomAttribute<DoNotMapAttribute>() == null)
                .ToDictionary(p => p.Name);
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because GetValue without index arguments cannot read them.
                if (property.CanRead && property.GetIndexParameters().Length == 0
                    && property.GetCustomAttribute<DoNotMapAttribute>() == null
                    && targets.TryGetValue(property.Name, out var target)
                    && target.PropertyType.IsAssignableFrom(property.PropertyType))
                {
                    // Values are assigned as returned, so reference-type properties end up shared
                    // by both objects rather than deep-copied.
                    target.SetValue(destination, property.GetValue(source));
                }
            }
        }

        /// <summary>
        /// The new() constraint lets this overload build an empty destination before copying onto
        /// it.
        /// </summary>
        public static TDestination Map<TSource, TDestination>(this TSource source) where TDestination : new()
        {
            var destination = new TDestination();
            Map(source, destination);
            return destination;
        }

        public static TDestination Map<TSource, TDestination>(this TSource source, TDestination destination)
        {
            // The casts select the non-generic Map instead of recursing into this overload.
            Map((object)source, (object)destination);
            return destination;
        }
    }
}
