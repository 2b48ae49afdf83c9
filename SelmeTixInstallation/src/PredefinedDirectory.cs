using SelmeTix.Installation.Package;

namespace SelmeTix.Installation
{
    /// <summary>
    /// A root directory supplied by the run-time, such as InstallDir. Its path is its variable
    /// value, and the package's top-level directories are attached beneath it.
    /// </summary>
    public class PredefinedDirectory : InstallationDirectory, IInstallationEngineVariable
    {
        public PredefinedDirectory(string id, string path)
            : base(id, id, new InstallationDirectory[0])
        {
            Value = path;
        }

        public string Value { get; set; }

        public bool IsReadOnly => false;

        public override string FullPath => Value;

        public void AddSubDirectory(INDDirectory directory)
        {
            InternalAddSubDirectory(directory);
        }
    }
}
