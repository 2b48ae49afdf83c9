using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Manifest.Windows;
using SelmeTix.Installation.Actions;
using SelmeTix.Installation.Actions.Windows;
using SelmeTix.Installation.Windows;
using SelmeTix.WebFrontend;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace SelmeTix.Installation.Windows
{
	/// <summary>
	/// An installation engine for installing on <see cref="ProductPlatform.WindowsPC"/>.
	/// </summary>
	public class WindowsInstallationEngine_v1 : InstallationEngineBase_v1
	{
		/// <summary>
		/// Names the action block that groups the uninstall registry entries. A fixed value keeps
		/// that block's identity the same on every run.
		/// </summary>
		private static readonly Guid
			WindowsRegistryEntriesGuid = new Guid("{9B45C8B0-2CE0-4947-B902-2BCD875E57E5}");


		#region Properties
		/// <summary>
		/// This engine is used on the <see cref="ProductPlatform.WindowsPC"/> platform.
		/// </summary>
		public override ProductPlatform Platform { get { return ProductPlatform.WindowsPC; } }
		#endregion

		#region Member Variables
		/// <summary>
		/// Stays null when no start-menu path could be resolved. Code that touches it must check
		/// for null first.
		/// </summary>
		private PredefinedDirectory m_programMenuFolder = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="WindowsInstallationEngine_v1"/> class.
		/// </summary>
		/// <param name="logger">The logger object to use during installation.</param>
		public WindowsInstallationEngine_v1(ILogger logger) : base(logger)
		{
			// These IDs choose the reader for each serialized action. Each reader must consume the
			// fields in exactly the order they were written.
			m_actionDeserializers[2002] = DeserializeCreateShortcutAction;
			m_actionDeserializers[2003] = DeserializeServiceInstallAction;
			m_actionDeserializers[2004] = DeserializeServiceControlAction;
		}
		#endregion

		#region Action Deserializers
		private IInstallationAction DeserializeCreateShortcutAction(IInstallationEngine engine, BinaryReader rdr,
					IComponentInfo component)
		{
			// The field order here is the wire format ShortcutSerializationInfo.Serialize writes.
			// Reordering these reads shifts every later field and misreads the whole action.
			string arguments = rdr.ReadString();
			string description = rdr.ReadString();
			string path = rdr.ReadString();
			string keyPath = rdr.ReadString();
			string workingDirectory = rdr.ReadString();
			// The shortcut's ID names it only in the manifest, and no icon is written, so the
			// link shows its target's icon.
			rdr.ReadString();
			string iconPath = "";
			string objectFilename = rdr.ReadString();
			// The show-window command takes a single byte, so its values must fit in 0-255.
			ShortcutShowWindowCmd cmd = (ShortcutShowWindowCmd)rdr.ReadByte();

			return new CreateShortcutAction(engine, path, objectFilename, keyPath,
							workingDirectory, cmd, description, arguments, iconPath);
		}

		private IInstallationAction DeserializeServiceInstallAction(IInstallationEngine engine, BinaryReader rdr,
					IComponentInfo component)
		{
			ServiceInstallEntry info = ServiceInstallEntry.ServiceInstallSerializationInfo.Deserialize(rdr);
			return new ServiceInstallAction(info);
		}

		private IInstallationAction DeserializeServiceControlAction(IInstallationEngine engine, BinaryReader rdr,
					IComponentInfo component)
		{
			ServiceControlEntry info = ServiceControlEntry.SerializationInfo.Deserialize(rdr);
			return new ServiceControlAction(info);
		}
		#endregion

		#region Install Logic
		/// <summary>
		/// Gets the installation registry hive for the specified hive.
		/// </summary>
		/// <param name="hive">The regstitry hive where the product repository is located.</param>
		/// <returns>An <see cref="InstallationRegistry"/> for the specified hive.</returns>
		public override InstallationRegistry OpenInstallationRegistry(InstallationHive hive)
		{
			return new WindowsInstallationRegistry(hive);
		}

		/// <summary>
		/// Deserializes an installation action for the current platform.
		/// </summary>
		/// <param name="logger">The logger to log messages to, in case something wrong occurred.</param>
		/// <param name="actionID">The action ID of the registered action.</param>
		/// <param name="rdr">A <see cref="BinaryReader"/> used to deserialize the installation action.</param>
		/// <returns>An <see cref="IInstallationAction"/>, or <c>null</c> if one could not be deserialized.</returns>
		protected override IInstallationAction DeserializePlatformAction(ILogger logger, int actionID, BinaryReader rdr)
		{
			// No action IDs are handled here. Windows actions go through the dictionary filled in
			// the constructor.
			return null;
		}

		/// <summary>
		/// Creates all the default directories.
		/// </summary>
		protected override void CreateDefaultDirectories()
		{
			// The base call must run first so that the shared directories and variables already
			// exist before the start menu is added.
			base.CreateDefaultDirectories();

			// The per-user start menu is tried first. The common one is the fallback, for accounts
			// whose profile has no start menu.
			string programMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
			if (string.IsNullOrWhiteSpace(programMenu))
				programMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

			// Check if we have a start menu folder. We may be running as an administrator,
			//  in which case we don't.
			if (!string.IsNullOrWhiteSpace(programMenu))
			{
				// The same object is registered as both a directory and a variable. That way a
				// later hive change that updates Value reaches both lookups.
				m_programMenuFolder = new PredefinedDirectory("ProgramMenuFolder", programMenu);
				m_directories["ProgramMenuFolder"] = m_programMenuFolder;
				m_variables["ProgramMenuFolder"] = m_programMenuFolder;
			}
			else
			{
				Logger.WriteWarning("A StartMenu path does not exist and the installation may fail. This means the "
						+ "installation is likely being run under an administrator account, possibly from a "
						+ "background service, with no UI privileges.");
			}
		}

		/// <summary>
		/// Sets the default installation directory for directories that are hive-dependent.
		/// </summary>
		public override void SetDefaultHiveDirectories()
		{
			base.SetDefaultHiveDirectories();
			UpdateHiveDependentVariables();
		}

		/// <summary>
		/// Called when the installation hive is successfully changed.
		/// </summary>
		/// <param name="newHive">The new installation hive.</param>
		protected override void OnHiveChanged(InstallationHive newHive)
		{
			base.OnHiveChanged(newHive);
			UpdateHiveDependentVariables();
		}

		/// <summary>
		/// Repoints the start-menu folder to match the current hive. Any hive other than
		/// CurrentUser or Machine throws.
		/// </summary>
		private void UpdateHiveDependentVariables()
		{
			switch (Hive)
			{
				case InstallationHive.CurrentUser:
					if (m_programMenuFolder != null)
					{
						string path = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
						if (string.IsNullOrWhiteSpace(path))
							path = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

						// Same fallback as at creation. Switching back to CurrentUser restores the
						// per-user path, not the common one.
						m_programMenuFolder.Value = path;
					}
					break;

				case InstallationHive.Machine:
					if (m_programMenuFolder != null)
						m_programMenuFolder.Value = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
					break;

				default:
					throw new NotSupportedException("Invalid installation hive: " + Hive);
			}
		}
		#endregion

		#region Manifest Processing
		/// <summary>
		/// Processes a variable of this platform.
		/// </summary>
		/// <param name="rdr">A reader used to read the data for the variable.</param>
		/// <param name="varID">The ID of the variable type.</param>
		/// <returns>An <see cref="IInstallationEngineVariable"/> specific to this installation.
		///			For custom vairable types, it is strongly recommended that you define a specific variable object
		///			to handle the logic.</returns>
		protected override IInstallationEngineVariable DeserializeVariable(BinaryReader rdr, int varID)
		{
			// Registry search variables are handled here. Every other ID is passed on to the base
			// class.
			if (varID == WindowsVariables.RegistrySearchVariable)
			{
				string id = rdr.ReadString();
				// The read order is id, hive, subKey, value, win64, expandEnvVars, resultType. It
				// must match the writer.
				RegistryHive hive = (RegistryHive)rdr.ReadInt32();
				string subKey = rdr.ReadString();
				string value = rdr.ReadString();
				bool win64 = rdr.ReadBoolean();
				bool expandEnvVars = rdr.ReadBoolean();
				RegistrySearchVariableResultType resultType = (RegistrySearchVariableResultType)rdr.ReadInt32();

				// The fields are always read in full before validation. This keeps the stream
				// aligned even when the variable is rejected and null is returned.
				if (string.IsNullOrWhiteSpace(id))
				{
					Logger.WriteError("Invalid ID for RegistrySearchVariable.");
				}
				else if (string.IsNullOrWhiteSpace(subKey))
				{
					Logger.WriteError(string.Format("Invalid registry key for RegistrySearchVariable with ID {0}.", id));
				}
				else
				{
					return new RegistrySearchVariable(id, hive, subKey, value, win64, resultType, expandEnvVars);
				}
			}
			else
				return base.DeserializeVariable(rdr, varID);

			return null;
		}

		/// <summary>
		/// Deserializes a package for the Windows platform.
		/// </summary>
		/// <param name="engine">The installation engine used to run the installation.</param>
		/// <param name="rdr">A reader used to read the data for the package.</param>
		/// <param name="component">The component information object for the current installation.</param>
		/// <returns>An <see cref="IDependency"/> object that represents a package. This can be installed as
		///			a dependency.</returns>
		/// <exception cref="IOException">A read operation on the stream failed.</exception>
		/// <exception cref="IndexOutOfRangeException">The binary reader is at the end of the stream.</exception>
		/// <remarks>
		/// <para>This method should not return a fully complete object; the provided reader has a quicker way of
		///		deserializing shared data in the current installation type.</para>
		///	<para>All serialization format objects should override this implementation and deserialize product
		///		information from the following fields if they exist in the manifest:
		///	<list type="bullet">
		///		<item><term><see cref="IDependency.Id"/></term><description><see cref="BinaryReader.ReadString"/>
		///			</description></item>
		///		<item><term>Display Version</term><description><see cref="BinaryReader.ReadInt32"/>
		///			</description></item>
		///		<item><term><see cref="IDependency.PackageType"/></term>
		///			<description><see cref="BinaryReader.ReadInt32"/></description></item>
		///		<item><term><see cref="IDependency.Filename"/></term><description><see cref="BinaryReader.ReadString"/>
		///			</description></item>
		///		<item><term>Other platform-specific serialization data.</term>
		///			<description><see cref="BinaryReader.ReadByte"/>*</description></item>
		///	</list>
		///	</para>
		/// </remarks>
		protected override IDependency DeserializeExePackage(IInstallationEngine engine, BinaryReader rdr,
					IComponentInfo component)
		{
			// First deserialize the common data for ExePackages.
			string id = rdr.ReadString();
			// The package is found by this hash in the file table, not by its file name.
			int hashCode = rdr.ReadInt32();
			ExePackageProtocol protocol = (ExePackageProtocol)rdr.ReadInt32();
			string arguments = rdr.ReadString();
			string detectArguments = rdr.ReadString();
			string repairArguments = rdr.ReadString();
			string uninstallArguments = rdr.ReadString();
			string installDirectory = rdr.ReadString();
			string logFile = rdr.ReadString();
			bool detectInstallDondition = rdr.ReadBoolean();
			bool rollback = rdr.ReadBoolean();
			bool repair = rdr.ReadBoolean();
			// A count of zero means the package's default success codes are used. Otherwise
			// exactly that many Int32 codes follow in the stream.
			int returnCodeCount = rdr.ReadInt32();
			int[] successReturnCodes;

			if (returnCodeCount == 0)
			{
				successReturnCodes = ExePackageAction.DefaultSuccessReturnCodes;
			}
			else
			{
				List<int> returnCodes = new List<int>(returnCodeCount);
				for (int i = 0; i < returnCodeCount; ++i)
					returnCodes.Add(rdr.ReadInt32());
				successReturnCodes = returnCodes.ToArray();
			}

			// Everything above has already been read, so an unknown hash leaves the stream in
			// place for the next entry.
			if (!engine.FileTable.ContainsFileWithName(hashCode))
			{
				engine.Logger.WriteError(string.Format("ExePackage with ID '{0}' and hash code {1} could not be "
						+ "located in the file table.", id, hashCode));
				return null;
			}

			return new WindowsExePackageAction(id, hashCode, protocol, rollback, detectInstallDondition, repairArguments,
						arguments, detectArguments, installDirectory, uninstallArguments, logFile, repair,
						successReturnCodes);
		}
		#endregion

		#region Install Directories

		/// <summary>
		/// Adds the Add/Remove Programs registry entries as one action block. A Modify install
		/// skips this and writes nothing.
		/// </summary>
		protected override MSIErrorCodes FinalizeFeatures(ProductInstallationRegistry productRegistry, CancellationToken cancel,
			List<IInstallationAction> actions, ref long estimatedInstallationSize, ref long progressMax, List<Guid> componentGuidList,
			List<Guid> featureGuidList, List<ActionInstallationBlock> actionBlockList, HashSet<Guid> installedFeatures,
			HashSet<Guid> installedComponents)
		{
			if (InstallationType == InstallationType.Modify)
				return MSIErrorCodes.Success;

			// Add uninstall entries
			RegistryHive uninstallHive = (Hive == InstallationHive.Machine) ?
				RegistryHive.LocalMachine : RegistryHive.CurrentUser;
			// The key is per product, for example "SelmeTix_42" for ProductID 42. It sits under
			// HKLM or HKCU depending on the hive.
			string uninstallSubkey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\SelmeTix_"
					+ ProductID;
			string productCachePath = productRegistry.GetPathToPackageInCache(ProductInfo.Version);

			// A missing cached package leaves InstallSource empty instead of pointing at a path
			// that does not exist.
			if (!File.Exists(productCachePath))
				productCachePath = "";

			// Bytes are converted to kB and clamped so the value fits a DWORD. For example,
			// 5,000,000 bytes gives 4882 kB. Anything over uint.MaxValue kB is capped.
			long estimatedSize = estimatedInstallationSize / 1024;
			if (estimatedSize > uint.MaxValue)
				estimatedSize = uint.MaxValue; // This value is in kB

			IInstallationAction[] actionArray = new IInstallationAction[]
			{
				new CreateRegistryKeyAction(uninstallHive, uninstallSubkey),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"DisplayName", ProductInfo.DisplayName ?? "", RegistryValueKind.String),

				new UninstallPathRegistryKeyValue(uninstallHive, uninstallSubkey,
					"UninstallString", RegistryValueKind.String, string.Format("/pid:{0} /uninstall", ProductID)),
				new UninstallPathRegistryKeyValue(uninstallHive, uninstallSubkey,
					"ModifyPath", RegistryValueKind.String, string.Format("/pid:{0} /repair", ProductID)),
				new UninstallPathRegistryKeyValue(uninstallHive, uninstallSubkey,
					"DisplayIcon", RegistryValueKind.String, ""),

				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"InstallLocation", TargetDirectory ?? "", RegistryValueKind.String),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"InstallSource", productCachePath, RegistryValueKind.String),

				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"Publisher", ProductInfo.CompanyName ?? "", RegistryValueKind.String),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"Version", ProductInfo.Version.ToDWORD(), RegistryValueKind.DWord),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"VersionMajor", ProductInfo.Version.Major, RegistryValueKind.DWord),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"VersionMinor", ProductInfo.Version.Minor, RegistryValueKind.DWord),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"DisplayVersion", ProductInfo.Version.ToString(), RegistryValueKind.String),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"Comments", ProductInfo.Comments ?? "", RegistryValueKind.String),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"Contact", ProductInfo.Contact ?? "", RegistryValueKind.String),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"HelpLink", ProductInfo.HelpLink == null ? "" : ProductInfo.HelpLink.ToString(),
					RegistryValueKind.String),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"HelpTelephone", ProductInfo.HelpTelephone ?? "", RegistryValueKind.String),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"URLUpdateInfo", ProductInfo.UpdateInfoLink == null ? "" :
						ProductInfo.UpdateInfoLink.ToString(), RegistryValueKind.String),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"InstallDate", DateTime.Now.ToString("yyyyMMdd", new CultureInfo("en-US")),
					RegistryValueKind.String),

				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"NoModify", 1, RegistryValueKind.DWord),
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"NoRepair", 0, RegistryValueKind.DWord),

				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"EstimatedSize", (uint)estimatedSize, RegistryValueKind.DWord), // This value is in kB
				new SetRegistryKeyValueAction(uninstallHive, uninstallSubkey,
					"WindowsInstaller", 0, RegistryValueKind.DWord)
			};

			// The registry actions are added last, so their size and progress are counted in the
			// totals passed by reference.
			AddActionsToBlockList("Windows registry", WindowsRegistryEntriesGuid.ToString(),
						actionArray, actions, actionBlockList, ref estimatedInstallationSize, ref progressMax);

			return MSIErrorCodes.Success;
		}
		#endregion

		#region Event handlers

		/// <summary>
		/// The returned object pauses automatic updates now and resumes them when it is disposed.
		/// </summary>
		protected override IDisposable OnPreInstall()
		{
			return new PreInstallationObject();
		}

		private class PreInstallationObject : IDisposable
		{
			private WUA.IAutomaticUpdates m_autoUpdates;
			/// <summary>
			/// Resume is only called if Pause reported success, so updates paused by someone else
			/// stay paused.
			/// </summary>
			private HRESULT m_paused;

			public PreInstallationObject()
			{
				try
				{
					// A COM failure must not block installation. Any error leaves updates
					// unpaused.
					m_autoUpdates = WUA.AutoUpdate.Create() as WUA.IAutomaticUpdates;

					if (m_autoUpdates != null)
						m_paused = m_autoUpdates.Pause();
				}
				catch (Exception)
				{
					//ignore any errors here and just move on.
				}
			}

			public void Dispose()
			{
				try
				{
					if (m_autoUpdates != null && HRESULT.SUCCEEDED(m_paused))
						m_autoUpdates.Resume();
				}
				catch (Exception)
				{
					//ignore any errors here and just move on.
				}
			}
		}
		#endregion
	}

	public static class WindowsVariables
	{
		/// <summary>
		/// String.GetHashCode is not guaranteed to be stable across runtimes or processes. The
		/// writer of the manifest must compute this ID the same way.
		/// </summary>
		public static readonly int RegistrySearchVariable = "RegistrySearchVariable".GetHashCode();
	}
}
