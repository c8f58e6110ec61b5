/*
 * Pairs an action name with its argument text; ToString joins them with one space.
 */
namespace BraviNo.CS.BraviNoHost.ExecAsAdmin
{
    internal class ActionArgs
    {
        public string Name;
        public string CmdLineArgs;

        public override string ToString()
        {
            return Name + " " + CmdLineArgs;
        }
    }
}
