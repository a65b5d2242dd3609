/*
 * Demo console commands: one reports an error message through the response delegate with a false
 * flag, and the other throws to show how a failing command surfaces.
 */
using UnityEngine;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory
{
	public class UniTerminalShowcaseCommands : MonoBehaviour
	{
		[ConsoleCommand("error", "Prints an error")]
		private static void ErrorCommand(CommandResponseDelegate r)
		{
			r("This is an command error.", false);
		}

		[ConsoleCommand("exception", "Throws an exception")]
		private static void ExceptionCommand()
		{
			throw new System.InvalidOperationException("THIS COMMAND IS INVALID");
		}
	}
}
