/*
 * Parses installer command-line switches into settable options and renders those options back as a
 * command line, either as one string or as one token per element. Each switch may start with '/'
 * or '-', and the rendered form uses '-' with the same switch names TryParse reads. Passing
 * elevated to ToArray or ToString forces the -hive and -chain switches. An instance must therefore
 * hold a valid pipe name, for example one set by SetPipeNameToDefault, before it is rendered that
 * way.
 */
using System;
using System.Linq;
using System.Text;

namespace SelmeTix.Installation
{
    public class InstallerArguments
    {
        /// <summary>
        /// An underscore plus the current process ID, computed once per process; with ProductID 7
        /// and process ID 4321, SetPipeNameToDefault yields "7_4321".
        /// </summary>
        private static readonly string m_defaultPipeNameTail;

        #region Properties
        public InstallationType? InstallationType { get; set; }
        public string PackagePath { get; set; }
        public InstallationHive? DefaultHive { get; set; }
        public int ProductID { get; set; } = 1;
        public int InstallationLevel { get; set; } = 100;
        public string PipeName { get; set; }
        public bool IsSilent { get; set; }
        /// <summary>
        /// A pipe name must be non-blank, shorter than 256 characters and free of backslashes.
        /// </summary>
        public bool HasValidPipeName
        {
            get { return !String.IsNullOrWhiteSpace(this.PipeName) && this.PipeName.Length < 256 && !this.PipeName.Contains('\\'); }
        }
        public bool ForceShadow { get; set; }
        #endregion

        public InstallerArguments()
        {
        }

        static InstallerArguments()
        {
            using(System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess())
            {
                m_defaultPipeNameTail = "_" + p.Id;
            }
        }

        public void SetPipeNameToDefault()
        {
            PipeName = this.ProductID.ToString() + m_defaultPipeNameTail;
        }

        /// <summary>
        /// Every switch is followed by a space except -chain, which comes last, so the string may
        /// end in a space. With IsSilent set and every other property at its default, this gives
        /// "-silent -pid:1 -install -level:100 ".
        /// </summary>
        private string GetCommandLine(bool forceElevated)
        {
            StringBuilder sb = new StringBuilder();

            if (this.IsSilent)
            {
                sb.Append("-silent ");
            }

            sb.Append("-pid:");
            sb.Append(this.ProductID);
            sb.Append(' ');

            if (!String.IsNullOrWhiteSpace(this.PackagePath))
            {
                sb.Append("-pkg:");
                string pkg = this.PackagePath.Trim();
                // A path containing a space is wrapped in quotes so it stays one argument in the
                // joined string.
                if (this.PackagePath.Contains(' '))
                {
                    sb.Append('"');
                    sb.Append(pkg);
                    sb.Append('"');
                }
                else
                {
                    sb.Append(pkg);
                }
                sb.Append(' ');
            }

            // With no type chosen, the line requests an install.
            if (!this.InstallationType.HasValue)
            {
                sb.Append("-install ");
            }
            else
            {
                switch (this.InstallationType.Value)
                {
                    case SelmeTix.Installation.InstallationType.Install:
                        sb.Append("-install ");
                        break;
                    case SelmeTix.Installation.InstallationType.Repair:
                        sb.Append("-repair ");
                        break;
                    case SelmeTix.Installation.InstallationType.Uninstall:
                        sb.Append("-uninstall ");
                        break;
                    case SelmeTix.Installation.InstallationType.Modify:
                        sb.Append("-modify ");
                        break;
                    case SelmeTix.Installation.InstallationType.Upgrade:
                        sb.Append("-upgrade ");
                        break;
                    default:
                        throw new InvalidOperationException("Invalid installation type: " + this.InstallationType);
                }
            }

            // An elevated command line always names a hive: the configured one if set, otherwise
            // Machine when this process is already elevated and CurrentUser when it is not.
            if (forceElevated || this.DefaultHive.HasValue)
            {
                sb.Append("-hive:");
                if (this.DefaultHive.HasValue)
                {
                    sb.Append(this.DefaultHive.Value.ToString());
                }
                else
                {
                    sb.Append(InstallationUtil.IsElevated ? InstallationHive.Machine.ToString() : InstallationHive.CurrentUser.ToString());
                }
                sb.Append(' ');
            }

            sb.Append("-level:");
            sb.Append(this.InstallationLevel);
            sb.Append(' ');

            if (this.ForceShadow)
            {
                sb.Append("-shadow ");
            }

            // An elevated command line always includes -chain, so a missing or invalid PipeName
            // throws rather than being left out.
            if (forceElevated || !String.IsNullOrWhiteSpace(this.PipeName))
            {
                if (!this.HasValidPipeName)
                {
                    throw new InvalidOperationException("Invalid pipe name: " + this.PipeName);
                }
                sb.Append("-chain:");
                sb.Append(this.PipeName);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Emits the same switches in the same order as GetCommandLine, one per element; the
        /// package path needs no quotes because it is already a separate element.
        /// </summary>
        private string[] GetCommandLineAsArray(bool forceElevated)
        {
            var lst = new System.Collections.Generic.List<string>();

            if (this.IsSilent)
            {
                lst.Add("-silent");
            }

            lst.Add("-pid:" + this.ProductID);

            if (!String.IsNullOrWhiteSpace(this.PackagePath))
            {
                lst.Add("-pkg:" + this.PackagePath.Trim());
            }

            if (!this.InstallationType.HasValue)
            {
                lst.Add("-install");
            }
            else
            {
                switch (this.InstallationType.Value)
                {
                    case SelmeTix.Installation.InstallationType.Install:
                        lst.Add("-install");
                        break;
                    case SelmeTix.Installation.InstallationType.Repair:
                        lst.Add("-repair");
                        break;
                    case SelmeTix.Installation.InstallationType.Uninstall:
                        lst.Add("-uninstall");
                        break;
                    case SelmeTix.Installation.InstallationType.Modify:
                        lst.Add("-modify");
                        break;
                    case SelmeTix.Installation.InstallationType.Upgrade:
                        lst.Add("-upgrade");
                        break;
                    default:
                        throw new InvalidOperationException("Invalid installation type: " + this.InstallationType);
                }
            }

            if (forceElevated || this.DefaultHive.HasValue)
            {
                if (this.DefaultHive.HasValue)
                {
                    lst.Add("-hive:" + this.DefaultHive.Value.ToString());
                }
                else
                {
                    lst.Add("-hive:" + (InstallationUtil.IsElevated ? InstallationHive.Machine.ToString() : InstallationHive.CurrentUser.ToString()));
                }
            }

            lst.Add("-level:" + this.InstallationLevel);

            if (this.ForceShadow)
            {
                lst.Add("-shadow");
            }

            if (forceElevated || !String.IsNullOrWhiteSpace(this.PipeName))
            {
                if (!this.HasValidPipeName)
                {
                    throw new InvalidOperationException("Invalid pipe name: " + this.PipeName);
                }
                lst.Add("-chain:" + this.PipeName);
            }

            return lst.ToArray();
        }

        public static bool TryParse(out InstallerArguments parsedArgs, Action<string> output = null)
        {
            // GetCommandLineArgs includes the executable path as its first element, which is skipped.
            return TryParse(Environment.GetCommandLineArgs().Skip(1).ToArray(), out parsedArgs, output);
        }

        /// <summary>
        /// Parses every argument even after an error, so output can report each problem, and
        /// returns false if any argument was unknown or invalid. parsedArgs is always a new
        /// instance holding whatever was parsed, and a later switch overrides an earlier one of the
        /// same kind. Unknown switches and an empty -chain value count as errors but produce no
        /// message.
        /// </summary>
        public static bool TryParse(string[] args, out InstallerArguments parsedArgs, Action<string> output = null)
        {
            bool hasError = false;

            parsedArgs = new InstallerArguments();
            foreach(string arg in args)
            {
                try
                {
                    if (arg == "/silent" || arg == "-silent")
                    {
                        parsedArgs.IsSilent = true;
                    }
                    else if (arg.StartsWith("/pid:") || arg.StartsWith("-pid:"))
                    {
                        // "/pid:" and "-pid:" have the same length, so one Substring serves both
                        // prefixes. A non-numeric ID makes Int32.Parse throw, and the catch below
                        // reports it.
                        parsedArgs.ProductID = Int32.Parse(arg.Substring("/pid:".Length));
                    }
                    else if (arg.StartsWith("/pkg:") || arg.StartsWith("-pkg:"))
                    {
                        parsedArgs.PackagePath = arg.Substring("/pkg:".Length);
                    }
                    else if (arg == "/install" || arg == "-install")
                    {
                        parsedArgs.InstallationType = SelmeTix.Installation.InstallationType.Install;
                    }
                    else if (arg == "/uninstall" || arg == "-uninstall")
                    {
                        parsedArgs.InstallationType = SelmeTix.Installation.InstallationType.Uninstall;
                    }
                    else if (arg == "/repair" || arg == "-repair")
                    {
                        parsedArgs.InstallationType = SelmeTix.Installation.InstallationType.Repair;
                    }
                    else if (arg == "/upgrade" || arg == "-upgrade")
                    {
                        parsedArgs.InstallationType = SelmeTix.Installation.InstallationType.Upgrade;
                    }
                    else if (arg == "/modify" || arg == "-modify")
                    {
                        parsedArgs.InstallationType = SelmeTix.Installation.InstallationType.Modify;
                    }
                    else if (arg.StartsWith("/hive:") || arg.StartsWith("-hive:"))
                    {
                        // Hive names are matched case-insensitively, so the "Machine" and
                        // "CurrentUser" written by GetCommandLine are accepted.
                        string hive = arg.Substring("/hive:".Length);
                        if (hive.Equals("machine", StringComparison.OrdinalIgnoreCase))
                        {
                            parsedArgs.DefaultHive = InstallationHive.Machine;
                        }
                        else if (hive.Equals("currentuser", StringComparison.OrdinalIgnoreCase))
                        {
                            parsedArgs.DefaultHive = InstallationHive.CurrentUser;
                        }
                        else
                        {
                            hasError = true;
                            output?.Invoke("Invalid hive: " + hive);
                        }
                    }
                    else if (arg.StartsWith("/level:") || arg.StartsWith("-level:"))
                    {
                        // A level of 0 is accepted; a negative or non-numeric level is an error
                        // and keeps the previous value, which is 100 unless set earlier.
                        string sLevel = arg.Substring("/level:".Length);
                        if (!Int32.TryParse(sLevel, out int level))
                        {
                            hasError = true;
                            output?.Invoke("Invalid installation level: " + sLevel);
                        }
                        else if (level < 0)
                        {
                            hasError = true;
                            output?.Invoke("The installation level must be >= 0.");
                        }
                        else
                        {
                            parsedArgs.InstallationLevel = level;
                        }
                    }
                    else if (arg.StartsWith("/chain:") || arg.StartsWith("-chain:"))
                    {
                        parsedArgs.PipeName = arg.Substring("/chain:".Length);
                        if (String.IsNullOrWhiteSpace(parsedArgs.PipeName))
                        {
                            hasError = true;
                        }
                    }
                    else if (arg == "/shadow" || arg == "-shadow")
                    {
                        parsedArgs.ForceShadow = true;
                    }
                    else
                    {
                        hasError = true;
                    }
                }
                catch(Exception ex)
                {
                    // Any exception while handling one argument marks the parse as failed and
                    // sends its text to output, and parsing then moves on to the next argument.
                    hasError = true;
                    output?.Invoke(ex.ToString());
                }
            }

            return !hasError;
        }

        public string[] ToArray(bool elevated)
        {
            return this.GetCommandLineAsArray(elevated);
        }

        public string[] ToArray()
        {
            return this.GetCommandLineAsArray(false);
        }

        public string ToString(bool elevated)
        {
            return this.GetCommandLine(elevated);
        }

        public override string ToString()
        {
            return this.GetCommandLine(false);
        }
    }   
}
