/*
 * Joins the command-line arguments into 'ActionName=... Argument=...' text, parses it, looks up
 * the matching action and runs it. Afterwards the window either waits for Enter or closes after a
 * three-second countdown, depending on the auto-close app setting.
 */
using System;
using System.Configuration;
using System.Threading;
using BraviNo.CS.BraviNoHost.ExecAsAdmin.Actions;

namespace BraviNo.CS.BraviNoHost.ExecAsAdmin
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                var parameter = Parse(args);
                Console.WriteLine("Name={0}, Arg={1}",parameter.ActionName,parameter.ActionArgument);
                var selector = new ActionSelector(parameter.ActionName, parameter.ActionArgument);
                var action = selector.GetAction();
                if (action == null)
                {
                    Console.WriteLine("No action to execute");
                    return;
                }
                action.Execute();
            }
            finally
            {
                // Runs even when no action matched. Any value other than exactly 'true', including
                // a missing key, waits for Enter so the output stays on screen.
                if (ConfigurationManager.AppSettings["auto-close"] != "true")
                {
                    Console.WriteLine("Press enter to close..");
                    Console.ReadLine();
                }
                else
                {
                    Console.Write("\n[autoclose = true] This window will automatically close in ");
                    for (int i = 3; i > 0; i--)
                    {
                        Thread.Sleep(1000);
                        Console.Write(i.ToString() + " ");
                    }
                }
            }
        }

        private static ActionParameter Parse(string[] args)
        {
            var strCmd = "";
            foreach (var arg in args)
            {
                // An argument containing a space is wrapped in quotes so that, once the joined
                // text is passed on as a process command line, it is read back as one argument.
                if (arg.Contains(" "))
                    strCmd += string.Format("\"{0}\"",arg) + " ";
                else
                    strCmd += arg + " ";
            }

            return ActionParameter.ParseFormattedCommand(strCmd.TrimEnd());
        }
    }
}
