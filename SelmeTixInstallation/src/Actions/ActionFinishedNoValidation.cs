using System;
using System.Threading.Tasks;

namespace SelmeTix.Installation.Actions
{
	/// <summary>
	/// An installation action result that needs no validation.
	/// </summary>
	public class ActionFinishedNoValidation : IInstallationActionResult, IDisposable
	{
		#region Member Variables
		protected Task<MSIErrorCodes> m_result;
		#endregion

		#region Properties
		/// <inheritdoc />
		public MSIErrorCodes Result { get { return m_result.Result; } }

		/// <summary>
		/// This result never requires validation.
		/// </summary>
		public bool RequiresValidation { get { return false; } }

		/// <inheritdoc />
		public Task<MSIErrorCodes> ValidationResult { get { return m_result; } }

		/// <inheritdoc />
		public InstallationActionResultFlags Flags { get { return InstallationActionResultFlags.None; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ActionFinishedNoValidation"/> class.
		/// </summary>
		/// <param name="result">The result of the installation action.</param>
		public ActionFinishedNoValidation(MSIErrorCodes result)
		{
			// The result is known up front, so a completed task is returned from both Result and
			// validation.
			m_result = Task.FromResult(result);
		}
		#endregion

		#region Validation
		/// <inheritdoc />
		public Task<MSIErrorCodes> ExecuteValidation(SelmeTix.Installation.IInstallationEngine engine)
		{
			return m_result;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			m_result.Dispose();
		}
		#endregion
	}
}
