using SelmeTix.WebFrontend;
using SelmeTix.WebFrontend.Models;
using System;
using System.IO;
using System.Net;

namespace SelmeTix.Installation.Actions {
	/// <summary>
	/// An action to install or upgrade an I-Novae package.
	/// </summary>
	public class SelmeTixPackageAction : IDependency, IActionBlock, IInstallationAction {
		/// <summary>
		/// Used when the patch entry cannot be fetched: 100 * 1024 * 1024 = 104,857,600.
		/// </summary>
		private const long DefaultMaxProgress = 100 * 1024 * 1024;
		CookieContainer m_cookies = new CookieContainer();
		Cookie m_loginCookie;

		PatchEntry m_patchEntry;
		long? m_maxProgress;

		/// <inheritdoc/>
		public ushort ActionID => (ushort)SharedActions.SelmeTixPackage;
		/// <inheritdoc/>
		public string DisplayName { get; private set; }
		/// <inheritdoc/>
		public string ID { get; private set; }
		/// <summary>
		/// Gets the product ID that this package will install.
		/// </summary>
		public int ProductID { get; private set; }

		/// <inheritdoc/>
		public bool RequiresElevation { get; private set; }
		/// <inheritdoc/>
		public bool FlushValidators => false;

		public SelmeTixPackageAction(IInstallationEngine engine, string id, string displayName, int productID, bool requiresElevation) {
			DisplayName = displayName;
			ID = id;
			ProductID = productID;
			RequiresElevation = requiresElevation;

			// Product 0 is always installed per machine, so elevation depends on whether it is
			// already installed there, not on the value passed in.
			if (productID == 0) {
				// The runtime is labelled as a MachineInstall both for legacy reasons and special logistics.
				// Here we check whether the runtime is already installed for the machine, and if not the installation requires elevation.
				var registryManager = engine.OpenInstallationRegistry(InstallationHive.Machine);
				var registry = registryManager.GetProductInstallationInfo(0);
				RequiresElevation = (registry.ProductInfo.State == ProductRegistryInstallationState.None);
			}
		}

		private Cookie GetLoginCookie(IInstallationEngine engine) {
			// The cookie is decoded and added to the container at most once; later calls return
			// the cached value.
			if(m_loginCookie == null && engine.TryGetProcessedVariableValue("LoginCookie", out string encryptedCookieValue) && !string.IsNullOrWhiteSpace(encryptedCookieValue)) {
				m_loginCookie = PredefinedVariables.UnencryptLoginCookie(encryptedCookieValue);

				m_cookies.Add(m_loginCookie);
				// The uninstall key should be updated after install - there's no need to update it now since it's in the process of being installed.
			}
			return m_loginCookie;
		}

		public WebAPIClient CreateClient(IInstallationEngine engine) {
			GetLoginCookie(engine);

			return new WebAPIClient(WebAPIClient.DefaultBaseUri, m_cookies);
		}

		/// <summary>
		/// Blocks on the async call. A failed lookup is not cached, so the next call asks the
		/// service again.
		/// </summary>
		private PatchEntry GetPatchEntry(IInstallationEngine engine) {
			if(m_patchEntry == null) {
				using(var client = CreateClient(engine)) {
					var patchEntryTask = client.Products.GetLatestVersionAsync(ProductID, engine.Platform);

					var result = patchEntryTask.Result;
					
					if (result.Error == WebAPIError.NoError && result.Object != null) {
						m_patchEntry = result.Object;
					}
				}
			}
			return m_patchEntry;
		}

		/// <inheritdoc/>
		public IInstallationActionResult Execute(InstallationContext context) {
			var patchEntry = GetPatchEntry(context.Engine);
			InstallationHive hive = context.Engine.Hive;
			ProductRegistryInstallationInfo ri;

			if (ProductID == 0) {
				if (!InstallationUtil.IsElevated) {
					context.Engine.Logger.WriteError("The I-Novae Installer requires elevated installation.");
					return new ActionFinishedNoValidation(MSIErrorCodes.InstallRejected);
				}

				// Product 0 always goes to the machine hive, whatever the hive of the parent
				// engine.
				hive = InstallationHive.Machine;

				ri = context.ProductRegistry.HiveRegistry.GetProductInstallationInfo(ProductID,InstallationHive.Machine);
				if (ri.ProductInfo.State == ProductRegistryInstallationState.Installed) {
					context.Engine.Logger.WriteInfo($"Package '{DisplayName}' is already installed.");

					return new ActionFinishedNoValidation(MSIErrorCodes.Success);
				}
			} else {
				ri = context.ProductRegistry.HiveRegistry.GetProductInstallationInfo(ProductID);
				if (ri.ProductInfo.State == ProductRegistryInstallationState.Installed) {
					context.Engine.Logger.WriteInfo($"Package '{DisplayName}' is already installed.");

					return new ActionFinishedNoValidation(MSIErrorCodes.Success);
				}
			}

			// A partial install is refused instead of being installed over.
			if (ri.ProductInfo.State == ProductRegistryInstallationState.Partial) {
				context.Engine.Logger.WriteError($"Package '{DisplayName}' could not be installed because it is currently in a corrupt state.");
				return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
			}

			if (patchEntry == null) {
				context.Engine.Logger.WriteError($"Failed to retrieve information for package '{DisplayName}'.");
				return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
			}

			if(!m_maxProgress.HasValue) {
				// Account for the time taken to download the package as well --> Usually very insignificant as it takes far longer to install the package.
				m_maxProgress = patchEntry.PackageSizeInBytes * 2;
			}

			SHA256Hash hashCode = patchEntry.GetPackageHashCode();

			Stream packageStream = null;
			string filename = null;
			double progressStart = 0;
			using (var registryManager = context.ProductRegistry.HiveRegistry.CreateProductRegistry(ProductID)) {
				// First check if the I-Novae registry has it cached...
				if (registryManager.HasPackageInCache(patchEntry.Version)) {
					// It does, but let's check the integrity of it before using it...
					packageStream = registryManager.OpenPackageInCache(patchEntry.Version, out filename);

					// Hashing reads the cached stream to its end, so the rewind in the else branch
					// is required.
					if (!SHA256Hash.Create(packageStream).Equals(hashCode)) {
						// The integrity check failed, dispose of the stream and fall through below to redownload a new copy to cache.
						packageStream.Dispose();
						packageStream = null;

						registryManager.DeletePackageFromCache(patchEntry.Version);
					} else {
						// We now have the cached stream in `packageStream`. We need to seek to position 0 after the hash check or the engine creation will start at the end of the stream.
						packageStream.Seek(0, SeekOrigin.Begin);
					}
				}

				WebAPIClient client = null;
				try {
					if (packageStream == null) {
						client = CreateClient(context.Engine);
						using (var httpStream = client.Products.DownloadAsync(ProductID, context.Engine.Platform, false).Result) {
							if (httpStream == null) {
								// Could not download the package for some reason.
								context.Engine.Logger.WriteError($"Failed to download package '{DisplayName}'.");
								return new ActionFinishedNoValidation(MSIErrorCodes.PackageOpenFailed);
							}

							// We decided earlier that the packages are about 50% download and 50% installation.
							// So to raise the progress to 50% at the end of the download, we need to have this cute code here:
							long totalBytes = 0;
							bool result;
							if(context.ProgressDelegate != null) {
								// Marks that the child install's progress should start at the
								// halfway point.
								progressStart = 0.5;
								result = registryManager.PutPackageInCache(httpStream, patchEntry.Version, (int bytesRead) => {
									totalBytes += bytesRead;
									// Clamped to 1.0, so a download larger than the expected size
									// never pushes progress past 50%. A size of zero would divide
									// by zero here.
									double progress = ((double)Math.Min(totalBytes, patchEntry.PackageSizeInBytes) / (double)patchEntry.PackageSizeInBytes);
									try {
										context.ProgressDelegate((long)(progress * m_maxProgress.Value * 0.5), m_maxProgress.Value);
									} catch(Exception) {
										// Do nothing.
									}
								});
							} else {
								result = registryManager.PutPackageInCache(httpStream, patchEntry.Version, null);
							}

							if (!result) {
								// Failed to cache for some reason.
								context.Engine.Logger.WriteError($"Failed to cache package '{DisplayName}'.");
								return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
							}
						}

						packageStream = registryManager.OpenPackageInCache(patchEntry.Version, out filename);

						// Here we do an integrity check to verify that the file wasn't corrupted by interrupted transfer or accidental misconfiguration by the server.
						if (packageStream == null) {
							context.Engine.Logger.WriteError($"Failed to open package '{DisplayName}' in the cache.");
							return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
						}

						// Only the hash is checked here. The stream is disposed, and the child
						// engine reopens the package by its file name.
						using (packageStream) {
							if (!SHA256Hash.Create(packageStream).Equals(hashCode)) {
								// The file is corrupted, delete it and error.
								packageStream.Dispose();
								registryManager.DeletePackageFromCache(patchEntry.Version);

								context.Engine.Logger.WriteError($"Package '{DisplayName}' failed the hash check.");
								return new ActionFinishedNoValidation(MSIErrorCodes.TransformFailure);
							}
						}
					}
				} finally {
					if (client != null)
						client.Dispose();
				}
			}

			// We now have a cached manifest stream, we can start a new installation engine to install the application.
			context.Engine.Logger.WriteInfo("***********************************************************************************");
			context.Engine.Logger.WriteInfo($"Creating embedded installation engine for package '{filename}'.");

			// The wrapper keeps the child engine from disposing the parent's logger.
			if (!InstallationEngine.Create(patchEntry.ProductID, filename, new NonDisposableLoggerWrapper(context.Engine.Logger), out var childEngine)) {
				context.Engine.Logger.WriteError("Failed to create installation engine.");
				return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
			}

			try {
				childEngine.Hive = hive;
				childEngine.InstallationType = InstallationType.Install;
				childEngine.SetDefaultHiveDirectories();

				if (ProductID != 0) {
					// ProductID 0 is the runtime - this is always installed per-machine. No other packages follow this rule.
					childEngine.InstallationDirectory = context.Engine.InstallationDirectory;
				}

				if (childEngine.RequiresElevation && !InstallationUtil.IsElevated) {
					context.Engine.Logger.WriteError($"Package '{DisplayName}' requires elevation to be installed.");
					return new ActionFinishedNoValidation(MSIErrorCodes.Failure);
				}

				// Forward the delegate to our external delegate, but blend 50% into itself for the second 50% of its install.
				if (context.ProgressDelegate != null) {
					childEngine.UpdateOverallProgress += (long currentProgress, long maxProgress) => {
						// Maps the child's fraction into the remaining range. With a start of 0.5,
						// a child at 40% reports 0.5 + 0.2 = 70% of the maximum. If the child's
						// maximum is zero, this divides by zero.
						double currentProgressPercent = ((double)currentProgress / (double)maxProgress) * (1 - progressStart);
						context.ProgressDelegate((long)((progressStart + currentProgressPercent) * m_maxProgress.Value), m_maxProgress.Value);
					};
				}

				return new ActionFinishedNoValidation(childEngine.RunInstallation(context.CancellationToken));
			} finally {
				if (childEngine is IDisposable)
					((IDisposable)childEngine).Dispose();

				context.Engine.Logger.WriteInfo("***********************************************************************************");
			}
		}

		/// <inheritdoc/>
		public long GetEstimatedSizeOnDisk(IInstallationEngine engine) {
			var patchEntry = GetPatchEntry(engine);
			if (patchEntry != null)
				return patchEntry.PackageSizeInBytes;
			// Zero when the package information is unavailable, so nothing is added to the size
			// estimate.
			return 0;
		}

		/// <inheritdoc/>
		public long GetProgressMaximum(IInstallationEngine engine) {
			if(!m_maxProgress.HasValue) {
				var patchEntry = GetPatchEntry(engine);
				if(patchEntry != null) {
					m_maxProgress = patchEntry.PackageSizeInBytes * 2;
				} else {
					m_maxProgress = DefaultMaxProgress;
				}
			}

			return m_maxProgress.Value;
		}

		/// <inheritdoc/>
		public IInstallationActionResult Undo(InstallationContext context) {
			// No need to undo anything. Possibly in future we could add a parameter to remove it from the cache.
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc/>
		public string[] GetDirectories() {
			return new string[] { };
		}
	}
}
