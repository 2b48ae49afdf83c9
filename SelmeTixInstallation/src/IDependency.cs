using SelmeTix.Installation.Actions;

namespace SelmeTix.Installation
{
    /// <summary>
    /// A package the product needs, installed as its own single-action block before the features.
    /// </summary>
    public
    interface IDependency : IInstallationAction, IActionBlock
    {
    }
}
