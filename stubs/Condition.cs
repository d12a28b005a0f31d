// Stand-in for Windows Installer's condition evaluation (MsiEvaluateCondition in msi.dll): a
// property's truth, NOT, AND, OR, parentheses, and =, <>, <, >, <=, >= between properties,
// integers and quoted strings. Integers compare as numbers, anything else as case-sensitive text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    internal class Condition
    {
        private static readonly Regex Token = new Regex(@"\s*(?:(?<t>""[^""]*""|-?\d+|<>|<=|>=|[=<>()]|[A-Za-z_][\w.]*)|(?<bad>\S))");
        private static readonly string[] Comparisons = { "=", "<>", "<", ">", "<=", ">=" };

        private readonly Session session;
        private readonly List<string> tokens;
        private int next;

        internal Condition(Session session, string condition)
        {
            if (string.IsNullOrWhiteSpace(condition))
                throw new ArgumentNullException(nameof(condition));
            this.session = session;
            var matches = Token.Matches(condition).Cast<Match>().ToList();
            if (matches.Any(m => m.Groups["bad"].Success))
                throw new InvalidOperationException("Invalid condition: " + condition);
            tokens = matches.Select(m => m.Groups["t"].Value).ToList();
        }

        internal bool Evaluate()
        {
            bool result = Or();
            if (next != tokens.Count)
                throw new InvalidOperationException("Invalid condition near: " + tokens[next]);
            return result;
        }

        private bool Or()
        {
            bool result = And();
            // Only NOT, AND, OR and parentheses are parsed; Windows Installer also has XOR, EQV
            // and IMP, which here are left unread, so a condition using them throws.
            while (Accept("OR"))
                result = And() | result;
            return result;
        }

        private bool And()
        {
            bool result = Not();
            while (Accept("AND"))
                result = Not() & result;
            return result;
        }

        private bool Not()
        {
            if (Accept("NOT"))
                return !Not();
            if (Accept("("))
            {
                bool result = Or();
                if (!Accept(")"))
                    throw new InvalidOperationException("Missing ')' in condition.");
                return result;
            }

            object left = Operand();
            string op = next < tokens.Count && Comparisons.Contains(tokens[next]) ? tokens[next++] : null;
            if (op == null)
                return left is int number ? number != 0 : ((string)left).Length > 0;

            int order = Compare(left, Operand());
            switch (op)
            {
                case "=": return order == 0;
                case "<>": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }

        /// <summary>An integer literal, a quoted string, or a property's value.</summary>
        private object Operand()
        {
            if (next >= tokens.Count)
                throw new InvalidOperationException("Condition ends too early.");
            string token = tokens[next++];
            if (token.StartsWith("\""))
                return token.Substring(1, token.Length - 2);
            if (int.TryParse(token, out int number))
                return number;
            if (!char.IsLetter(token[0]) && token[0] != '_')
                throw new InvalidOperationException("Unexpected '" + token + "' in condition.");
            return session[token];
        }

        private static int Compare(object left, object right)
        {
            if (int.TryParse(left.ToString(), out int a) && int.TryParse(right.ToString(), out int b))
                return a.CompareTo(b);
            // Text that is not an integer is compared ordinally, even against an integer; Windows
            // Installer instead makes an integer-to-string comparison false, or true for <>. It
            // also has ~ and substring operators, which this stub rejects.
            return string.CompareOrdinal(left.ToString(), right.ToString());
        }

        private bool Accept(string token)
        {
            if (next < tokens.Count && string.Equals(tokens[next], token, StringComparison.OrdinalIgnoreCase))
            {
                next++;
                return true;
            }
            return false;
        }
    }
}
