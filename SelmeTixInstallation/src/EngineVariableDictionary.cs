/*
 * Wraps a Dictionary so one object serves both as a mutable IDictionary of
 * IInstallationEngineVariable and as a read-only dictionary of IReadOnlyInstallationVariable.
 * Every member forwards to the inner dictionary. The read-only view hands out the same variable
 * objects typed as the narrower interface, so a change made through either view is seen through
 * both.
 */
using System;
using System.Collections.Generic;

namespace SelmeTix.Installation
{
	public class EngineVariableDictionary :
		IDictionary<String, IInstallationEngineVariable>,
		IReadOnlyDictionary<String, IReadOnlyInstallationVariable>
	{
		private Dictionary<String, IInstallationEngineVariable> m_dict = new Dictionary<string, IInstallationEngineVariable>();

		public IInstallationEngineVariable this[String key]
		{
			get { return m_dict[key]; }
			set { m_dict[key] = value; }
		}

		IReadOnlyInstallationVariable IReadOnlyDictionary<String, IReadOnlyInstallationVariable>.this[String key]
		{
			get { return m_dict[key]; }
		}

		public Int32 Count
		{
			get { return m_dict.Count; }
		}

		public Boolean IsReadOnly
		{
			get { return false; }
		}

		public ICollection<String> Keys
		{
			get { return m_dict.Keys; }
		}

		public ICollection<IInstallationEngineVariable> Values
		{
			get { return m_dict.Values; }
		}

		IEnumerable<String> IReadOnlyDictionary<String, IReadOnlyInstallationVariable>.Keys
		{
			get { return m_dict.Keys; }
		}

		IEnumerable<IReadOnlyInstallationVariable> IReadOnlyDictionary<String, IReadOnlyInstallationVariable>.Values
		{
			get { return m_dict.Values; }
		}

		public void Add(KeyValuePair<String, IInstallationEngineVariable> item)
		{
			m_dict.Add(item.Key, item.Value);
		}

		public void Add(String key, IInstallationEngineVariable value)
		{
			m_dict.Add(key, value);
		}

		public void Clear()
		{
			m_dict.Clear();
		}

		/// <summary>
		/// Matches on the key alone and ignores the pair's value, so any pair whose key is present
		/// returns true.
		/// </summary>
		public Boolean Contains(KeyValuePair<String, IInstallationEngineVariable> item)
		{
			return m_dict.ContainsKey(item.Key);
		}

		public Boolean ContainsKey(String key)
		{
			return m_dict.ContainsKey(key);
		}

		/// <summary>
		/// Copies entries in the inner dictionary's order starting at arrayIndex, and stops when
		/// the array is full. For example, three entries copied into a length-4 array at index 2
		/// fill slots 2 and 3 and leave out the third entry.
		/// </summary>
		public void CopyTo(KeyValuePair<String, IInstallationEngineVariable>[] array, Int32 arrayIndex)
		{
			foreach (var kvp in m_dict)
			{
				if (arrayIndex >= array.Length)
				{
					return;
				}

				array[arrayIndex] = kvp;
				++arrayIndex;
			}
		}

		public IEnumerator<KeyValuePair<String, IInstallationEngineVariable>> GetEnumerator()
		{
			return m_dict.GetEnumerator();
		}

		/// <summary>
		/// Removes by key alone, whatever value the pair holds.
		/// </summary>
		public Boolean Remove(KeyValuePair<String, IInstallationEngineVariable> item)
		{
			return m_dict.Remove(item.Key);
		}

		public Boolean Remove(String key)
		{
			return m_dict.Remove(key);
		}

		/// <summary>
		/// The three TryGetValue overloads differ only in their out type. A null key returns false
		/// with a null value, so the inner dictionary, which throws on a null key, is never
		/// reached.
		/// </summary>
		public Boolean TryGetValue(String key, out IReadOnlyInstallationVariable value)
		{
			if (key == null)
			{
				value = null;
				return false;
			}
			else
			{
				IInstallationEngineVariable iValue;
				if (m_dict.TryGetValue(key, out iValue))
				{
					value = iValue;
					return true;
				}
				else
				{
					value = null;
					return false;
				}
			}
		}

		public Boolean TryGetValue(String key, out IInstallationVariable value)
		{
			if (key == null)
			{
				value = null;
				return false;
			}
			else
			{
				IInstallationEngineVariable iValue;
				if (m_dict.TryGetValue(key, out iValue))
				{
					value = iValue;
					return true;
				}
				else
				{
					value = null;
					return false;
				}
			}
		}

		public Boolean TryGetValue(String key, out IInstallationEngineVariable value)
		{
			if (key == null)
			{
				value = null;
				return false;
			}
			else
			{
				return m_dict.TryGetValue(key, out value);
			}
		}

		/// <summary>
		/// Rebuilds each pair with its value typed as IReadOnlyInstallationVariable, because pairs
		/// of the mutable type cannot be returned through this enumerator type.
		/// </summary>
		IEnumerator<KeyValuePair<String, IReadOnlyInstallationVariable>> IEnumerable<KeyValuePair<String, IReadOnlyInstallationVariable>>.GetEnumerator()
		{
			foreach (var kvp in m_dict)
			{
				yield return new KeyValuePair<string, IReadOnlyInstallationVariable>(kvp.Key, kvp.Value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_dict.GetEnumerator();
		}
	}
}
