/*
 * Registry value action that stores a command line pointing at an installed executable, optionally
 * followed by arguments. The constructor fixes only where and in what kind the value is stored.
 * Execute looks up the executable, checks that the file exists, builds the string and stores it in
 * the inherited value field. It then lets SetRegistryKeyValueAction.Execute write that value. When
 * no usable executable is found, nothing is written and InstallRejected is returned.
 */
using SelmeTix.Installation.Windows;
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SelmeTix.Installation.Actions.Windows
{
    public class UninstallPathRegistryKeyValue : SetRegistryKeyValueAction
    {
        string m_args;

        public
        UninstallPathRegistryKeyValue( RegistryHive hive, string keyPath, string valueName, RegistryValueKind valueKind, string arguments )
        : base( hive, keyPath, valueName, "", valueKind )
        {
            this.m_args = arguments;
            // Only the three string kinds are allowed, because Execute stores a string or, for
            // MultiString, a one-element array; DWord, for instance, throws ArgumentException here
            // instead of failing later in SetValue.
            switch( valueKind )
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                case RegistryValueKind.MultiString:
                break;
                default:
                throw new ArgumentException( "valueKind must be a string type.", nameof( valueKind ) );
            }
        }

        /// <summary>
        /// A registry entry counts only when its state is Installed, it names a primary executable
        /// and that file exists; Partial or None fail even when the file is present.
        /// </summary>
        static
        bool IsValidInstallationPath( ProductRegistryInstallationInfo installationInfo )
        {
            if( installationInfo.ProductInfo.State != ProductRegistryInstallationState.Installed || installationInfo.ProductInfo.PrimaryExeStartInfo == null || !File.Exists( installationInfo.ProductInfo.PrimaryExeStartInfo.FileName ) )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This overload checks only that a primary executable is set and that its file exists; no
        /// installation state is consulted.
        /// </summary>
        static
        bool IsValidInstallationPath( ProductInstallationRegistry registry )
        {
            if( registry.PrimaryExecutable == null || !File.Exists( registry.PrimaryExecutable.FileName ) )
            {
                return false;
            }
            return true;
        }

        public override
        IInstallationActionResult Execute( InstallationContext context )
        {
            string new_path;

            // With ProductID 0 the path comes from the context's product registry; any other ID
            // reads the entry of product 0 from the Machine hive instead.
            if( context.Engine.ProductID == 0 )
            {
                if( !IsValidInstallationPath( context.ProductRegistry ) )
                {
                    context.Engine.Logger.WriteError( "The I-Novae Installer could not be located on the system." );
                    return new ActionFinishedNoValidation( MSIErrorCodes.InstallRejected );
                }
                new_path = context.ProductRegistry.PrimaryExecutable.FileName;
            }
            else
            {
                // The registry object is built for the engine's current hive, but the lookup below
                // asks for the Machine hive explicitly.
                var reg = new WindowsInstallationRegistry( context.Engine.Hive );
                var productinfo = reg.GetProductInstallationInfo( 0, InstallationHive.Machine );
                if( !IsValidInstallationPath( productinfo ) )
                {
                    context.Engine.Logger.WriteError( "The I-Novae Installer could not be located on the system." );
                    return new ActionFinishedNoValidation( MSIErrorCodes.InstallRejected );
                }
                new_path = productinfo.ProductInfo.PrimaryExeStartInfo.FileName;
            }

            // Arguments follow a single space and the path is not quoted; e.g. C:\Tools\setup.exe
            // with "/uninstall 7" gives C:\Tools\setup.exe /uninstall 7, while null, empty or
            // whitespace-only arguments leave the bare path.
            if( !string.IsNullOrWhiteSpace( m_args ) )
            {
                new_path = new_path + " " + m_args;
            }

            // The value is filled in at execution time because the path is only known after the
            // tool is installed. A multi-string value holds it as its only string.
            this.m_value = this.m_valueKind == RegistryValueKind.MultiString ? (object)new string[] { new_path } : new_path;

            // The base writes the value just set, with its hive and exception handling mapping
            // failures as it does there.
            return base.Execute( context );
        }
    }
}
