// Stand-in for SMath Studio's SMath.Manager: the plug-in interfaces, terms and the text they come from.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SMath.Manager
{
    public interface IPlugin
    {
        string Name { get; }
        Version Version { get; }
        string Description { get; }
        string Author { get; }
        void Initialize();
        void Dispose();
    }

    public interface IPluginFunctionsExtension
    {
        FunctionInfo[] GetAvailableFunctions { get; }
        bool NumericCalculation(string name, object[] args, ref object result);
        bool AnaliticCalculation(string name, object[] args, ref object result);
        bool SpecialCalculation(string name, Term[][] args, ref Store store, ref Term[] result);
        bool PrepareDrawing(object control, int termIndex);
        bool ProceedDrawing(object control, PaintEventArgs e, int drawIndex, ref bool bracket);
    }

    public enum FunctionSection { Custom }

    public class FunctionInfo
    {
        public string Name;
        public int ArgumentsCount;
        public string Description;

        public FunctionInfo(string name, int argumentsCount, string description, FunctionSection section)
        {
            Name = name; ArgumentsCount = argumentsCount; Description = description;
        }
    }

    public enum TermType { Operand, Operator, Function }

    /// <summary>One item of an expression in postfix order: it takes ChildCount items before it.</summary>
    public class Term
    {
        public string Text;
        public TermType Type;
        public int ChildCount;

        public Term(string text, TermType type, int childCount)
        {
            Text = text; Type = type; ChildCount = childCount;
        }
    }

    /// <summary>The sheet's definitions in order; a terminator (no value) hides the earlier ones of its name.</summary>
    public class Store : List<KeyValuePair<string, Term[]>>
    {
        public void AddDefinition(string name, Term[] value) { Add(new KeyValuePair<string, Term[]>(name, value)); }

        public void AddTerminator(string name) { AddDefinition(name, null); }
    }

    public enum Error { ArrayMustContainSpecificTypeOfData }

    public class EvaluationException : Exception
    {
        public EvaluationException(Error error) : base(error.ToString()) { }
    }

    public static class LangSelection
    {
        public static char sep = '.';
        public static char fun = ',';
    }

    public static class Function
    {
        public const string Mat = "mat";
    }

    public static class Expression
    {
        /// <summary>The terms with the one at index replaced by inserted.</summary>
        public static Term[] Merge(Term[] terms, Term[] inserted, int index)
        {
            List<Term> res = new List<Term>(terms);
            res.RemoveAt(index);
            res.InsertRange(index, inserted);
            return res.ToArray();
        }
    }

    public static class Converter
    {
        const string Operators = "=+-*/^";
        static readonly int[] Priorities = { 0, 1, 1, 2, 2, 4 };
        const int UnaryPriority = 3;
        const int OperandPriority = 5;

        #region Infix to terms

        /// <summary>Infix text to terms in postfix order.</summary>
        public static Term[] ToTerms(string text)
        {
            string s = text.Replace(" ", "");
            List<Term> res = new List<Term>();
            int pos = 0;
            Parse(s, ref pos, 0, res);
            Expect(pos == s.Length, s, pos);
            return res.ToArray();
        }

        static void Expect(bool found, string s, int pos)
        {
            if (!found) { throw new FormatException("Unexpected end or character at " + pos + " in " + s); }
        }

        static void Parse(string s, ref int pos, int minPriority, List<Term> res)
        {
            if (pos < s.Length && (s[pos] == '-' || s[pos] == '+'))
            {
                char sign = s[pos++];
                Parse(s, ref pos, UnaryPriority, res);
                if (sign == '-') { res.Add(new Term("-", TermType.Operator, 1)); }
            }
            else { ParseOperand(s, ref pos, res); }

            int op;
            while (pos < s.Length && (op = Operators.IndexOf(s[pos])) >= 0 && Priorities[op] >= minPriority)
            {
                pos++;
                Parse(s, ref pos, Operators[op] == '^' ? Priorities[op] : Priorities[op] + 1, res);
                res.Add(new Term(Operators[op].ToString(), TermType.Operator, 2));
            }
        }

        static void ParseOperand(string s, ref int pos, List<Term> res)
        {
            int start = pos;
            if (pos < s.Length && s[pos] == '(')
            {
                pos++;
                Parse(s, ref pos, 0, res);
                Expect(pos < s.Length && s[pos++] == ')', s, pos);
                return;
            }
            while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '∞' || s[pos] == LangSelection.sep)) { pos++; }
            Expect(pos > start, s, pos);
            string name = s.Substring(start, pos - start);
            if (pos < s.Length && s[pos] == '(')
            {
                int count = 0;
                do { pos++; Parse(s, ref pos, 0, res); count++; } while (pos < s.Length && s[pos] == LangSelection.fun);
                Expect(pos < s.Length && s[pos++] == ')', s, pos);
                res.Add(new Term(name, TermType.Function, count));
            }
            else { res.Add(new Term(name, TermType.Operand, 0)); }
        }

        #endregion

        #region Terms to infix

        /// <summary>Terms in postfix order back to infix text, with brackets only where needed.</summary>
        public static string ToString(Term[] terms)
        {
            Stack<KeyValuePair<string, int>> stack = new Stack<KeyValuePair<string, int>>();
            foreach (Term term in terms)
            {
                string[] args = new string[term.ChildCount];
                int[] priorities = new int[term.ChildCount];
                for (int i = term.ChildCount - 1; i >= 0; i--)
                {
                    args[i] = stack.Peek().Key;
                    priorities[i] = stack.Pop().Value;
                }
                string text = term.Text;
                int priority = OperandPriority;
                if (term.Type == TermType.Function)
                { text += "(" + string.Join(LangSelection.fun.ToString(), args) + ")"; }
                else if (term.ChildCount == 1)
                {
                    priority = UnaryPriority;
                    text += Bracket(args[0], priorities[0] < priority);
                }
                else if (term.ChildCount == 2)
                {
                    priority = Priorities[Operators.IndexOf(text)];
                    bool power = text == "^";
                    text = Bracket(args[0], priorities[0] < priority || (power && priorities[0] == priority)) + text +
                        Bracket(args[1], priorities[1] < priority || (!power && priorities[1] == priority));
                }
                stack.Push(new KeyValuePair<string, int>(text, priority));
            }
            return stack.Pop().Key;
        }

        static string Bracket(string text, bool needed)
        {
            return needed ? "(" + text + ")" : text;
        }

        #endregion
    }
}
