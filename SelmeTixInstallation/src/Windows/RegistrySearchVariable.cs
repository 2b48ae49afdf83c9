using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Manifest.Windows;
using SelmeTix.Installation.Windows;
using Microsoft.Win32;
using System;
using System.Security.AccessControl;

namespace SelmeTix.Installation.Windows
{
	public class RegistrySearchVariable : IInstallationEngineVariable, IInstallationVariable,
		IReadOnlyInstallationVariable, IExecutableVariable
	{
		#region Properties
		private RegistryHive Hive { get; set; }
		private string Key { get; set; }
		private string Value { get; set; } = "";
		private string ValueName { get; set; }
		private bool Win64 { get; set; }
		private RegistrySearchVariableResultType ResultType { get; set; }
		private bool ExpandEnvironmentVariables { get; set; }
		#endregion

		/// <inheritdoc />
		public string ID { get; private set; }

		string IInstallationVariable.Value { get { return Value; } set { Value = value; } }

		string IReadOnlyInstallationVariable.Value { get { return Value; } }

		/// <inheritdoc />
		public bool IsReadOnly { get { return false; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrySearchVariable"/> class.
		/// </summary>
		/// <param name="id">The variable ID.</param>
		/// <param name="hive">The hive to search.</param>
		/// <param name="key">The key to search, below the hive.</param>
		/// <param name="value">The value name to look for; empty for the key's default value.</param>
		/// <param name="win64">Whether to search the 64-bit registry view.</param>
		/// <param name="resultType">Whether the variable gets the value or only whether it exists.</param>
		/// <param name="expandEnvironmentVariables">Whether to expand environment variables in the value.</param>
		public RegistrySearchVariable(string id, RegistryHive hive, string key, string value, bool win64,
			RegistrySearchVariableResultType resultType, bool expandEnvironmentVariables)
		{
			ID = id;
			Hive = hive;
			Key = key;
			ValueName = value;
			Win64 = win64;
			ResultType = resultType;
			ExpandEnvironmentVariables = expandEnvironmentVariables;
		}

		/// <inheritdoc />
		public bool Execute(IInstallationEngine engine)
		{
			try
			{
				engine.Logger.WriteInfo(string.Format("Executing registry search for variable '{0}' with key '{1}' and value name '{2}'.",
						ID, Key, ValueName ?? "(Default)"));

				// Win64 picks the 64-bit or 32-bit registry view, so one key path can give
				// different results on 64-bit Windows.
				using (RegistryKey root = RegistryKey.OpenBaseKey(Hive, Win64 ?
					RegistryView.Registry64 : RegistryView.Registry32))
				using (RegistryKey key = root.OpenSubKey(Key, RegistryRights.QueryValues))
				{
					// Key does not exist.
					if (key == null)
						Value = ResultType == RegistrySearchVariableResultType.Exists ? "False" : "";
					else if (!string.IsNullOrWhiteSpace(ValueName))
					{
						// A sentinel object tells a missing value apart from one that exists but
						// is empty.
						object doesntExistObj = new object();
						object val = key.GetValue(ValueName, doesntExistObj,
							ExpandEnvironmentVariables ? RegistryValueOptions.None :
							RegistryValueOptions.DoNotExpandEnvironmentNames);
						if (val == doesntExistObj)
						{
							Value = ResultType == RegistrySearchVariableResultType.Exists ? "False" : "";
						}
						else if (ResultType == RegistrySearchVariableResultType.Exists)
							Value = true.ToString();
						else
							Value = val.ToString();
					}
					else if (ResultType == RegistrySearchVariableResultType.Exists)
						Value = true.ToString();
					else
					{
						// An empty or whitespace value name reads the key's default value. A
						// missing default gives "".
						Value = key.GetValue("", "",
							 ExpandEnvironmentVariables ? RegistryValueOptions.None :
							RegistryValueOptions.DoNotExpandEnvironmentNames).ToString();
					}
				}
			}
			catch (Exception e)
			{
				// Failures are logged as warnings and return false. Value keeps whatever it held
				// before the call.
				engine.Logger.WriteWarning(e.ToString());
				return false;
			}

			return true;
		}
	}
}
