// Small working replacement of IngameDebugConsole's command registry: commands are registered by name, and a typed command line is parsed and run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace IngameDebugConsole {
    /// <summary>One registered command.</summary>
    public class ConsoleMethodInfo {
        public string command;
        public string namespaceName;
        public string description;
        public Type[] parameterTypes;
        public Delegate method;

        /// <summary>"namespace.command", or the bare command when it has no namespace.</summary>
        public string fullName => string.IsNullOrEmpty(namespaceName) ? command : namespaceName + "." + command;

        public override string ToString() =>
            fullName + (parameterTypes.Length > 0 ? " " + string.Join(" ", parameterTypes.Select(t => "[" + t.Name + "]")) : "") + ": " + description;
    }

    public static class DebugLogConsole {
        static readonly Dictionary<string, ConsoleMethodInfo> commands = new Dictionary<string, ConsoleMethodInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The registered commands, in registration order.</summary>
        public static IReadOnlyList<ConsoleMethodInfo> Commands => commands.Values.ToList();

        static DebugLogConsole() {
            // Every Engine reset empties the registry in this stub, so commands must be added
            // again after it; the plugin keeps its registered commands for the whole run.
            Engine.Resetting += () => commands.Clear();
        }

        public static void AddCommand(string command, string description, Action method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1>(string command, string description, Action<T1> method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1>(string command, string description, Func<T1> method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1, T2>(string command, string description, Func<T1, T2> method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1, T2, T3>(string command, string description, Action<T1, T2, T3> method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1, T2, T3>(string command, string description, Func<T1, T2, T3> method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1, T2, T3, T4>(string command, string description, Action<T1, T2, T3, T4> method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1, T2, T3, T4>(string command, string description, Func<T1, T2, T3, T4> method, string namespaceName = "") => Register(command, description, method, namespaceName);
        public static void AddCommand<T1, T2, T3, T4, T5>(string command, string description, Func<T1, T2, T3, T4, T5> method, string namespaceName = "") => Register(command, description, method, namespaceName);

        /// <summary>
        /// Runs a command line such as <c>setgems 500</c> or <c>unlock "pack one" skin2</c>. The first word names the
        /// command, by its full "namespace.command" name or by its bare name; the other words are its arguments.
        /// </summary>
        public static void ExecuteCommand(string command) {
            if (command == null) return;
            var words = Split(command);
            if (words.Count == 0) return;
            Debug.Log("> " + command.Trim());

            var info = Find(words[0]);
            if (info == null) return;

            var args = words.Skip(1).ToArray();
            if (args.Length != info.parameterTypes.Length) {
                Debug.LogError("Command '" + info.fullName + "' takes " + info.parameterTypes.Length + " argument(s), " + args.Length + " given: " + info);
                return;
            }
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; ++i) {
                if (!TryParse(args[i], info.parameterTypes[i], out values[i])) {
                    Debug.LogError("Command '" + info.fullName + "': couldn't parse '" + args[i] + "' as " + info.parameterTypes[i].Name);
                    return;
                }
            }
            object result;
            try {
                result = info.method.DynamicInvoke(values);
            }
            catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            if (info.method.GetType().GetMethod("Invoke").ReturnType != typeof(void)) Debug.Log("Returned: " + (result?.ToString() ?? "null"));
        }

        static void Register(string command, string description, Delegate method, string namespaceName) {
            if (string.IsNullOrEmpty(command) || command.Any(char.IsWhiteSpace)) {
                Debug.LogError("Command name must not be empty or contain whitespace: '" + command + "'");
                return;
            }
            if (method == null) {
                Debug.LogError("Command '" + command + "' has no method");
                return;
            }
            var info = new ConsoleMethodInfo {
                command = command,
                namespaceName = namespaceName ?? "",
                description = description,
                parameterTypes = method.GetType().GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray(),
                method = method,
            };
            commands[info.fullName] = info;
        }

        static ConsoleMethodInfo Find(string name) {
            if (commands.TryGetValue(name, out var exact)) return exact;
            var matches = commands.Values.Where(c => string.Equals(c.command, name, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (matches.Length == 1) return matches[0];
            if (matches.Length == 0) Debug.LogError("Can't find command: " + name);
            else Debug.LogError("Command '" + name + "' is ambiguous: " + string.Join(", ", matches.Select(m => m.fullName)));
            return null;
        }

        /// <summary>Splits on whitespace; double or single quotes group words into one argument.</summary>
        static List<string> Split(string line) {
            var words = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            bool inWord = false;
            foreach (char c in line) {
                if (quote != '\0') {
                    if (c == quote) quote = '\0';
                    else current.Append(c);
                }
                else if (c == '"' || c == '\'') {
                    quote = c;
                    inWord = true;
                }
                else if (char.IsWhiteSpace(c)) {
                    if (inWord) words.Add(current.ToString());
                    current.Clear();
                    inWord = false;
                }
                else {
                    current.Append(c);
                    inWord = true;
                }
            }
            if (inWord) words.Add(current.ToString());
            return words;
        }

        /// <summary>
        /// Only string, bool, enum, int, long, float, double and char arguments parse in this stub,
        /// so a command that takes any other type, such as a Vector3 or Color that the plugin
        /// itself can read from text, always ends with a parse error.
        /// </summary>
        static bool TryParse(string text, Type type, out object value) {
            var inv = CultureInfo.InvariantCulture;
            value = null;
            if (type == typeof(string)) {
                value = text;
                return true;
            }
            if (type == typeof(bool)) {
                switch (text.ToLowerInvariant()) {
                    case "true": case "1": case "yes": case "on": value = true; return true;
                    case "false": case "0": case "no": case "off": value = false; return true;
                    default: return false;
                }
            }
            if (type.IsEnum) {
                if (!Enum.TryParse(type, text, true, out var e)) return false;
                value = e;
                return true;
            }
            if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, inv, out var i)) value = i;
            else if (type == typeof(long) && long.TryParse(text, NumberStyles.Integer, inv, out var l)) value = l;
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, inv, out var f)) value = f;
            else if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, inv, out var d)) value = d;
            else if (type == typeof(char) && text.Length == 1) value = text[0];
            return value != null;
        }
    }
}
