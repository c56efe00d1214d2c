using System;
using System.Security.Principal;

namespace NorlaVex.Helper
{
    /// <summary>
    /// Tells whether the process may read raw volumes.
    /// </summary>
    public static class Privileges
    {
        /// <summary>
        /// True on Windows for an elevated administrator or a backup operator, the groups that
        /// hold the backup and restore privileges by default; false on other systems.
        /// </summary>
        public static bool HasBackupAndRestorePrivileges
        {
            get
            {
                if (!OperatingSystem.IsWindows())
                {
                    return false;
                }
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator)
                    || principal.IsInRole(WindowsBuiltInRole.BackupOperator);
            }
        }
    }
}
