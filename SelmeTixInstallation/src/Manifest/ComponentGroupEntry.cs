/*
 * ComponentGroupEntry exposes an ID and a read-only list view over the component array it is
 * given. Count, the indexer and both enumerators read that same array, which is stored without
 * copying.
 */
namespace SelmeTix.Installation.Manifest
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Security.Cryptography;

    public class ComponentGroupEntry : IReadOnlyList<ComponentEntry>
    {
        private ComponentEntry[] m_components;
        public string ID { get; private set; }

        public ComponentGroupEntry(string id, ComponentEntry[] components)
        {
            m_components = components;
            ID = id;
        }

        public int Count
        {
            get { return m_components.Length; }
        }

        public ComponentEntry this[int index]
        {
            get{ return m_components[index]; }
        }

        public IEnumerator<ComponentEntry> GetEnumerator()
        {
            foreach (var comp in m_components)
            {
                yield return comp;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator is the array's own, and it yields the same items as the
            // generic one.
            return m_components.GetEnumerator();
        }
    }
}
