// Stand-in for SMath Studio's SMath.Math: the preprocessing of an expression before it is computed.
using System.Collections.Generic;
using SMath.Manager;

namespace SMath.Math
{
    public static class Decision
    {
        /// <summary>Substitutes each name that the store defines, unless a later terminator hides it.</summary>
        public static Term[] Preprocessing(Term[] terms, ref Store store)
        {
            List<Term> res = new List<Term>();
            foreach (Term term in terms)
            {
                int index = store.FindLastIndex(definition => definition.Key == term.Text);
                if (term.Type == TermType.Operand && index >= 0 && store[index].Value != null)
                { res.AddRange(store[index].Value); }
                else { res.Add(term); }
            }
            return res.ToArray();
        }
    }

    public static class MathMethods
    {
        public static bool IsNumber(string text)
        {
            foreach (char c in text)
            {
                if (!char.IsDigit(c) && c != LangSelection.sep) { return false; }
            }
            return text.Length > 0;
        }
    }
}
