/*
 * Maps an action name to a new action that holds the given argument text, or to null when no name
 * matches.
 */
using BraviNo.CS.BraviNoHost.ExecAsAdmin.Actions;

namespace BraviNo.CS.BraviNoHost.ExecAsAdmin
{
    internal class ActionSelector
    {
        private string _args;
        private string _actionName;

        public ActionSelector(string actionName, string args)
        {
            _args = args;
            _actionName = actionName;
        }

        public IAdminActions GetAction()
        {
            // Each name is read from a throwaway instance, so it is defined only in that action's
            // constructor; matching is exact and case-sensitive.
            if (_actionName == new NetShActions("").Name)
                return new NetShActions(_args);
            if (_actionName == new WinServiceAction("").Name)
                return new WinServiceAction(_args);
            return null;
        }
    }
}
