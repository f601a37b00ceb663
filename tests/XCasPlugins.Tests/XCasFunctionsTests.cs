/*
 * Checks the XCasFunctions plug-in through the stubbed SMath types: which functions Initialize
 * registers, how xcint and xclimit are laid out and inked inside MathControl, and what
 * SpecialCalculation returns. Each answer is compared as the infix text that Converter.ToString
 * gives back, so the expected strings follow its bracket rules. One test changes the static
 * separators of LangSelection and restores them, because the other tests rely on the defaults.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SMath.Control;
using SMath.Manager;
using Xunit;
using XCasPlugins;

namespace XCasPlugins.Tests
{
    public class XCasFunctionsTests
    {
        IPluginFunctionsExtension functions;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a freshly initialized
        /// plug-in.
        /// </summary>
        public XCasFunctionsTests()
        {
            IPlugin plugin = new XCasFunctions();
            plugin.Initialize();
            functions = (IPluginFunctionsExtension)plugin;
        }

        #region Registration

        [Fact]
        public void InitializeRegistersTheThreeFunctions()
        {
            Assert.Equal(new[] { "xcint", "xcsolve", "xclimit" }, Array.ConvertAll(functions.GetAvailableFunctions, f => f.Name));
            Assert.Equal(new[] { 2, 2, 3 }, Array.ConvertAll(functions.GetAvailableFunctions, f => f.ArgumentsCount));
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Gives true once any pixel in the area is darker than half brightness on the control's
        /// white background. An area of zero or negative width or height has no pixels and gives
        /// false.
        /// </summary>
        static bool Inked(Bitmap bitmap, Rectangle area)
        {
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5) { return true; }
            return false;
        }

        static Bitmap Picture(MathControl control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        [Fact]
        public void XcintIsDrawnAsIntegralOfFThenDThenX()
        {
            MathControl control = new MathControl(functions, Converter.ToTerms("xcint(x^2,x)"));
            // The item added last covers the whole call. Its pm lists f and x in argument order,
            // and Place has already turned all Locations into the control's.
            DrawItem item = control.mem[control.mem.Count - 1];
            DrawItem f = control.mem[item.pm[0]], x = control.mem[item.pm[1]];
            // Leaves room for the integral sign left of f and for the d between f and x.
            Assert.True(f.Location.X > item.Location.X && f.Location.X + f.Size.Width < x.Location.X);
            Assert.Equal(f.Location.Y + f.Center, x.Location.Y + x.Center);

            Bitmap bitmap = Picture(control);
            Assert.True(Inked(bitmap, new Rectangle(item.Location.X, item.Location.Y, f.Location.X - item.Location.X, item.Size.Height)));
            Assert.True(Inked(bitmap, new Rectangle(f.Location.X + f.Size.Width, x.Location.Y, x.Location.X - f.Location.X - f.Size.Width, x.Size.Height)));
        }

        [Fact]
        public void XclimitIsDrawnWithXToAUnderLimAndFBeside()
        {
            MathControl control = new MathControl(functions, Converter.ToTerms("xclimit(sin(x)/x,x,0)"));
            DrawItem item = control.mem[control.mem.Count - 1];
            DrawItem f = control.mem[item.pm[0]], x = control.mem[item.pm[1]], a = control.mem[item.pm[2]];
            // Requires x, then a, then f from left to right, with a gap between x and a for the
            // arrow. x's center must lie below the item's, so that x and a sit under the lim.
            Assert.True(x.Location.X + x.Size.Width < a.Location.X && a.Location.X + a.Size.Width <= f.Location.X);
            Assert.True(x.Location.Y + x.Center > item.Location.Y + item.Center);
            Assert.Equal(x.Location.Y + x.Center, a.Location.Y + a.Center);

            Bitmap bitmap = Picture(control);
            Assert.True(Inked(bitmap, new Rectangle(x.Location.X + x.Size.Width, x.Location.Y, a.Location.X - x.Location.X - x.Size.Width, x.Size.Height)));
        }

        [Fact]
        public void AnotherFunctionOrArgumentCountIsNotDrawn()
        {
            // xcsolve is not drawn specially even with its registered 2 arguments.
            foreach (string text in new[] { "xcint(x)", "xclimit(x,x)", "xcsolve(x,x)" })
            {
                MathControl control = new MathControl(functions, Converter.ToTerms(text));
                bool bracket = false;
                // When PrepareDrawing gives false, the control lays out the whole call as one text
                // item, the last in mem, and ProceedDrawing must refuse that item too.
                Assert.False(functions.PrepareDrawing(control, control.Terms.Length - 1));
                Assert.False(functions.ProceedDrawing(control, new PaintEventArgs(Graphics.FromImage(new Bitmap(1, 1)), Rectangle.Empty), control.mem.Count - 1, ref bracket));
            }
        }

        #endregion

        #region Calculation

        string Calculate(string name, Store store, params string[] args)
        {
            Term[] result = null;
            // Store is a class, so the plug-in works on the caller's object, but a new Store
            // assigned through ref stays inside this method.
            Assert.True(functions.SpecialCalculation(name, Array.ConvertAll(args, Converter.ToTerms), ref store, ref result));
            return Converter.ToString(result);
        }

        [Fact]
        public void XcintIntegrates()
        {
            Assert.Equal("x^3/3", Calculate("xcint", new Store(), "x^2", "x"));
        }

        [Fact]
        public void XcsolveGivesTheSolutionsAsAColumnVector()
        {
            Assert.Equal("mat(-2,2,2,1)", Calculate("xcsolve", new Store(), "x^2=4", "x"));
        }

        [Fact]
        public void XclimitSendsInfinityToXCas()
        {
            // The parser reads ∞ as an operand character.
            Assert.Equal("0", Calculate("xclimit", new Store(), "1/x", "x", "∞"));
        }

        [Fact]
        public void ANumberAsTheVariableOrAnUndefAnswerThrows()
        {
            Assert.Throws<EvaluationException>(() => Calculate("xcint", new Store(), "x^2", "2"));
            Assert.Throws<EvaluationException>(() => Calculate("xclimit", new Store(), "0/0", "x", "1"));
        }

        [Fact]
        public void AnotherNameOrArgumentCountIsNotCalculated()
        {
            Store store = new Store();
            Term[] result = null;
            Assert.False(functions.SpecialCalculation("xcdiff", new[] { Converter.ToTerms("x"), Converter.ToTerms("x") }, ref store, ref result));
            Assert.False(functions.SpecialCalculation("xclimit", new[] { Converter.ToTerms("x"), Converter.ToTerms("x") }, ref store, ref result));
        }

        [Fact]
        public void DefinitionsAreSubstitutedButNotTheVariable()
        {
            Store store = new Store();
            store.AddDefinition("a", Converter.ToTerms("2"));
            store.AddDefinition("x", Converter.ToTerms("3"));
            // a is replaced by 2, but the variable x keeps its name even though the store defines
            // x as 3.
            Assert.Equal("2*x^2/2", Calculate("xcint", store, "a*x", "x"));
            Assert.Equal(2, store.Count);
        }

        [Fact]
        public void TheSeparatorsOfLangSelectionAreMapped()
        {
            try
            {
                LangSelection.sep = ',';
                LangSelection.fun = ';';
                // With ',' as the decimal separator, "2,5" is one number, and ';' now separates
                // the arguments of mat in the answer.
                Assert.Equal("mat(2,5;1;1)", Calculate("xcsolve", new Store(), "x-2,5", "x"));
            }
            finally
            {
                LangSelection.sep = '.';
                LangSelection.fun = ',';
            }
        }

        #endregion
    }
}
