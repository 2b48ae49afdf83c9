/*
 * Checks five independent sources for a pending reboot while the window is being built, each in
 * its own try/catch so a failure in one check does not stop the rest. The sources are the Windows
 * Update Agent flag, the Component Based Servicing registry key, the pending file rename list, a
 * mismatch between the active and configured computer names, and the SCCM client utilities WMI
 * method. Each check writes to its own text block: blue "Pending Reboot" when a reboot is found,
 * red "Exception" when the check throws, and no change otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Threading;
using SelmeTix.Installation.Windows.WUA;
using System.Management;
using System.Windows.Media;

namespace PridaRen
{
    public partial class MainWindow : Window
    {
        // SubKeys that trigger a reboot
        // HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending
        // HKLM\System\CurrentControlSet\Control\Session Manager\PendingFileRenameOperations

        private const string PendingReboot = "Pending Reboot";
        /// <summary>
        /// Shown in red in place of a result whenever a check throws.
        /// </summary>
        private const string ExceptionEncountered = "Exception";

        public MainWindow() {
            InitializeComponent();

            #region Windows Update Agent
            try {
                // The as cast yields null if the created object does not implement
                // ISystemInformation, and the null test then leaves the field unchanged instead of
                // throwing.
                ISystemInformation systemInformationWUA = SystemInformation.Create() as ISystemInformation;
                if (systemInformationWUA != null && systemInformationWUA.RebootRequired) {
                    m_txtWUA.Foreground = new SolidColorBrush(Colors.Blue);
                    m_txtWUA.Text = PendingReboot;
                }
            }
            catch (Exception) {
                m_txtWUA.Foreground = new SolidColorBrush(Colors.Red);
                m_txtWUA.Text = ExceptionEncountered;
            }
            #endregion

            #region Component Based Servicing
            try {
                // OpenSubKey returns null when the key is missing, so the next call throws and the
                // field shows Exception rather than no reboot.
                using (RegistryKey registryKeyCBS = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing")) {
                    // RebootPending is a subkey here, not a value; only its presence matters.
                    if (registryKeyCBS.GetSubKeyNames().Contains<string>("RebootPending")) {
                        m_txtComponentServicing.Foreground = new SolidColorBrush(Colors.Blue);
                        m_txtComponentServicing.Text = PendingReboot;
                    }
                }
            }
            catch (Exception) {
                m_txtComponentServicing.Foreground = new SolidColorBrush(Colors.Red);
                m_txtComponentServicing.Text = ExceptionEncountered;
            }
            #endregion

            #region File Rename
            try {
                using (RegistryKey registryKeyPFRO = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\Session Manager")) {
                    object pendingFileRenameValuesObject =
                        registryKeyPFRO.GetValue("PendingFileRenameOperations", null);
                    // This value is a multi-string, which GetValue returns as string[]; a missing
                    // value, a value of another type or an empty array all count as no pending
                    // rename.
                    if (null != pendingFileRenameValuesObject && pendingFileRenameValuesObject is string[] && (pendingFileRenameValuesObject as string[]).Length > 0) {
                        m_txtFileRename.Foreground = new SolidColorBrush(Colors.Blue);
                        m_txtFileRename.Text = PendingReboot;
                    }
                }
            }
            catch (Exception) {
                m_txtFileRename.Foreground = new SolidColorBrush(Colors.Red);
                m_txtFileRename.Text = ExceptionEncountered;
            }
            #endregion

            #region Computer Name
            try {
                string localComputerName;
                using (RegistryKey registryKeyLocalCN = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\ComputerName\ActiveComputerName")) {
                    // ActiveComputerName holds the name in use now, while
                    // ComputerName\ComputerName holds the name set to take effect after restart.
                    localComputerName = registryKeyLocalCN.GetValue("ComputerName", null) as string;
                }
                string remoteComputerName;
                using (RegistryKey registryKeyRemoteCN = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\ComputerName\ComputerName")) {
                    remoteComputerName = registryKeyRemoteCN.GetValue("ComputerName", null) as string;
                }
                // A rename waiting for a restart makes the two differ; for example, active "PC1"
                // and configured "PC2" give "Pending Reboot (PC2 != PC1)". If both are null, they
                // compare equal and nothing is flagged.
                if (localComputerName != remoteComputerName) {
                    m_txtComputerName.Foreground = new SolidColorBrush(Colors.Blue);
                    m_txtComputerName.Text = String.Format("{0} ({1} != {2})", PendingReboot, remoteComputerName, localComputerName);
                }
            }
            catch (Exception) {
                m_txtComputerName.Foreground = new SolidColorBrush(Colors.Red);
                m_txtComputerName.Text = ExceptionEncountered;
            }
            #endregion

            #region SCCM Client Utilities
            try {
                // Connects to the local SCCM client namespace; where that namespace is absent,
                // Connect throws and the outer catch marks both client fields red.
                ManagementScope scope = new ManagementScope(@"\\.\ROOT\ccm\ClientSDK");
                scope.Connect();
                ManagementClass managementClass = new ManagementClass(scope.Path.Path, "CCM_ClientUtilities", null);
                ManagementBaseObject managementBaseObject = managementClass.InvokeMethod("DetermineIfRebootPending", null, null);
                
                // Each output property is read in its own try, so a missing or null property only
                // affects its own field; unboxing null to bool throws.
                try {
                    if ((bool)managementBaseObject["RebootPending"]) {
                        m_txtClientUtilSoft.Foreground = new SolidColorBrush(Colors.Blue);
                        m_txtClientUtilSoft.Text = PendingReboot;
                    }
                } catch (Exception) {
                    m_txtClientUtilSoft.Foreground = new SolidColorBrush(Colors.Red);
                    m_txtClientUtilSoft.Text = ExceptionEncountered;
                }

                try {
                    if ((bool)managementBaseObject["IsHardRebootPending"]) {
                        m_txtClientUtilHard.Foreground = new SolidColorBrush(Colors.Blue);
                        m_txtClientUtilHard.Text = PendingReboot;
                    }
                } catch (Exception) {
                    m_txtClientUtilHard.Foreground = new SolidColorBrush(Colors.Red);
                    m_txtClientUtilHard.Text = ExceptionEncountered;
                }

            } catch (Exception) {
                // Reached when connecting or invoking fails, before either property is read, so
                // both fields report the exception.
                m_txtClientUtilSoft.Foreground = new SolidColorBrush(Colors.Red);
                m_txtClientUtilSoft.Text = ExceptionEncountered;

                m_txtClientUtilHard.Foreground = new SolidColorBrush(Colors.Red);
                m_txtClientUtilHard.Text = ExceptionEncountered;
            }
            #endregion
        }
    }
}
