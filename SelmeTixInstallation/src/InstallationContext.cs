/*
 * Holds what an installation step needs: the engine, the product registry, a progress callback and
 * a cancellation token, all fixed at construction.
 */
using System.Threading;

namespace SelmeTix.Installation
{
    public class InstallationContext
    {
        public IInstallationEngine Engine { get; private set; }
        public UpdateOverallProgressDelegate ProgressDelegate { get; protected set; }
        public ProductInstallationRegistry ProductRegistry { get; private set; }
        public CancellationToken CancellationToken { get; private set; }

        public InstallationContext(IInstallationEngine engine, ProductInstallationRegistry registry,
                UpdateOverallProgressDelegate progressDelegate, CancellationToken cancel)
        {
            this.Engine = engine;
            this.ProgressDelegate = progressDelegate;
            this.ProductRegistry = registry;
            this.CancellationToken = cancel;
        }

        /// <summary>
        /// Leaves ProgressDelegate null; its setter is protected, so a derived class can assign it
        /// after this constructor runs.
        /// </summary>
        protected InstallationContext(IInstallationEngine engine, ProductInstallationRegistry registry,
                CancellationToken cancel)
        {
            this.Engine = engine;
            this.ProductRegistry = registry;
            this.CancellationToken = cancel;
        }
    }
}
