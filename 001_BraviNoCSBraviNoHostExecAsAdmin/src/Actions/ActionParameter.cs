/*
 * Builds and parses the command text 'ActionName=<name> Argument=<argument>' that Program
 * assembles from its arguments; parsing reverses FormattedCommand as long as the name holds no
 * space or '='.
 */
namespace BraviNo.CS.BraviNoHost.ExecAsAdmin.Actions
{
    public class ActionParameter
    {
        public string ActionName { get; private set; }
        public string ActionArgument { get; private set; }

        public ActionParameter(string name, string args)
        {
            ActionName = name;
            ActionArgument = args;
        }

        public string  FormattedCommand
        {
            get
            {
                return
                    string.Format("ActionName={0} Argument={1}", ActionName, ActionArgument);
            }
        }

        public static ActionParameter ParseFormattedCommand(string cmd)
        {
            // The prefix is dropped by its length alone and is never checked; with no space after
            // the name, IndexOf gives -1 and Substring throws.
            cmd = cmd.Substring("ActionName=".Length);
            // For 'ActionName=WinServiceAction Argument=stop BraviNoHost' the name is
            // 'WinServiceAction' and the argument is everything after the next '=', here 'stop
            // BraviNoHost'.
            string ActionName = cmd.Substring(0, cmd.IndexOf(" ", 1));
            string ActionArgument = cmd.Substring(cmd.IndexOf("=") + 1);
            return new ActionParameter(ActionName, ActionArgument);
        }
    }
}
