/*
 * Builds a package from a manifest named on the command line. Arguments after the first two are
 * read as Name=Value definitions, and the manifest is loaded with them. Manifest errors are
 * reported before anything is written. The deployment is then built into a newly created output
 * file, which is deleted again if the build fails. The exit code is 0 on success, 1 on manifest,
 * build or unexpected errors, and 2 on bad usage.
 */
using SelmeTix.Installation.Manifest;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SelmeTix.Examples.BuildPackage
{
    /// <summary>
    /// Builds a package file from a manifest: BuildPackage.exe &lt;manifest.xml&gt; &lt;out.ind&gt; [Name=Value ...].
    /// Each Name=Value is a preprocessor definition the manifest reads as @(Name).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var definitions = new List<KeyValuePair<string, string>>();
            // Parsing starts at index 2 because args[0] and args[1] are the manifest and output
            // paths.
            for (int i = 2; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                // A result of -1 means there is no '='. A result of 0 means the name is empty, as
                // in "=x". Either case empties args so that the check below prints the usage text.
                if (eq <= 0)
                {
                    args = new string[0];
                    break;
                }
                // The split is at the first '=', so "A=b=c" gives name A and value "b=c", and "A="
                // gives an empty value.
                definitions.Add(new KeyValuePair<string, string>(args[i].Substring(0, eq), args[i].Substring(eq + 1)));
            }
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: BuildPackage.exe <manifest.xml> <out.ind> [Name=Value ...]");
                return 2;
            }

            try
            {
                IPlatformManifest manifest = InstallationManifest.Load(new[] { args[0] }, new ManifestOptions { PreprocessorDefinitions = definitions.ToArray() });
                if (manifest.ManifestErrors.Count > 0)
                {
                    foreach (ManifestError error in manifest.ManifestErrors)
                    {
                        // An error whose node is null or not an element is labelled "manifest".
                        Console.Error.WriteLine("{0}: {1}", (error.Node as XElement)?.Name.LocalName ?? "manifest", error.Message);
                    }
                    return 1;
                }

                BuildState state;
                using (FileStream dest = File.Create(args[1]))
                {
                    // The stream is closed at the end of this block, before the delete below, so
                    // the delete is not blocked by an open handle.
                    state = manifest.BuildDeployment(dest);
                }
                if (!state.Succeeded)
                {
                    // File.Create already made the output, so a failed build would otherwise leave
                    // a partial file behind.
                    File.Delete(args[1]);
                    foreach (BuildError error in state.Errors)
                    {
                        Console.Error.WriteLine(error.Message);
                    }
                    return 1;
                }
                Console.WriteLine("Built {0} ({1} {2}) with {3} file(s).", args[1], manifest.Product.Info.DisplayName,
                    manifest.Product.Info.Version, state.UniqueFiles.Length);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
