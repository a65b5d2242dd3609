// Stand-in for ZenleVia.Util.UniTerminal.UniTerminal (maker's console library): runs typed lines against [ConsoleCommand] methods; open/close state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.Util.UniTerminal
{
    /// <summary>
    /// The console. Host API: Execute(line) returns (Message, Success) or Execute(line, callback) forwards each
    /// response; GetSuggestions(partialLine) completes the command name or the current argument;
    /// SetOpen(bool) opens and closes the console and raises OnConsoleToggled.
    /// </summary>
    public static class UniTerminal
    {
        private class Command
        {
            public ConsoleCommandAttribute Attribute;
            public MethodInfo Method;
            public MethodInfo Provider;
        }

        private const BindingFlags AllMembers = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Command> commands = new(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<Assembly> scanned = new();

        public static event Action<bool> OnConsoleToggled;
        public static bool IsOpen { get; private set; }

        // A fresh scene starts with the console closed.
        static UniTerminal() => EngineLoop.OnReset += () => IsOpen = false;

        public static void SetOpen(bool open)
        {
            if (IsOpen == open) return;
            IsOpen = open;
            OnConsoleToggled?.Invoke(open);
        }


        /// <summary>Runs a line; every response is joined into Message, Success is false if any response failed.</summary>
        public static (string Message, bool Success) Execute(string line)
        {
            var messages = new List<string>();
            bool success = true;
            Execute(line, (m, s) => { messages.Add(m); success &= s; });
            return (string.Join("\n", messages), success);
        }

        public static void Execute(string line, CommandResponseDelegate respond)
        {
            List<string> tokens = Tokenize(line ?? "", out _);
            if (tokens.Count == 0) { respond("No command entered.", false); return; }
            Command cmd = Find(tokens[0]);
            if (cmd == null) { respond($"Unknown command '{tokens[0]}'.", false); return; }
            if (cmd.Attribute.Flags.HasFlag(CommandFlags.ServerOnly) && !IsServer())
            {
                respond($"Command '{cmd.Attribute.Name}' can only be run on the server.", false);
                return;
            }

            bool responded = false;
            CommandResponseDelegate response = (m, s) => { responded = true; respond(m, s); };
            ParameterInfo[] parameters = cmd.Method.GetParameters();
            var args = new object[parameters.Length];
            int next = 1;
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo p = parameters[i];
                if (p.ParameterType == typeof(CommandResponseDelegate))
                    args[i] = response;
                else if (next < tokens.Count)
                {
                    if (!TryConvert(tokens[next], p.ParameterType, out args[i]))
                    {
                        respond($"Argument '{p.Name}': '{tokens[next]}' is not a valid {p.ParameterType.Name}. Usage: {Usage(cmd)}", false);
                        return;
                    }
                    next++;
                }
                else if (p.HasDefaultValue)
                    args[i] = p.DefaultValue ?? (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
                else
                {
                    respond($"Missing argument '{p.Name}'. Usage: {Usage(cmd)}", false);
                    return;
                }
            }
            if (next < tokens.Count)
            {
                respond($"Too many arguments. Usage: {Usage(cmd)}", false);
                return;
            }

            object target = null;
            if (!cmd.Method.IsStatic)
            {
                target = FindTarget(cmd.Method.DeclaringType);
                if (target == null)
                {
                    respond($"Command '{cmd.Attribute.Name}' needs an active {cmd.Method.DeclaringType.Name}, and there is none.", false);
                    return;
                }
            }

            try
            {
                cmd.Method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                respond($"Command '{cmd.Attribute.Name}' threw {inner.GetType().Name}: {inner.Message}", false);
                return;
            }
            if (!responded) respond($"Command '{cmd.Attribute.Name}' executed.", true);
        }

        /// <summary>Command names for the first word, else the command's AutoCompleteProvider values for the argument being typed.</summary>
        public static IReadOnlyList<string> GetSuggestions(string partialLine)
        {
            List<string> tokens = Tokenize(partialLine ?? "", out bool endsWithSpace);
            if (tokens.Count == 0 || (tokens.Count == 1 && !endsWithSpace))
            {
                string prefix = tokens.Count == 0 ? "" : tokens[0];
                Scan();
                return commands.Values.Select(c => c.Attribute.Name)
                    .Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            }

            Command cmd = Find(tokens[0]);
            if (cmd?.Provider == null) return Array.Empty<string>();
            int argIndex = tokens.Count - (endsWithSpace ? 1 : 2);
            string argPrefix = endsWithSpace ? "" : tokens[^1];
            try
            {
                object target = cmd.Provider.IsStatic ? null : FindTarget(cmd.Provider.DeclaringType);
                if (!cmd.Provider.IsStatic && target == null) return Array.Empty<string>();
                var values = (IEnumerable<string>)cmd.Provider.Invoke(target, new object[] { argIndex });
                return values?.Where(v => v != null && v.StartsWith(argPrefix, StringComparison.OrdinalIgnoreCase)).ToList()
                       ?? (IReadOnlyList<string>)Array.Empty<string>();
            }
            catch (TargetInvocationException)
            {
                // A provider that fails (e.g. its manager is not up yet) offers nothing.
                return Array.Empty<string>();
            }
        }

        private static Command Find(string name)
        {
            Scan();
            return commands.TryGetValue(name, out Command cmd) ? cmd : null;
        }

        private static bool IsServer()
        {
            NetworkManager nm = NetworkManager.Singleton;
            return nm != null && nm.IsServer;
        }

        private static object FindTarget(Type type)
        {
            if (!typeof(UnityEngine.Object).IsAssignableFrom(type)) return null;
            MethodInfo find = typeof(UnityEngine.Object).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.Name == nameof(UnityEngine.Object.FindFirstObjectByType) && m.IsGenericMethodDefinition && m.GetParameters().Length == 0);
            var found = (UnityEngine.Object)find.MakeGenericMethod(type).Invoke(null, null);
            return found != null ? found : null;
        }

        private static string Usage(Command cmd)
        {
            var sb = new StringBuilder(cmd.Attribute.Name);
            foreach (ParameterInfo p in cmd.Method.GetParameters())
                if (p.ParameterType != typeof(CommandResponseDelegate))
                    sb.Append(p.HasDefaultValue ? $" [{p.Name}]" : $" <{p.Name}>");
            return sb.ToString();
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) { value = text; return true; }
            if (type.IsEnum)
                return Enum.TryParse(type, text, true, out value);
            if (type == typeof(bool))
            {
                if (bool.TryParse(text, out bool b)) { value = b; return true; }
                if (text == "1" || text == "0") { value = text == "1"; return true; }
                return false;
            }
            if (!type.IsPrimitive && type != typeof(decimal)) return false;
            try
            {
                value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>Splits on whitespace; a double-quoted part is one argument.</summary>
        private static List<string> Tokenize(string line, out bool endsWithSpace)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false, inToken = false;
            foreach (char c in line)
            {
                if (c == '"') { inQuotes = !inQuotes; inToken = true; }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (inToken) tokens.Add(current.ToString());
                    current.Clear();
                    inToken = false;
                }
                else { current.Append(c); inToken = true; }
            }
            if (inToken) tokens.Add(current.ToString());
            endsWithSpace = !inToken && line.Length > 0;
            return tokens;
        }

        /// <summary>Finds [ConsoleCommand] methods in every loaded assembly that references this library.</summary>
        private static void Scan()
        {
            string self = typeof(UniTerminal).Assembly.GetName().Name;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !scanned.Add(asm)) continue;
                if (asm != typeof(UniTerminal).Assembly && asm.GetReferencedAssemblies().All(a => a.Name != self)) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                foreach (MethodInfo method in type.GetMethods(AllMembers))
                {
                    var attr = method.GetCustomAttribute<ConsoleCommandAttribute>();
                    if (attr == null) continue;
                    if (commands.ContainsKey(attr.Name))
                    {
                        Debug.LogWarning($"UniTerminal: command '{attr.Name}' in {type.FullName} is declared twice; the first is kept.");
                        continue;
                    }
                    MethodInfo provider = string.IsNullOrEmpty(attr.AutoCompleteProvider) ? null
                        : type.GetMethod(attr.AutoCompleteProvider, AllMembers & ~BindingFlags.DeclaredOnly, null, new[] { typeof(int) }, null);
                    commands[attr.Name] = new Command { Attribute = attr, Method = method, Provider = provider };
                }
            }
        }
    }
}
