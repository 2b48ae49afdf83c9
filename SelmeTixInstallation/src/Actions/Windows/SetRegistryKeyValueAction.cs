/*
 * Writes one named value into an existing registry key under a chosen hive and, on Undo, deletes
 * that value again. Execute and Undo both resolve the hive through
 * CreateRegistryKeyAction.TryGetHive and log what they do. An unknown hive becomes InvalidData and
 * any registry exception becomes TransformFailure, each wrapped in ActionFinishedNoValidation. The
 * value and its kind are protected and Execute is virtual, so a subclass can compute the value at
 * run time and then call this Execute.
 */
using SelmeTix.Installation.Actions;
using Microsoft.Win32;
using System;

namespace SelmeTix.Installation.Actions.Windows
{
    public
    class SetRegistryKeyValueAction : IInstallationAction
    {
        /// <summary>
        /// Hive, key path and value name are fixed at construction; the key path is relative to the
        /// hive's root key.
        /// </summary>
        RegistryHive m_hive;
        string m_keyPath;
        string m_valueName;
        protected object m_value;
        protected RegistryValueKind m_valueKind;

        /// <summary>
        /// The same constant for every instance, whatever hive, key or value it targets.
        /// </summary>
        public ushort ActionID
        {
            get
            {
                return 0x7D1;
            }
        }

        public bool RequiresElevation
        {
            get
            {
                // Only CurrentUser and ClassesRoot are written without elevation; LocalMachine or
                // Users, for example, gives true.
                return this.m_hive != RegistryHive.CurrentUser && this.m_hive != RegistryHive.ClassesRoot;
            }
        }

        public bool FlushValidators
        {
            get
            {
                return false;
            }
        }

        public
        SetRegistryKeyValueAction( RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind valueKind )
        {
            this.m_hive = hive;
            this.m_keyPath = keyPath;
            this.m_valueName = valueName;
            this.m_value = value;
            this.m_valueKind = valueKind;
        }

        public
        virtual IInstallationActionResult Execute( InstallationContext context )
        {
            context.Engine.Logger.WriteInfo( string.Format( "Creating registry key/value pair '{0} = {1}' ({2}) for key '{3}\\{4}'.", this.m_valueName, this.m_value, this.m_valueKind, this.m_hive, this.m_keyPath ) );

            RegistryKey hive;
            // Stops before touching the registry when TryGetHive cannot supply a key for the
            // configured hive.
            if( !CreateRegistryKeyAction.TryGetHive( this.m_hive, out hive ) )
            {
                context.Engine.Logger.WriteError( string.Format( "Failed to retrieve registry hive for '{0}'.", this.m_hive ) );
                return new ActionFinishedNoValidation( MSIErrorCodes.InvalidData );
            }

            try
            {
                // The key is opened writable and is never created here; OpenSubKey gives null for
                // a missing key, so SetValue then throws and the catch reports TransformFailure.
                using( var key = hive.OpenSubKey( this.m_keyPath, true ) )
                {
                    // SetValue with an explicit kind throws when the object does not fit that
                    // kind, e.g. a string for DWord; that case also ends in the catch.
                    key.SetValue( this.m_valueName, this.m_value, this.m_valueKind );
                }
            }
            catch( Exception ex )
            {
                context.Engine.Logger.WriteError( ex.ToString() );
                return new ActionFinishedNoValidation( MSIErrorCodes.TransformFailure );
            }

            return new ActionFinishedNoValidation( MSIErrorCodes.Success );
        }

        public
        IInstallationActionResult Undo( InstallationContext context )
        {
            context.Engine.Logger.WriteInfo( string.Format( "Deleting registry value '{0}' for key '{1}\\{2}'", this.m_valueName, this.m_hive, this.m_keyPath ) );

            RegistryKey hive;
            if( !CreateRegistryKeyAction.TryGetHive( this.m_hive, out hive ) )
            {
                context.Engine.Logger.WriteError( string.Format( "Failed to retrieve registry hive for '{0}'.", this.m_hive ) );
                return new ActionFinishedNoValidation( MSIErrorCodes.InvalidData );
            }

            try
            {
                // A missing key leaves nothing to remove, so Undo still reports Success.
                using( var key = hive.OpenSubKey( this.m_keyPath, true ) )
                {
                    if( key != null )
                    {
                        // With throwOnMissingValue false, an already absent value is not an error,
                        // so calling Undo again after the value is gone still succeeds; only the
                        // value is removed and the key stays.
                        key.DeleteValue( this.m_valueName, false );
                    }
                }
            }
            catch( Exception ex )
            {
                context.Engine.Logger.WriteError( ex.ToString() );
                return new ActionFinishedNoValidation( MSIErrorCodes.TransformFailure );
            }

            return new ActionFinishedNoValidation( MSIErrorCodes.Success );
        }

        public
        long GetEstimatedSizeOnDisk( IInstallationEngine engine )
        {
            // Registry values add nothing to the disk-size estimate.
            return 0;
        }

        public
        long GetProgressMaximum( IInstallationEngine engine )
        {
            // The whole write counts as a single progress unit.
            return 1;
        }

        public
        string[] GetDirectories()
        {
            // No directories are touched by this action.
            return new string[ 0 ];
        }
    }
}
