/*
 * SerializableComponent pairs a component entry with its serializable actions, and both are set
 * once in the constructor.
 */
namespace SelmeTix.Installation.Manifest
{
    public class SerializableComponent
    {
        public ComponentEntry ComponentEntry
        {
            get;
        }
        public ISerializableAction[] Actions
        {
            get;
        }

        public SerializableComponent(ComponentEntry entry, ISerializableAction[] actions)
        {
            ComponentEntry = entry;
            Actions = actions;
        }
    }
}
