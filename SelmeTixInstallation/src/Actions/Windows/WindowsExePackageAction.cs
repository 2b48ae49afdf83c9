/*
 * Runs a packaged executable as a chained installer that reports progress through a named shared
 * section and event handled by MmioChainer. ExecuteNetFX unpacks the package's file from the file
 * table to a temporary file and starts it with the install command plus /pipe and /chainingpackage
 * arguments. It forwards progress, maps the chainer's HRESULT to an MSIErrorCodes value and
 * deletes the temporary file. UndoNetFX follows the same launch and wait sequence for a command
 * and arguments given by the caller, without unpacking. All package settings pass through the
 * constructor to ExePackageAction.
 */
using SelmeTix.Installation.Manifest;
using SelmeTix.Installation.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace SelmeTix.Installation.Actions.Windows
{
    public
    class WindowsExePackageAction : ExePackageAction
    {
        public
        WindowsExePackageAction( string id, int fileTableHashCode, ExePackageProtocol protocol, bool permanent, bool runElevated, string installCondition, string detectCondition, string installCommand, string uninstallCommand, string repairCommand, string displayName, bool vital, int[] successReturnCodes )
        : base( id, fileTableHashCode, protocol, permanent, runElevated, installCondition, detectCondition, installCommand, uninstallCommand, repairCommand, displayName, vital, successReturnCodes )
        {
        }

        protected
        IInstallationActionResult ExecuteNetFX( IInstallationEngine engine, UpdateOverallProgressDelegate progress )
        {
            string tempfile;
            try
            {
                // UnpackExecutable supplies the temporary path; a false return or an exception
                // leaves the method before the try/finally below, so cleanup applies only after a
                // successful unpack.
                if( !this.UnpackExecutable( engine, progress, out tempfile ) )
                {
                    engine.Logger.WriteError( string.Format( "Failed to unpack file for ExePackage '{0}'.", this.ID ) );
                    return new ActionFinishedNoValidation( MSIErrorCodes.Failure );
                }
            }
            catch( Exception ex )
            {
                // An exception is reported as a file-table lookup problem with the hash in hex:
                // 255 logs 0xFF and -1 logs 0xFFFFFFFF.
                engine.Logger.WriteError( string.Format( "Failed to retrieve file table entry for file hash 0x{0}.",
                    this.FileTableHashCode.ToString( "X" ) ) );
                engine.Logger.WriteError( ex.ToString() );
                return new ActionFinishedNoValidation( MSIErrorCodes.InvalidTable );
            }

            try
            {
                using( var mmio = new MmioChainer() )
                {
                    // Random.Next is never negative, so the cast keeps the number; e.g. 48213
                    // gives section 48213_Section and event 48213_Event.
                    var extension = ((uint)new Random().Next()).ToString();
                    var sectionName = string.Format( "{0}_Section", extension );
                    var eventName = string.Format( "{0}_Event", extension );

                    // The chainer must be ready before the process starts, since the child
                    // receives the section name on its command line.
                    if( !mmio.Initialize( sectionName, eventName ) )
                    {
                        engine.Logger.WriteError( string.Format( "Failed to initialize MMIO chainer with section '{0}' and event '{1}'.", sectionName, eventName ) );
                        return new ActionFinishedNoValidation( MSIErrorCodes.Failure );
                    }

                    using( var proc = new Process() )
                    {
                        proc.StartInfo.FileName = tempfile;
                        proc.StartInfo.UseShellExecute = false;

                        // A null install command becomes empty before the chainer switches are
                        // appended; e.g. /q with section 7_Section gives: /q /pipe 7_Section
                        // /chainingpackage "<location of this program's entry assembly>".
                        proc.StartInfo.Arguments = this.InstallCommand ?? "";
                        proc.StartInfo.Arguments += string.Format( " /pipe {0} /chainingpackage \"{1}\"", sectionName, Assembly.GetEntryAssembly().Location );

                        try
                        {
                            // Exceptions thrown while starting are handled by the catch below and
                            // also give Failure.
                            if( !proc.Start() )
                            {
                                engine.Logger.WriteError( string.Format( "Failed to start process for ExePackage '{0}'.", this.ID ) );
                                return new ActionFinishedNoValidation( MSIErrorCodes.Failure );
                            }

                            // Run receives the progress callback: a fraction such as 0.25 becomes
                            // 250 of 1000 for the overall progress delegate, and a null delegate
                            // means no reports.
                            HRESULT result = new HRESULT( (int)mmio.Run( proc, ( float pkgProgress ) =>
                            {
                                progress?.Invoke( (long)(pkgProgress * 1000), 1000 );
                            }, null ) );

                            // Waiting lets ExitCode be read for the log line; the outcome below
                            // depends only on the chainer's result, not on ExitCode.
                            proc.WaitForExit();

                            engine.Logger.WriteInfo( string.Format( "Process for ExePackage '{0}' exited with code {1} and HRESULT 0x{2}.", this.ID, proc.ExitCode, result.ToString( "X" ) ) );

                            // A zero result is plain success.
                            if( result.Value == 0 )
                            {
                                return new ActionFinishedNoValidation( MSIErrorCodes.Success );
                            }
                            else if( result.Value == (int)MSIErrorCodes.SuccessRebootRequired ||
                                     result.IsError && result.Facility == HRESULT.FacilityCode.FACILITY_WIN32 && result.ErrorCode == (uint)MSIErrorCodes.SuccessRebootRequired )
                            {
                                // 3010 counts as SuccessRebootRequired either as a raw value or
                                // wrapped as a Win32-facility failure HRESULT, e.g. 0x80070BC2.
                                return new ActionFinishedNoValidation( MSIErrorCodes.SuccessRebootRequired );
                            }
                            else if( result.Value == (int)MSIErrorCodes.SuccessRebootInitiated ||
                                     result.IsError && result.Facility == HRESULT.FacilityCode.FACILITY_WIN32 && result.ErrorCode == (uint)MSIErrorCodes.SuccessRebootInitiated )
                            {
                                // The same two forms of 1641, such as 0x80070669, give
                                // SuccessRebootInitiated.
                                return new ActionFinishedNoValidation( MSIErrorCodes.SuccessRebootInitiated );
                            }
                            // Any other result is Failure only for a vital package whose result is
                            // not Succeeded; a non-vital package reports Success whatever the
                            // result.
                            return new ActionFinishedNoValidation( this.Vital && !result.Succeeded ? MSIErrorCodes.Failure : MSIErrorCodes.Success );
                        }
                        catch( Exception ex )
                        {
                            // Exceptions from starting, running or waiting are logged and become
                            // Failure.
                            engine.Logger.WriteError( string.Format( "Failed to start process for ExePackage '{0}'.", this.ID ) );
                            engine.Logger.WriteError( ex.ToString() );
                            return new ActionFinishedNoValidation( MSIErrorCodes.Failure );
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit after unpacking, including a failed chainer setup or start;
                // if deletion throws, the temporary file is left in place.
                try
                {
                    File.Delete( tempfile );
                }
                catch( Exception )
                {
                    // we don't care about this error...
                }
            }
        }

        /// <summary>
        /// Uninstall counterpart: runs cmd with args through the shell under fresh chainer names
        /// and returns Failure only for a vital package whose run was not fully clean.
        /// </summary>
        protected
        IInstallationActionResult UndoNetFX( IInstallationEngine engine, UpdateOverallProgressDelegate progress, string cmd, string args )
        {
            using( var mmio = new MmioChainer() )
            {
                var extension = ((uint)new Random().Next()).ToString();
                var sectionName = string.Format( "{0}_Section", extension );
                var eventName = string.Format( "{0}_Event", extension );

                if( !mmio.Initialize( sectionName, eventName ) )
                {
                    engine.Logger.WriteError( string.Format( "Failed to initialize MMIO chainer with section '{0}' and event '{1}'.", sectionName, eventName ) );
                   return new ActionFinishedNoValidation( MSIErrorCodes.Failure );
                }

                using( var proc = new Process() )
                {
                    // The command is launched as given; nothing is unpacked or deleted here, and
                    // UseShellExecute is true, unlike the install path.
                    proc.StartInfo.FileName = cmd;
                    proc.StartInfo.UseShellExecute = true;

                    proc.StartInfo.Arguments = args;
                    proc.StartInfo.Arguments += string.Format( " /pipe {0} /chainingpackage \"{1}\"", sectionName, Assembly.GetEntryAssembly().Location );

                    try
                    {
                        if( !proc.Start() )
                        {
                            engine.Logger.WriteError( string.Format( "Failed to start process for ExePackage '{0}' during uninstallation.", this.ID ) );
                            return new ActionFinishedNoValidation( MSIErrorCodes.Failure );
                        }

                        var result = mmio.Run( proc, ( float pkgProgress ) =>
                        {
                            progress?.Invoke( (long)(pkgProgress * 1000), 1000 );
                        }, null );

                        proc.WaitForExit();

                        engine.Logger.WriteInfo( string.Format( "Process for ExePackage '{0}' exited with code {1} and HRESULT 0x{2}.", this.ID, proc.ExitCode, result.ToString( "X" ) ) );

                        // Success here needs both exit code 0 and chainer result 0; reboot codes
                        // get no special case, so exit code 3010 on a vital package gives Failure.
                        return new ActionFinishedNoValidation( this.Vital && !( proc.ExitCode == 0 && result == 0 ) ? MSIErrorCodes.Failure : MSIErrorCodes.Success );
                    }
                    catch( Exception ex )
                    {
                        engine.Logger.WriteError( string.Format( "Failed to start process for ExePackage '{0}'.", this.ID ) );
                        engine.Logger.WriteError( ex.ToString() );
                        return new ActionFinishedNoValidation( MSIErrorCodes.Failure );
                    }
                }
            }
        }
    }
}
