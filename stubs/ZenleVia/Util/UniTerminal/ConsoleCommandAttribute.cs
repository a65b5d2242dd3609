// Stand-in for ZenleVia.Util.UniTerminal's command declarations (maker's console library): [ConsoleCommand], CommandFlags, CommandResponseDelegate.
using System;

namespace ZenleVia.Util.UniTerminal
{
    /// <summary>Answer of a command: the message and whether the command succeeded.</summary>
    public delegate void CommandResponseDelegate(string message, bool success);

    [Flags]
    public enum CommandFlags
    {
        None = 0,
        ServerOnly = 1,
    }

    /// <summary>
    /// Marks a static or instance method as a console command. AutoCompleteProvider names a method of the
    /// same type taking the argument index (int) and returning IEnumerable&lt;string&gt;.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ConsoleCommandAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }
        public CommandFlags Flags { get; set; }
        public string AutoCompleteProvider { get; set; }

        public ConsoleCommandAttribute(string name, string description = "")
        {
            Name = name;
            Description = description;
        }
    }
}
