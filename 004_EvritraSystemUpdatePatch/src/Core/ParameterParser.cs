namespace Evritra.SystemUpdatePatch.Core {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Command-line switches: "/name value" or "-name value", the name of letters and digits,
    /// looked up ignoring case. A switch with no value reads "true"; a missing one reads null.
    /// </summary>
    internal class ParameterParser {
        private static readonly Regex SwitchPattern = new Regex("^[/-]([A-Za-z0-9]+)$");
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal ParameterParser(string[] args) {
            string name = null;
            foreach (string arg in args) {
                Match match = SwitchPattern.Match(arg);
                if (match.Success) {
                    if (name != null) {
                        parameters[name] = "true";
                    }
                    name = match.Groups[1].Value;
                } else if (name != null) {
                    parameters[name] = arg;
                    name = null;
                }
            }
            if (name != null) {
                parameters[name] = "true";
            }
        }

        internal string this[string name] {
            get {
                string value;
                return parameters.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Parses a whole saved command line; double quotes hold a value with spaces together.
        /// </summary>
        internal static ParameterParser GetParserFormCommandLine(string commandLine) {
            List<string> args = new List<string>();
            StringBuilder current = null;
            bool quoted = false;
            foreach (char c in commandLine.Trim()) {
                if (c == '"') {
                    quoted = !quoted;
                    current = current ?? new StringBuilder();
                } else if (char.IsWhiteSpace(c) && !quoted) {
                    if (current != null) {
                        args.Add(current.ToString());
                    }
                    current = null;
                } else {
                    current = (current ?? new StringBuilder()).Append(c);
                }
            }
            if (current != null) {
                args.Add(current.ToString());
            }
            return new ParameterParser(args.ToArray());
        }
    }
}
