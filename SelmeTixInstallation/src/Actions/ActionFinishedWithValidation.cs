using System;
using System.Threading.Tasks;

namespace SelmeTix.Installation.Actions
{
	/// <summary>
	/// An installation action result whose outcome is checked by a validation delegate.
	/// </summary>
	public class ActionFinishedWithValidation : IInstallationActionResult, IDisposable
	{
		#region Member Variables
		protected InstallationActionValidationDelegate m_validationDelegate;
		private Task<MSIErrorCodes> m_validationResult;
		#endregion

		#region Properties
		/// <inheritdoc />
		public MSIErrorCodes Result { get; private set; }

		/// <inheritdoc />
		public InstallationActionResultFlags Flags { get { return InstallationActionResultFlags.RequiresValidation; } }

		/// <inheritdoc />
		public Task<MSIErrorCodes> ValidationResult
		{
			// When validation hasn't run or couldn't start, the result reports Failure instead of
			// null.
			get { return m_validationResult ?? Task.FromResult(MSIErrorCodes.Failure); }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ActionFinishedWithValidation"/> class.
		/// </summary>
		/// <param name="result">The result of the installation action.</param>
		/// <param name="validationDelegate">The delegate that validates the action.</param>
		public ActionFinishedWithValidation(MSIErrorCodes result, InstallationActionValidationDelegate validationDelegate)
		{
			Result = result;
			m_validationDelegate = validationDelegate;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionFinishedWithValidation"/> class without a delegate.
		/// </summary>
		/// <param name="result">The result of the installation action.</param>
		protected ActionFinishedWithValidation(MSIErrorCodes result)
		{
			Result = result;
		}
		#endregion

		#region Validation
		/// <inheritdoc />
		public Task<MSIErrorCodes> ExecuteValidation(SelmeTix.Installation.IInstallationEngine engine)
		{
			try
			{
				// The delegate runs on the thread pool. If the task can't be started, null is
				// returned and ValidationResult then reports Failure.
				m_validationResult = Task.Run(() => m_validationDelegate(engine));
			}
			catch (Exception e)
			{
				engine.Logger.WriteError(string.Format("Action validation failed:\n{0}", e.ToString()));
			}

			return m_validationResult;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && m_validationResult != null)
				m_validationResult.Dispose();
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
		}
		#endregion
	}
}
