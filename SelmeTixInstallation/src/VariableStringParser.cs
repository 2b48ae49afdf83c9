using System.Collections.Generic;
using System.Text;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Expands references written as delimiter + "(Name)", e.g. $(InstallDir) or @(Version), with
    /// the values of the variables in the dictionary given to the constructor. The dictionary is
    /// kept, so variables added to it later are found too. Values are expanded recursively; a
    /// name must start with a letter followed by letters, digits or '_'. An unknown, malformed or
    /// self-referencing name is reported through onError and makes TryParse return false.
    /// </summary>
    public class VariableStringParser
    {
        private IReadOnlyDictionary<string, IReadOnlyInstallationVariable> m_variables;

        public VariableStringParser(IReadOnlyDictionary<string, IReadOnlyInstallationVariable> variables)
        {
            m_variables = variables;
        }

        public bool TryParse(string s, char delim, out string result, VariableParsingErrorDelegate onError)
        {
            return TryExpand(s, delim, new HashSet<string>(), out result, onError);
        }

        /// <summary>
        /// Expands s as the value of the variable rootId, so a reference back to rootId is
        /// reported as a cycle.
        /// </summary>
        public bool TryParse(string rootId, string s, char delim, out string result, VariableParsingErrorDelegate onError)
        {
            return TryExpand(s, delim, new HashSet<string>() { rootId }, out result, onError);
        }

        private bool TryExpand(string s, char delim, HashSet<string> expanding, out string result, VariableParsingErrorDelegate onError)
        {
            result = null;
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (s != null && i < s.Length)
            {
                if (s[i] != delim || i + 1 >= s.Length || s[i + 1] != '(')
                {
                    sb.Append(s[i++]);
                    continue;
                }

                int close = s.IndexOf(')', i + 2);
                if (close < 0)
                {
                    onError?.Invoke(s.Substring(i), string.Format("Missing ')' after '{0}(' in '{1}'.", delim, s));
                    return false;
                }
                string name = s.Substring(i + 2, close - i - 2);
                if (!IsValidName(name))
                {
                    onError?.Invoke(name, string.Format("Invalid variable name '{0}' in '{1}'.", name, s));
                    return false;
                }
                IReadOnlyInstallationVariable variable;
                if (!m_variables.TryGetValue(name, out variable))
                {
                    onError?.Invoke(name, string.Format("Undefined variable '{0}'.", name));
                    return false;
                }
                if (!expanding.Add(name))
                {
                    onError?.Invoke(name, string.Format("Variable '{0}' refers to itself.", name));
                    return false;
                }
                string value;
                if (!TryExpand(variable.Value, delim, expanding, out value, onError))
                {
                    return false;
                }
                expanding.Remove(name);
                sb.Append(value);
                i = close + 1;
            }
            result = sb.ToString();
            return true;
        }

        private static bool IsValidName(string name)
        {
            if (name.Length == 0 || !IsAsciiLetter(name[0]))
            {
                return false;
            }
            foreach (char c in name)
            {
                if (!IsAsciiLetter(c) && !char.IsDigit(c) && c != '_')
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsAsciiLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }
    }
}
