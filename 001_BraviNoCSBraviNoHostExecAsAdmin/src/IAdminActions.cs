/*
 * Common shape of each action: a name, its argument text, and Execute.
 */
namespace BraviNo.CS.BraviNoHost.ExecAsAdmin
{
    interface IAdminActions
    {
        string Name { get; set; }
        string CmdLineArgs { get; set; }
        void Execute();
    }

}
