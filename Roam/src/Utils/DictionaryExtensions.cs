using System;
using System.Collections.Generic;

namespace Roam.Utils
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// A Dictionary is also an IReadOnlyDictionary; this overload keeps calls on it from being
        /// ambiguous with the framework's own GetValueOrDefault.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            return ((IDictionary<TKey, TValue>)dictionary).GetValueOrDefault(key, defaultValue);
        }

        /// <summary>
        /// Fields without a component field id (location parts, for example) get the default.
        /// </summary>
        public static TValue GetByComponentFieldId<TValue>(this IDictionary<string, TValue> dictionary, string componentFieldId, TValue defaultValue = default)
        {
            return componentFieldId.HasValue() ? dictionary.GetValueOrDefault(componentFieldId, defaultValue) : defaultValue;
        }

        /// <summary>
        /// The created value is stored even when it is null, so the factory runs once per key.
        /// </summary>
        public static TValue GetValueOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> createValue)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = createValue(key);
                dictionary[key] = value;
            }

            return value;
        }
    }
}
