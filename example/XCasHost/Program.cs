/*
 * Runs the XCas plug-in outside the sheet. It initializes the plug-in and prints its details and
 * functions, then handles each command-line argument in turn. An argument holding ":=" only adds a
 * definition to the one Store that each later calculation receives, so definitions must come
 * before the expressions that use them. Any other argument is parsed to postfix terms, drawn into
 * a picture, split into its arguments and computed.
 */
using System;
using System.Drawing;
using SMath.Control;
using SMath.Manager;
using XCasPlugins;

namespace XCasHost
{
    /// <summary>Does the host's part: loads the plug-in, then shows and computes each expression given.</summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Initialize runs before the functions are listed or called.
            IPlugin plugin = new XCasFunctions();
            plugin.Initialize();
            Console.WriteLine(plugin.Name + " " + plugin.Version + ": " + plugin.Description + ", by " + plugin.Author);
            IPluginFunctionsExtension functions = (IPluginFunctionsExtension)plugin;
            foreach (FunctionInfo info in functions.GetAvailableFunctions)
            { Console.WriteLine(info.Name + " (" + info.ArgumentsCount + " arguments): " + info.Description); }

            Store store = new Store();
            for (int i = 0; i < args.Length; i++)
            {
                // The index must be above 0 so that a name comes before ":=". For example, "x:=3"
                // gives the name "x" and the value "3", while text starting with ":=" is handled
                // as an expression.
                int definition = args[i].IndexOf(":=");
                if (definition > 0)
                {
                    store.AddDefinition(args[i].Substring(0, definition), Converter.ToTerms(args[i].Substring(definition + 2)));
                    continue;
                }
                Term[] terms = Converter.ToTerms(args[i]);
                using (MathControl control = new MathControl(functions, terms))
                using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
                {
                    control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                    // The picture is named by the argument's index, so definitions leave gaps: for
                    // the arguments "a:=2" and "a*x", only 1.png is written.
                    bitmap.Save(i + ".png");
                    Console.WriteLine(args[i] + " drawn in " + i + ".png");
                }

                // The arguments of the function: the subtrees before its term, the last one first.
                Term function = terms[terms.Length - 1];
                Term[][] functionArgs = new Term[function.ChildCount][];
                int end = terms.Length - 1;
                for (int a = function.ChildCount - 1; a >= 0; a--)
                {
                    int start = end, needed = 1;
                    // needed counts the subtrees still owed. For "xcint(x^2,x)", the terms are x 2
                    // ^ x xcint: the second argument is [x], then the first walks back over ^, 2
                    // and x and becomes x 2 ^.
                    while (needed > 0) { needed += terms[--start].ChildCount - 1; }
                    functionArgs[a] = new Term[end - start];
                    Array.Copy(terms, start, functionArgs[a], 0, end - start);
                    end = start;
                }
                Term[] result = null;
                try
                {
                    if (functions.SpecialCalculation(function.Text, functionArgs, ref store, ref result))
                    { Console.WriteLine(args[i] + " = " + Converter.ToString(result)); }
                }
                catch (EvaluationException e)
                { Console.WriteLine(args[i] + ": " + e.Message); }
            }
        }
    }
}
