using System;
using System.Collections;
using System.Collections.Generic;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// An entry inside the manifest that represents a component.
    /// </summary>
    public class ComponentEntry : IReadOnlyList<ComponentEntry>
    {
        /// <summary>
        /// The GUID assigned to this component.
        /// </summary>
        public Guid Guid { get; set; } = Guid.Empty;

        /// <summary>
        /// The directory that will contain this component, if it contains any files.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// The actions being performed by this component.
        /// </summary>
        public IManifestAction[] Actions { get; set; }

        /// <summary>
        /// A component acts as a list containing only itself. Code that accepts groups of
        /// components can then take a single one without wrapping it.
        /// </summary>
        int IReadOnlyCollection<ComponentEntry>.Count => 1;

        ComponentEntry IReadOnlyList<ComponentEntry>.this[int index]
        {
            get
            {
                // Zero is the only valid index. Any other index throws, matching Count of 1.
                if (index == 0)
                    return this;

                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// The enumeration always yields exactly this one instance.
        /// </summary>
        IEnumerator<ComponentEntry> IEnumerable<ComponentEntry>.GetEnumerator()
        {
            yield return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            yield return this;
        }
    }
}
