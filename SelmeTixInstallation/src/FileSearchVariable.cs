/*
 * A variable whose value comes from checking one file when Execute runs; until then Value is
 * empty.
 */
using System;
using System.IO;

namespace SelmeTix.Installation
{
	using SelmeTix.Installation.Manifest;

	public class FileSearchVariable : IInstallationEngineVariable, IExecutableVariable
	{
		public String ID { get; private set; }
		public String Value { get; set; } = "";
		private String Path { get; set; }
		private FileSearchVariableResultType ResultType { get; set; }

		String IReadOnlyInstallationVariable.Value => Value;

		public Boolean IsReadOnly => false;

		public FileSearchVariable(String id, String path, FileSearchVariableResultType resultType)
		{
			this.ID = id;
			this.Path = path;
			this.ResultType = resultType;
		}

		public Boolean Execute(IInstallationEngine engine)
		{
			engine.Logger.WriteInfo(String.Format("Executing file search for variable '{0}' with path '{1}'.", ID, Path));
			var fileInfo = new FileInfo(Path);
			if (!File.Exists(Path))
			{
				engine.Logger.WriteInfo(String.Format("File '{0}' does not exist.", Path));
				if (ResultType == FileSearchVariableResultType.Exists)
				{
					Value = false.ToString();
				}
				else
				{
					Value = "0.0.0.0";
				}
			}
			else if (ResultType == FileSearchVariableResultType.Exists)
			{
				Value = true.ToString();
			}
			else
			{
				var versioninfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Path);
				Value = versioninfo.FileVersion;
			}

			return true;
		}
	}
}
