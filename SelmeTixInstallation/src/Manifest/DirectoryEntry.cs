/*
 * DirectoryEntry is an immutable directory record of ID, display name and parent ID. Through
 * IReadOnlyInstallationVariable it reports its ID, and its Name as the value.
 */
namespace SelmeTix.Installation.Manifest
{
    public class DirectoryEntry : IReadOnlyInstallationVariable
    {
        public string ID { get; }
        public string Name { get; }

        public string ParentID { get; }

        string IReadOnlyInstallationVariable.ID
        {
            get { return ID; }
        }

        string IReadOnlyInstallationVariable.Value
        {
            get { return Name; }
        }

        public DirectoryEntry(string id, string name, string parentID)
        {
            // Only the ID is validated; Name and ParentID may be null or blank.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new System.ArgumentException("Invalid id.", "id");
            }
            ID = id;
            Name = name;
            ParentID = parentID;
        }
    }
}
