/*
 * Keeps the installation record of one product as plain files under a root directory. There are
 * one-line files for the install directory, level and version, an XML file for the primary
 * executable, one file per installed feature or component named by its GUID, and a cache of
 * package files whose names are built from their version. An instance holds a lock file open for
 * its whole life: exclusively when opened ReadWrite, shared when opened Read. Most public members
 * first check disposal and the access the instance was opened with. The static
 * GetProductInstallationInfo scans a root under a shared lock without an instance and rates it
 * None, Partial or Installed, and DeleteProduct requires every feature and component to be
 * uninstalled first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SelmeTix.Installation {
	public class ProductInstallationRegistry : IDisposable {
		/// <summary>
		/// "D" gives the hyphenated 32-digit form without braces; feature and component file names
		/// are built with it.
		/// </summary>
		private const string GuidFormat = "D";
		private const string FeaturesDirectoryName = "Features";
		private const string ComponentsDirectoryName = "Components";
		private const string PackageCacheDirectoryName = "PackageCache";
		private const string LockFileName = "lock";
		private const string ActionLogFileName = "actionlog";
		private const string VersionFileName = "version";
		private const string InstallerDirName = "installdir";
		private const string InstallerLevelName = "level";
		/// <summary>
		/// These names sit directly under the root; package files in PackageCache are named
		/// separately by GetPackageNameInCache.
		/// </summary>
		private const string PrimaryExecutableName = "primary_executable";

		private string m_featureRegistry;
		private string m_componentRegistry;
		private string m_packageCache;
		/// <summary>
		/// Held open from construction until Dispose; its share mode is what keeps a writer and
		/// other instances apart.
		/// </summary>
		private FileStream m_registryLock;
		private string m_rootDir;
		private string m_lockFilePath;
		private string m_actionLogPath;
		private string m_installDirPath;
		private string m_installLevelPath;
		private string m_versionPath;
		private string m_primaryExePath;
		private bool m_isDisposed;

		public int ProductID { get; private set; }

		protected string RootDirectory {
			get { return this.m_rootDir; }
			// Derives the per-record file paths once from the root, so the properties below only
			// read cached paths; nothing runs when the same value is assigned again.
			private set {
				if (value != this.m_rootDir) {
					this.m_rootDir = value;
					if (value != null) {
						this.m_lockFilePath = GetLockFilePath(this.RootDirectory);
						this.m_actionLogPath = GetActionLogPath(this.RootDirectory);
						this.m_installDirPath = GetInstallDirPath(this.RootDirectory);
						this.m_installLevelPath = GetInstallLevelPath(this.RootDirectory);
						this.m_versionPath = GetVersionFilePath(this.RootDirectory);
						this.m_primaryExePath = GetPrimaryExecutableFilePath(this.RootDirectory);
					}
					else {
						this.m_lockFilePath = "";
						this.m_actionLogPath = "";
						this.m_installDirPath = "";
						this.m_versionPath = "";
						this.m_primaryExePath = "";
					}
				}
			}
		}

		protected string LockFilePath {
			get { return this.m_lockFilePath; }
		}

		public string ActionLogPath {
			get { return this.m_actionLogPath; }
		}

		/// <summary>
		/// Fixed at construction to Read or ReadWrite, since the constructor rejects Write;
		/// VerifyAccess compares each request against it.
		/// </summary>
		public FileAccess Access { get; private set; }

		public string InstallationDirectory {
			get {
				if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
				this.VerifyAccess(FileAccess.Read);
				// Returns "" when the file does not exist and null when it exists but is empty.
				return ReadOneLineFile(this.m_installDirPath);
			}
			set {
				if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
				this.VerifyAccess(FileAccess.Write);
				WriteOneLineFile(this.m_installDirPath, value);
			}
		}

		public int InstallationLevel {
			get {
				if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
				this.VerifyAccess(FileAccess.Read);
				int value;
				// Falls back to 100 when the level file is missing, empty or not an integer.
				if (int.TryParse(ReadOneLineFile(this.m_installLevelPath), out value)) 
					return value;
				return 100;
			}
			set {
				if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
				this.VerifyAccess(FileAccess.Write);
				WriteOneLineFile(this.m_installLevelPath, value.ToString());
			}
		}

		public Version Version {
			get {
				if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
				this.VerifyAccess(FileAccess.Read);
				return new Version(ReadOneLineFile(this.m_versionPath)).SetUnusedToZero();
			}
			set {
				if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
				this.VerifyAccess(FileAccess.Write);
				WriteOneLineFile(this.m_versionPath, value.SetUnusedToZero().ToString());
			}
		}

		public InstallationRegistry HiveRegistry { get; private set; }

		public ProcessStartInfo PrimaryExecutable {
			get {
				if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
				this.VerifyAccess(FileAccess.Read);
				return ReadPrimaryExeFile(this.m_primaryExePath);
			}
			set {
				if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
				this.VerifyAccess(FileAccess.Write);
				// A null value is stored as empty FileName and Arguments, which the getter reads
				// back as null, so assigning null clears the entry.
				string fileName = "";
				string args = "";
				if(value != null) {
					fileName = value.FileName;
					args = value.Arguments;
				}
				XElement rootNode = new XElement("PrimaryExecutable",
					new XElement("FileName", new XText(fileName)),
					new XElement("Arguments", new XText(args))
				);
				XDocument saveDocument = new XDocument(rootNode);
				// FileMode.Create replaces any earlier file, so the document always holds exactly
				// one entry.
				using (FileStream file = File.Open(this.m_primaryExePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
					saveDocument.Save(file);
				}
			}
		}

		/// <summary>
		/// The root must already exist; the Features, Components and PackageCache directories
		/// beneath it are created when missing.
		/// </summary>
		public ProductInstallationRegistry(InstallationRegistry parentRegistry, string root, FileAccess access, int productID) {
			if (root == null) throw new ArgumentNullException("root");
			if (!Directory.Exists(root)) throw new ArgumentException("Root directory must exist!");
			if (access == FileAccess.Write) throw new ArgumentException("Cannot have a write-only registry.");
			// Setting RootDirectory first fills LockFilePath, which is opened last, after the
			// directories exist.
			this.RootDirectory = root;
			this.Access = access;
			this.HiveRegistry = parentRegistry;
			this.ProductID = productID;
			this.m_featureRegistry = GetFeaturesLocation(root);
			if (!Directory.Exists(this.m_featureRegistry)) Directory.CreateDirectory(this.m_featureRegistry);
			this.m_componentRegistry = GetComponentsLocation(root);
			if (!Directory.Exists(this.m_componentRegistry)) Directory.CreateDirectory(this.m_componentRegistry);
			this.m_packageCache = GetPackageCacheLocation(root);
			if (!Directory.Exists(this.m_packageCache)) Directory.CreateDirectory(this.m_packageCache);
			// Throws IOException if another instance holds the lock in a conflicting mode, and for
			// Read access throws FileNotFoundException if no lock file exists yet.
			this.m_registryLock = OpenLockFile(this.LockFilePath, access);
		}

		/// <summary>
		/// Write access opens or creates the lock with FileShare.None so no other handle can
		/// coexist. Read access only opens an existing lock and shares it for reading, so several
		/// readers can hold it at once while a writer is kept out.
		/// </summary>
		private static FileStream OpenLockFile(string lockFilePath, FileAccess access) {
			if (access == FileAccess.Write || access == FileAccess.ReadWrite) {
				return File.Open(lockFilePath, FileMode.OpenOrCreate, access, FileShare.None);
			}
			return File.Open(lockFilePath, FileMode.Open, access, FileShare.Read);
		}

		public Guid[] GetInstalledFeatures() {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			List<Guid> installedFeatures = new List<Guid>();
			// Only file names that parse as GUIDs count; any other file in the directory is
			// ignored.
			IEnumerable<string> featureFiles = Directory.EnumerateFiles(this.m_featureRegistry);
			Guid g;
			foreach (string file in featureFiles) {
				if (Guid.TryParse(Path.GetFileName(file), out g)) {
					installedFeatures.Add(g);
				}
			}
			return installedFeatures.ToArray();
		}

		public Guid[] GetInstalledComponents() {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			List<Guid> installedComponents = new List<Guid>();
			// Same scan as GetInstalledFeatures, over the Components directory.
			IEnumerable<string> componentFiles = Directory.EnumerateFiles(this.m_componentRegistry);
			Guid g;
			foreach (string file in componentFiles) {
				if (Guid.TryParse(Path.GetFileName(file), out g)) {
					installedComponents.Add(g);
				}
			}
			return installedComponents.ToArray();
		}

		/// <summary>
		/// Returns null when the version file is absent; a line that is not a valid version still
		/// throws from the Version constructor.
		/// </summary>
		private static Version ReadProductVersion(string root) {
			string path = GetVersionFilePath(root);
			if (File.Exists(path)) {
				return new Version(ReadOneLineFile(path)).SetUnusedToZero();
			}
			return null;
		}

		private static string GetLockFilePath(string root) {
			// Each path helper returns "" for a null or blank root instead of letting Path.Combine
			// run on it.
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, LockFileName);
		}

		private static string GetActionLogPath(string root) {
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, ActionLogFileName);
		}

		private static string GetVersionFilePath(string root) {
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, VersionFileName);
		}

		private static string GetPrimaryExecutableFilePath(string root) {
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, PrimaryExecutableName);
		}

		private static string GetFeaturesLocation(string root) {
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, FeaturesDirectoryName);
		}

		private static string GetComponentsLocation(string root) {
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, ComponentsDirectoryName);
		}

		private static string GetPackageCacheLocation(string root) {
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, PackageCacheDirectoryName);
		}

		private static string GetInstallDirPath(string root) {
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, InstallerDirName);
		}

		private static string GetInstallLevelPath(string root) {
			if (string.IsNullOrWhiteSpace(root)) return "";
			return Path.Combine(root, InstallerLevelName);
		}

		private string GetComponentPath(Guid componentGuid) {
			return Path.Combine(this.m_componentRegistry, componentGuid.ToString(GuidFormat));
		}

		private string GetFeaturePath(Guid featureGuid) {
			return Path.Combine(this.m_featureRegistry, featureGuid.ToString(GuidFormat));
		}

		/// <summary>
		/// FileMode.Create overwrites any earlier content; a null value is written as an empty
		/// line.
		/// </summary>
		private static void WriteOneLineFile(string path, string value) {
			using (StreamWriter writer = new StreamWriter(File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))) {
				writer.WriteLine(value??"");
			}
		}

		/// <summary>
		/// Only the first line is returned; a missing file gives "" and an empty file gives null.
		/// </summary>
		private static string ReadOneLineFile(string path) {
			if (!File.Exists(path)) return "";
			using (StreamReader reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))) {
				return reader.ReadLine();
			}
		}

		/// <summary>
		/// Returns null when the file is missing, cannot be loaded as XML, or has no non-blank
		/// FileName. Every exception is swallowed, so callers only ever see null for a bad file.
		/// </summary>
		private static ProcessStartInfo ReadPrimaryExeFile(string path) {
			if (!File.Exists(path)) return null;
			try {
				XDocument prodInfo;
				using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					prodInfo = XDocument.Load(file);
				}
				XElement pNode = prodInfo.Root.Element("FileName");
				if (pNode != null && !string.IsNullOrWhiteSpace(pNode.Value)) {
					ProcessStartInfo info = new ProcessStartInfo(pNode.Value);
					XElement argsNode = prodInfo.Root.Element("Arguments");
					if (argsNode != null) {
						info.Arguments = argsNode.Value??"";
					}
					return info;
				}
			}
			catch (Exception) { }
			return null;
		}

		/// <summary>
		/// Works without an instance and holds the lock file for Read during the scan. It therefore
		/// fails while a ReadWrite instance holds the lock, or when the root exists but has no lock
		/// file; a missing root returns None before any lock is taken.
		/// </summary>
		public static ProductInstallationInfo GetProductInstallationInfo(string root) {
			if (!Directory.Exists(root)) return new ProductInstallationInfo(ProductRegistryInstallationState.None);
			string lck = GetLockFilePath(root);
			List<Guid> installedFeatures = null;
			List<Guid> installedComponents = null;
			string installDir = null;
			string installedLevel = null;
			int pl = 0;
			Version prodVer = null;
			bool pendingActionLog = false;
			// Starts at None and is raised to Partial by any record found. Failures while reading
			// one record are swallowed, so a damaged record leaves the other results intact.
			ProductRegistryInstallationState state = ProductRegistryInstallationState.None;
			ProcessStartInfo primaryExe = null;
			using (FileStream access = OpenLockFile(lck, FileAccess.Read)) {
				Guid g;
				string featReg = GetFeaturesLocation(root);
				string compReg = GetComponentsLocation(root);
				string instlDir = GetInstallDirPath(root);
				string lgPath = GetActionLogPath(root);
				string lvlPath = GetInstallLevelPath(root);
				string vPath = GetVersionFilePath(root);
				string peProfile = GetPrimaryExecutableFilePath(root);
				// A version file that exists but does not parse still marks the product Partial,
				// with prodVer left null.
				if (File.Exists(vPath)) {
					state = ProductRegistryInstallationState.Partial;
					try {
						prodVer = ReadProductVersion(root);
					}
					catch (Exception) { }
				}
				if (prodVer != null) state = ProductRegistryInstallationState.Partial;
				// A remaining action log marks the product Partial and also rules out Installed.
				pendingActionLog = File.Exists(lgPath);
				if (pendingActionLog) state = ProductRegistryInstallationState.Partial;
				try {
					if (Directory.Exists(featReg)) {
						installedFeatures = new List<Guid>();
						try {
							foreach (string file in Directory.EnumerateFiles(featReg)) {
								if (Guid.TryParse(Path.GetFileName(file), out g)) {
									installedFeatures.Add(g);
								}
							}
						}
						catch (Exception) { }
						if (installedFeatures.Count > 0) {
							state = ProductRegistryInstallationState.Partial;
						}
					}
				}
				catch (Exception ex) { }
				try {
					if (Directory.Exists(compReg)) {
						installedComponents = new List<Guid>();
						try {
							foreach (string file in Directory.EnumerateFiles(compReg)) {
								if (Guid.TryParse(Path.GetFileName(file), out g)) {
									installedComponents.Add(g);
								}
							}
						}
						catch (Exception) { }
						if (installedComponents.Count > 0) {
							state = ProductRegistryInstallationState.Partial;
						}
					}
				}
				catch (Exception ex) { }
				try {
					if (File.Exists(instlDir)) {
						state = ProductRegistryInstallationState.Partial;
						installDir = ReadOneLineFile(instlDir);
					}
				}
				catch (Exception ex) { }
				try {
					if (File.Exists(lvlPath)) {
						state = ProductRegistryInstallationState.Partial;
						installedLevel = ReadOneLineFile(lvlPath);
					}
				}
				catch (Exception ex) { }
				try {
					// The primary executable is returned in the result but never changes the
					// state.
					if (File.Exists(peProfile)) {
						primaryExe = ReadPrimaryExeFile(peProfile);
					}
				}
				catch (Exception ex) { }
				// Installed needs a parsed version, no action log, at least one component and one
				// feature, a non-blank install directory that exists on disk, and a level that
				// parses as an integer. Because of short-circuiting the level is only parsed when
				// everything else holds, so pl stays 0 in every other case. For example, a level
				// file holding "abc" leaves the state Partial and the level 0.
				if (prodVer != null && !pendingActionLog && installedComponents != null && installedComponents.Count > 0 && installedFeatures != null && installedFeatures.Count > 0 &&
					!string.IsNullOrWhiteSpace(installDir) && Directory.Exists(installDir) && int.TryParse(installedLevel, out pl)) {
					state = ProductRegistryInstallationState.Installed;
				}
			}
			return new ProductInstallationInfo(state, prodVer, installedFeatures, installedComponents, installDir, pl, primaryExe);
		}

		public bool ComponentIsInstalled(Guid componentGuid) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			// Checks for the GUID-named file directly, using the "D" form.
			return File.Exists(this.GetComponentPath(componentGuid));
		}

		public bool FeatureIsInstalled(Guid featureGuid) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			return File.Exists(this.GetFeaturePath(featureGuid));
		}

		public void InstallComponent(Guid componentGuid, string path) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Write);
			// FileMode.CreateNew makes a second registration of the same GUID throw IOException.
			// The path is stored as the file's only line and read back by GetComponent.
			using (FileStream regFile = File.Open(this.GetComponentPath(componentGuid), FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
				using (StreamWriter writer = new StreamWriter(regFile)) {
					writer.WriteLine(path);
				}
			}
		}

		public void InstallFeature(Guid featureGuid) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Write);
			// Features are empty marker files; as with components, registering a GUID that is
			// already present throws.
			File.Open(this.GetFeaturePath(featureGuid), FileMode.CreateNew, FileAccess.Write, FileShare.None).Dispose();
		}

		public ProductRegistryComponent GetComponent(Guid guid) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			// Throws FileNotFoundException if the component was never registered. An empty file
			// raises InvalidDataException below, and only the first line is used.
			string[] lines = File.ReadAllLines(this.GetComponentPath(guid));
			if (lines.Length == 0) {
				throw new InvalidDataException(string.Format("The installed component {0} is in a corrupt state.", guid.ToString()));
			}
			return new ProductRegistryComponent(guid, lines[0]);
		}

		public void UninstallComponent(Guid componentGuid) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Write);
			// Uninstalling a GUID that is not registered does nothing.
			string path = this.GetComponentPath(componentGuid);
			if (File.Exists(path)) {
				File.Delete(path);
			}
		}

		public void UninstallFeature(Guid featureGuid) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Write);
			string path = this.GetFeaturePath(featureGuid);
			if (File.Exists(path)) {
				File.Delete(path);
			}
		}

		/// <summary>
		/// Because the constructor rules out Write, Read requests pass for both Read and ReadWrite
		/// instances. Write requests, and ReadWrite requests that fall to the default branch, both
		/// need a ReadWrite instance.
		/// </summary>
		private void VerifyAccess(FileAccess requestedAccess) {
			switch (requestedAccess) {
			case FileAccess.Read:
				if (this.Access != FileAccess.Read && this.Access != FileAccess.ReadWrite) {
					throw new UnauthorizedAccessException("A read operation was requested on a write-only registry.");
				}
				break;
			case FileAccess.Write:
				if (this.Access != FileAccess.Write && this.Access != FileAccess.ReadWrite) {
					throw new UnauthorizedAccessException("A write operation was requested on a read-only registry.");
				}
				break;
			default:
				if (this.Access != FileAccess.ReadWrite) {
					throw new UnauthorizedAccessException("A read-write operation was requested on a read or write-only registry.");
				}
				break;
			}
		}

		public bool HasPackageInCache(Version version) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			// Looks for the exact name GetPackageNameInCache derives, so the version is normalised
			// the same way as when it was stored.
			return File.Exists(Path.Combine(this.m_packageCache, GetPackageNameInCache(version)));
		}

		public void DeletePackageFromCache(Version version) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Write);
			string path = Path.Combine(this.m_packageCache, GetPackageNameInCache(version));
			if (File.Exists(path)) File.Delete(path);
		}

		public Version GetLatestPackageInCache() {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			Version max = null;
			if (Directory.Exists(this.m_packageCache)) {
				foreach (string file in Directory.EnumerateFiles(this.m_packageCache, "_*_.ind")) {
					string fileName = Path.GetFileName(file);
					fileName = fileName.Substring(1, fileName.Length - ("_.ind".Length) - 1);
					Version v;
					if (Version.TryParse(fileName, out v)) {
						if (max == null || (v.SetUnusedToZero() > max)) max = v;
					}
				}
			}
			return max;
		}

		public Stream OpenPackageInCache(Version version, out string path) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			// Path is set even when the version is not cached and null is returned; the caller
			// owns the returned stream and must dispose it.
			path = Path.Combine(this.m_packageCache, GetPackageNameInCache(version));
			if (File.Exists(path)) return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			return null;
		}

		public long GetPackageSize(Version version) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			string path = Path.Combine(this.m_packageCache, GetPackageNameInCache(version));
			if (File.Exists(path)) {
				return new FileInfo(path).Length;
			}
			// A version that is not cached reports 0 bytes.
			return 0;
		}

		/// <summary>
		/// Returns false if the version is already cached. A failing stream removes the partial
		/// file, and exceptions from the progress callback are swallowed.
		/// </summary>
		public bool PutPackageInCache(Stream packageStream, Version version, Action<int> onBytesWritten = null) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.ReadWrite);
			 
			FileInfo fi = new FileInfo(Path.Combine(this.m_packageCache, GetPackageNameInCache(version)));
			if (fi.Exists) return false;
			// Recreates the cache directory in case ClearPackageCache removed it.
			Directory.CreateDirectory(this.m_packageCache);
			// CreateNew makes a file that appears after the Exists check throw instead of being
			// overwritten.
			using (FileStream destFile = fi.Open(FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
				byte[] buffer = new byte[4096];
				int bytesRead;
				try {
					// Copies in 4096-byte chunks and passes each chunk's byte count to the
					// callback. A 10,000-byte stream whose reads fill the buffer reports 4096,
					// 4096 and then 1808.
					while ((bytesRead = packageStream.Read(buffer, 0, buffer.Length)) > 0) {
						destFile.Write(buffer, 0, bytesRead);
						if (onBytesWritten != null) {
							try {
								onBytesWritten(bytesRead);
							}
							catch (Exception) { }
						}
					}
				}
				catch (Exception) {
					// The handle is closed before the delete because the file was opened with
					// FileShare.None; the using block's later Dispose then has nothing left to do.
					destFile.Dispose();
					fi.Delete();
					throw;
				}
			}
			return true;
		}

		/// <summary>
		/// Same contract as PutPackageInCache, but with asynchronous reads and writes.
		/// ConfigureAwait(false) lets continuations, and so the callback, run on any thread pool
		/// thread.
		/// </summary>
		public async Task<bool> PutPackageInCacheAsync(Stream packageStream, Version version, Action<int> onBytesWritten = null) {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.ReadWrite);
			string path = Path.Combine(this.m_packageCache, GetPackageNameInCache(version));
			if (File.Exists(path)) return false;
			Directory.CreateDirectory(this.m_packageCache);
			using (FileStream destFile = File.Open(path, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
				byte[] buffer = new byte[4096];
				int bytesRead;
				try {
					while ((bytesRead = await packageStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0) {
						await destFile.WriteAsync(buffer, 0, bytesRead).ConfigureAwait(false);
						if (onBytesWritten != null) {
							try {
								onBytesWritten(bytesRead);
							}
							catch (Exception) { }
						}
					}
				}
				catch (Exception) {
					destFile.Dispose();
					File.Delete(path);
					throw;
				}
			}
			return true;
		}

		public string GetPackageNameInCache(Version version) {
			// Normalised with SetUnusedToZero before formatting, so the cache scans can parse the
			// version back out of the underscores. There is no disposal or access check here or in
			// GetPathToPackageInCache.
			version = version.SetUnusedToZero();
			return string.Format("_{0}_.ind", version.ToString());
		}

		public string GetPathToPackageInCache(Version version) {
			return Path.Combine(this.m_packageCache, this.GetPackageNameInCache(version));
		}

		public void ClearPackageCache() {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Write);
			if (Directory.Exists(this.m_packageCache)) {
				// Removes the whole PackageCache directory with its contents; the Put methods
				// recreate it on the next store.
				Directory.Delete(this.m_packageCache, true);
			}
		}

		public List<Version> GetPackagesInCache() {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Read);
			List<Version> packages = new List<Version>();
			if (Directory.Exists(this.m_packageCache)) {
				foreach (string file in Directory.EnumerateFiles(this.m_packageCache, "_*_.ind")) {
					string fileName = Path.GetFileName(file);
					fileName = fileName.Substring(1, fileName.Length - ("_.ind".Length) - 1);
					Version v;
					if (Version.TryParse(fileName, out v)) {
						packages.Add(v.SetUnusedToZero());
					}
				}
			}
			return packages;
		}

		public void DeleteProduct() {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			this.VerifyAccess(FileAccess.Write);
			// Refuses while any component or feature is registered, then removes the install
			// directory, version, level and primary executable records and the package cache. The
			// Features and Components directories, the action log and the lock file are left in
			// place.
			if(this.GetInstalledComponents().Length > 0) {
				throw new InvalidOperationException("Cannot delete a product with installed components.");
			}
			if (this.GetInstalledFeatures().Length > 0) {
				throw new InvalidOperationException("Cannot delete a product with installed features.");
			}
			this.DeleteInstallationDirectory();
			this.DeleteVersion();
			this.DeleteInstallationLevel();
			this.DeletePrimaryExecutable();
			this.ClearPackageCache();
		}

		public void DeleteInstallationDirectory() {
			// These Delete helpers check neither disposal nor access, unlike DeleteProduct, which
			// calls them.
			if (File.Exists(this.m_installDirPath)) File.Delete(this.m_installDirPath);
		}

		public void DeleteVersion() {
			if (File.Exists(this.m_versionPath)) File.Delete(this.m_versionPath);
		}

		public void DeletePrimaryExecutable() {
			if (File.Exists(this.m_primaryExePath)) File.Delete(this.m_primaryExePath);
		}

		public void DeleteInstallationLevel() {
			if (File.Exists(this.m_installLevelPath)) File.Delete(this.m_installLevelPath);
		}

		public void Dispose() {
			if (this.m_isDisposed) throw new ObjectDisposedException(this.GetType().Name);
			// Releases the lock so other instances can open the registry; a second call throws
			// ObjectDisposedException.
			this.m_registryLock.Dispose();
			this.m_isDisposed = true;
		}
	}

	/// <summary>
	/// Pairs a component GUID with the path that InstallComponent stored for it.
	/// </summary>
	public class ProductRegistryComponent {
		public string Path { get; private set; }
		public Guid Guid { get; private set; }

		public ProductRegistryComponent(Guid guid, string path) {
			this.Path = path;
			this.Guid = guid;
		}
	}

	/// <summary>
	/// Pairs an installation hive with a product's installation info.
	/// </summary>
	public class ProductRegistryInstallationInfo {
		public InstallationHive Hive { get; private set; }
		public ProductInstallationInfo ProductInfo { get; private set; }

		public ProductRegistryInstallationInfo(InstallationHive hive, ProductInstallationInfo productInfo) {
			this.Hive = hive;
			this.ProductInfo = productInfo;
		}
	}
}
