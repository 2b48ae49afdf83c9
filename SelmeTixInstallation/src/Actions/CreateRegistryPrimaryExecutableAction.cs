using SelmeTix.Installation.Windows;
using System.Diagnostics;

namespace SelmeTix.Installation.Actions
{
	/// <summary>
	/// Represents an installation action that writes the primary installation executable to the registry.
	/// </summary>
	public class CreateRegistryPrimaryExecutableAction : IInstallationAction
	{
		#region Properties
		/// <inheritdoc />
		public ushort ActionID { get { return 10; } }

		/// <inheritdoc />
		public bool RequiresElevation { get { return false; } }

		/// <inheritdoc />
		public string FileName { get; private set; }

		/// <inheritdoc />
		public string Arguments { get; private set; }

		/// <inheritdoc />
		public bool FlushValidators { get { return false; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of a <see cref="CreateRegistryPrimaryExecutableAction"/> instance
		/// to write the specified executable.
		/// </summary>
		/// <param name="fileName">The location of the image file for the primary executable.</param>
		/// <param name="arguments">Any parameters to be passed to the primary executable at startup.</param>
		public CreateRegistryPrimaryExecutableAction(string fileName, string arguments)
		{
			// Null inputs become empty strings so that ProcessString always gets a non-null value.
			FileName = fileName ?? "";
			Arguments = arguments ?? "";
		}
		#endregion

		#region Install Logic
		/// <inheritdoc />
		public IInstallationActionResult Execute(InstallationContext context)
		{
			string filename;
			// Variables in the file name and arguments are resolved at execute time, not at
			// construction. Either failing to resolve aborts with InvalidData.
			if (!context.Engine.ProcessString(FileName, out filename))
			{
				context.Engine.Logger.WriteError(string.Format("Failed to read primary installation executable '{0}'.",
						FileName));
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
			}

			string arguments;
			if (!context.Engine.ProcessString(Arguments, out arguments))
			{
				context.Engine.Logger.WriteError(string.Format("Failed to read primary installation executable "
						+ "arguments '{0}'.", Arguments));
				return new ActionFinishedNoValidation(MSIErrorCodes.InvalidData);
			}

			context.Engine.Logger.WriteInfo(string.Format("Writing primary executable '{0}' to registry.",
					filename));
			// The executable is written to the context's product registry. Nothing from
			// construction ties it to a particular product.
			context.ProductRegistry.PrimaryExecutable = new ProcessStartInfo(filename, arguments ?? "");
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}

		/// <inheritdoc />
		public string[] GetDirectories()
		{
			return new string[0];
		}

		/// <inheritdoc />
		public long GetEstimatedSizeOnDisk(SelmeTix.Installation.IInstallationEngine engine)
		{
			return 1;
		}

		/// <inheritdoc />
		public long GetProgressMaximum(SelmeTix.Installation.IInstallationEngine engine)
		{
			return 1;
		}

		/// <inheritdoc />
		public IInstallationActionResult Undo(InstallationContext context)
		{
			context.Engine.Logger.WriteInfo("Deleting primary executable from the registry.");
			context.ProductRegistry.DeletePrimaryExecutable();
			return new ActionFinishedNoValidation(MSIErrorCodes.Success);
		}
		#endregion
	}
}
