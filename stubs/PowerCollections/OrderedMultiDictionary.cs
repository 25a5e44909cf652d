// Stand-in for Wintellect.PowerCollections.OrderedMultiDictionary<TKey,TValue>, with only the
// members src/ContactBase.cs calls: a dictionary from a key to the collection of its values,
// keys kept sorted by the comparer given, values of a key in the order they were added.
// Count is the number of keys.
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
	public class OrderedMultiDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, ICollection<TValue>>>
	{
		bool m_bAllowDuplicateValues;
		SortedDictionary<TKey, List<TValue>> m_map;

		public OrderedMultiDictionary(bool allowDuplicateValues, IComparer<TKey> keyComparer)
		{
			m_bAllowDuplicateValues = allowDuplicateValues;
			m_map = new SortedDictionary<TKey, List<TValue>>(keyComparer);
		}

		public int Count
		{
			get { return m_map.Count; }
		}

		// The values of the key; an empty collection when the key is not there.
		public ICollection<TValue> this[TKey key]
		{
			get
			{
				List<TValue> lst;
				return m_map.TryGetValue(key, out lst) ? lst : new List<TValue>();
			}
		}

		public void Add(TKey key, TValue value)
		{
			List<TValue> lst;
			if (!m_map.TryGetValue(key, out lst))
			{
				lst = new List<TValue>();
				m_map.Add(key, lst);
			}
			if (m_bAllowDuplicateValues || !lst.Contains(value))
				lst.Add(value);
		}

		public bool ContainsKey(TKey key)
		{
			return m_map.ContainsKey(key);
		}

		// Removes one occurrence of the value from the key; the key goes with its last value.
		public bool Remove(TKey key, TValue value)
		{
			List<TValue> lst;
			if (!m_map.TryGetValue(key, out lst) || !lst.Remove(value))
				return false;
			if (lst.Count == 0)
				m_map.Remove(key);
			return true;
		}

		public IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
		{
			foreach (KeyValuePair<TKey, List<TValue>> kvp in m_map)
				yield return new KeyValuePair<TKey, ICollection<TValue>>(kvp.Key, kvp.Value);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
