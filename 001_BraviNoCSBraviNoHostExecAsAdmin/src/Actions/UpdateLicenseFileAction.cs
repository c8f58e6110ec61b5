/*
 * Carries a name and argument text through settable IAdminActions properties, which no constructor
 * assigns.
 */
using BraviNo.FS.BraviNoHost.Common;

namespace BraviNo.CS.BraviNoHost.ExecAsAdmin.Actions
{
    internal class UpdateLicenseFileAction : IAdminActions
    {
        public string Name { get; set; }

        public string CmdLineArgs { get; set; }

        public void Execute()
        {
        }
    }
}
