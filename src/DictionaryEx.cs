/*
 * Extends Dictionary with reverse lookup by value, lookup by the key's text ignoring case, and
 * list copies of its keys and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysatro.Dorvoza
{
    public class DictionaryEx<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public TKey Key(TValue value)
        {
            // A missing value returns default(TKey), such as 0 for int keys.
            return this.FirstOrDefault(item => EqualityComparer<TValue>.Default.Equals(item.Value, value)).Key;
        }

        public TValue Value(TKey key)
        {
            return this[key];
        }

        public TValue Value(string name)
        {
            foreach(TKey key in Keys)
            {
                if (key.ToString().ToUpper() == name.ToUpper()) return this[key]; 
            }
            // Reached when no key's uppercased text equals the uppercased name.
            return default(TValue);
        }

        public List<TValue> VList => Values.ToList();

        public List<TKey> KList => Keys.ToList();
    }
}
