using System.Diagnostics;

namespace SelmeTix.Installation.Actions {
	/// <summary>
	/// A set of IDs for Actions which will be shared
	/// by all installation engines.
	/// 
	/// All IDs in the range (0-32767) are reserved by SelmeTix.Installation. Users will not be able to use IDs in this range.
	/// IDs in the range (32768-65535) are defined by the user.
	/// </summary>
	public static class SharedActions {
		/// <summary>
		/// Invalid action.
		/// </summary>
		public const ushort InvalidAction = 0;
		/// <summary>
		/// Values are stored in the action's ActionID, so changing one would change how existing
		/// actions are identified.
		/// </summary>
		public const ushort ExtractFile = 1;
		public const ushort CreateDirectory = 2;
		public const ushort InstallComponent = 3;
        public const ushort InstallFeature = 4;
        public const ushort ExePackage = 5;
        public const ushort SelmeTixPackage = 6;
		public const ushort CreateRegistryInstallationDirectory = 7;
		public const ushort CreateRegistryVersion = 8;
		public const ushort CreateRegistryInstallationLevel = 9;
		public const ushort CreateRegistryPrimaryExecutable = 10;

		[Conditional("DEBUG")]
		public static void DebugPrint() {
			
		}
	}
}
