using SelmeTix.Installation;
using SelmeTix.Installation.Windows;
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SelmeTix.Install
{
	/// <summary>
	/// The installer's start. It installs, repairs, upgrades or uninstalls one product from its
	/// package, elevating through ElevatedInstallationServer when the engine needs it; started with
	/// -chain:&lt;pipe&gt; it is that elevated child. The exit code is an MSIErrorCodes value.
	/// </summary>
	public static class Program
	{
		private const string Usage = "Usage: SelmeTixInstall.exe [-pid:<product>] [-pkg:<package>] [-install|-repair|-upgrade|-uninstall|-modify] " +
			"[-hive:Machine|CurrentUser] [-level:<n>] [-silent] [-shadow] [-chain:<pipe>]";

		public static int Main()
		{
			InstallerArguments arguments;
			if (!InstallerArguments.TryParse(out arguments, Console.Error.WriteLine))
			{
				Console.Error.WriteLine(Usage);
				return (int)MSIErrorCodes.InvalidCommandLine;
			}

			MSIErrorCodes rc = MSIErrorCodes.Success;
			if (arguments.PipeName != null)
			{
				// The elevated child: the server sends the engine's settings and receives its
				// progress and log over the pipe.
				using (ElevatedInstallationClient client = ElevatedInstallationClient.Create(arguments.PipeName, ref rc,
					(ILogger pipeLogger, ref MSIErrorCodes code, out IInstallationEngine created) => CreateEngine(arguments, pipeLogger, ref code, out created)))
				{
					return (int)(client == null ? rc : client.RunInstallation());
				}
			}

			IInstallationEngine engine;
			if (!CreateEngine(arguments, new ConsoleLogger(), ref rc, out engine))
			{
				return (int)rc;
			}
			using (engine as IDisposable)
			{
				ProductInstallationInfo registration = engine.OpenInstallationRegistry().GetProductInstallationInfo(arguments.ProductID).ProductInfo;
				arguments.InstallationType = InstallationEngine.GetFinalInstallationType(
					GetRecommendedInstallationType(registration, engine.ProductInfo.Version), arguments.InstallationType);
				engine.InstallationType = arguments.InstallationType.Value;
				engine.InstallationLevel = arguments.InstallationLevel;
				if (arguments.DefaultHive.HasValue)
				{
					engine.Hive = arguments.DefaultHive.Value;
				}
				engine.SetDefaultHiveDirectories();

				if (engine.RequiresElevation && !InstallationUtil.IsElevated)
				{
					arguments.SetPipeNameToDefault();
					var server = new ElevatedInstallationServer(Assembly.GetEntryAssembly().Location, engine, arguments.PipeName, arguments.ToString(true));
					PrintProgress(server);
					return (int)server.RunInstallation(CancellationToken.None);
				}
				PrintProgress(engine);
				return (int)engine.RunInstallation(CancellationToken.None);
			}
		}

		/// <summary>
		/// Opens the package given with -pkg:, or else the product's own in its package cache.
		/// </summary>
		private static bool CreateEngine(InstallerArguments arguments, ILogger logger, ref MSIErrorCodes errCode, out IInstallationEngine engine)
		{
			engine = null;
			if (arguments.PackagePath == null)
			{
				arguments.PackagePath = GetPackageInCache(arguments.ProductID, arguments.DefaultHive ?? InstallationHive.CurrentUser);
				if (arguments.PackagePath == null)
				{
					logger.WriteError(String.Format("No package given and none cached for product {0}.", arguments.ProductID));
					errCode = MSIErrorCodes.UnknownProduct;
					return false;
				}
			}
			if (!InstallationEngine.Create(arguments.ProductID, arguments.PackagePath, logger, out engine))
			{
				errCode = MSIErrorCodes.PackageOpenFailed;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The cached package of the installed version, or the latest one cached; null when there is none.
		/// </summary>
		private static string GetPackageInCache(int productID, InstallationHive hive)
		{
			ProductRegistryInstallationInfo registration = new WindowsInstallationRegistry(hive).GetProductInstallationInfo(productID);
			using (ProductInstallationRegistry product = new WindowsInstallationRegistry(registration.Hive).OpenProductRegistry(productID, FileAccess.Read))
			{
				Version version = registration.ProductInfo.Version ?? product?.GetLatestPackageInCache();
				return version == null || !product.HasPackageInCache(version) ? null : product.GetPathToPackageInCache(version);
			}
		}

		/// <summary>
		/// Not installed: Install; installed at the package's version, or left partial: Repair;
		/// installed at an older version: Upgrade; at a newer one: Install, which the engine turns down.
		/// </summary>
		private static InstallationType GetRecommendedInstallationType(ProductInstallationInfo registration, Version packageVersion)
		{
			if (registration.State == ProductRegistryInstallationState.None)
			{
				return InstallationType.Install;
			}
			if (registration.State == ProductRegistryInstallationState.Partial || registration.Version == packageVersion)
			{
				return InstallationType.Repair;
			}
			return registration.Version < packageVersion ? InstallationType.Upgrade : InstallationType.Install;
		}

		private static void PrintProgress(IInstallationEngineEvents events)
		{
			int percent = -1;
			events.InstallationOperationBegin += (type, max) => Console.WriteLine("{0} started.", type);
			events.BeginDependencyInstallationOperation += (id, name, current, max) => Console.WriteLine("Dependency '{0}'...", name);
			events.BeginFeatureInstallationOperation += (id, name, current, max) => Console.WriteLine("Feature '{0}'...", name);
			events.BeginFeatureRollback += (id, name, current, max) => Console.WriteLine("Rolling back feature '{0}'...", name);
			events.UpdateOverallProgress += (current, max) =>
			{
				int now = max > 0 ? (int)(current * 100 / max) : 0;
				if (now / 10 != percent / 10)
				{
					Console.WriteLine("{0}%", now);
				}
				percent = now;
			};
			events.InstallationOperationCompleted += (type, code) => Console.WriteLine("{0} completed: {1}.", type, code);
		}
	}
}
