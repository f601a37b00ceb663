/*
 * Exposes integral, solve and limit from the external CAS as SMath functions and draws their
 * notation in the worksheet. Initialize must run first, because it fills the metadata, the three
 * function descriptions and the PluginImplementation used by every evaluation. Evaluation goes
 * through SpecialCalculation, which checks the argument count and variable, preprocesses the
 * arguments and hands them to CommonFunction. Drawing takes two steps: PrepareDrawing sizes the
 * box and places the laid-out arguments, then ProceedDrawing paints the integral sign with d, or
 * lim with an arrow, around them.
 */
using System;
using System.Drawing;
using SMath.Manager;
using System.Windows.Forms;
using SMath.Control;
using SMath.Math;

namespace XCasPlugins
{
    public class XCasFunctions : IPluginFunctionsExtension, IPlugin
    {
        #region Fields

        FunctionInfo[] availableFunctions;
        string name;
        Version version;
        string description;
        string author;
        PluginImplementation impl;

        #endregion

        #region IPluginFunctionsExtension Members

        FunctionInfo[] IPluginFunctionsExtension.GetAvailableFunctions
        {
            get { return availableFunctions; }
        }

        /// <summary>
        /// Both this and the analytic hook return false, so these functions are evaluated only in
        /// SpecialCalculation.
        /// </summary>
        bool IPluginFunctionsExtension.NumericCalculation(string name, object[] args, ref object result)
        {
            return false;
        }

        bool IPluginFunctionsExtension.AnaliticCalculation(string name, object[] args, ref object result)
        {
            return false;
        }

        /// <summary>
        /// Names match case-insensitively and need exactly the arity registered in Initialize (2,
        /// 2, 3); otherwise false is returned and the call is left unhandled.
        /// </summary>
        bool IPluginFunctionsExtension.SpecialCalculation(string name, Term[][] args, ref Store store, ref Term[] result)
        {
            if (name.ToLower() == "xcint" && args.Length == 2)
            {
                // The second argument must end in a non-numeric operand such as x; a number or a
                // trailing operator there throws.
                if (args[1][args[1].Length - 1].Type != TermType.Operand ||
                    MathMethods.IsNumber(args[1][args[1].Length - 1].Text))
                { throw new EvaluationException(Error.ArrayMustContainSpecificTypeOfData); }

                try
                {
                    // The variable's first term is a terminator only while both arguments are
                    // preprocessed; finally removes the last store entry, so the store is restored
                    // even if preprocessing throws.
                    store.AddTerminator(args[1][0].Text);
                    args[0] = Decision.Preprocessing(args[0], ref store);
                    args[1] = Decision.Preprocessing(args[1], ref store);
                }
                finally
                { store.RemoveAt(store.Count - 1); }

                result = impl.CommonFunction("int", args);
            }
            else if (name.ToLower() == "xcsolve" && args.Length == 2)
            {
                if (args[1][args[1].Length - 1].Type != TermType.Operand ||
                    MathMethods.IsNumber(args[1][args[1].Length - 1].Text))
                { throw new EvaluationException(Error.ArrayMustContainSpecificTypeOfData); }

                try
                {
                    store.AddTerminator(args[1][0].Text);
                    args[0] = Decision.Preprocessing(args[0], ref store);
                    args[1] = Decision.Preprocessing(args[1], ref store);
                }
                finally
                { store.RemoveAt(store.Count - 1); }

                result = impl.CommonFunction("solve", args);
            }
            else if (name.ToLower() == "xclimit" && args.Length == 3)
            {
                if (args[1][args[1].Length - 1].Type != TermType.Operand ||
                    MathMethods.IsNumber(args[1][args[1].Length - 1].Text))
                { throw new EvaluationException(Error.ArrayMustContainSpecificTypeOfData); }

                try
                {
                    store.AddTerminator(args[1][0].Text);
                    args[0] = Decision.Preprocessing(args[0], ref store);
                    args[1] = Decision.Preprocessing(args[1], ref store);
                }
                finally
                { store.RemoveAt(store.Count - 1); }

                // The limit point is preprocessed after the terminator is removed, so it sees the
                // unchanged store.
                args[2] = Decision.Preprocessing(args[2], ref store);
                result = impl.CommonFunction("limit", args);
            }
            else { return false; }
            return true;
        }

        bool IPluginFunctionsExtension.PrepareDrawing(object control, int termIndex)
        {
            if (!(control is MathControl)) { return false; }
            MathControl c = (MathControl)control;
            // The last entries of c.finish are the laid-out arguments: for xcint finishNum-2 is
            // the integrand and finishNum-1 the variable; for xclimit finishNum-3 is the
            // expression, then the variable and the limit point.
            if (c.Terms[termIndex].Text == "xcint" && c.Terms[termIndex].ChildCount == 2)
            {
                // A 1x1 bitmap supplies a Graphics used only to measure text.
                Graphics g = Graphics.FromImage(new System.Drawing.Bitmap(1, 1));
                int center = Math.Max(c.finish[c.finishNum - 2].Center, c.finish[c.finishNum - 1].Center);
                int height = c.finish[c.finishNum - 2].Size.Height - c.finish[c.finishNum - 2].Center;
                // Height is at least 32 and the center line at least 16, so the 25-pixel sign
                // drawn in ProceedDrawing fits.
                int height2 = Math.Max(center + Math.Max(height, c.finish[c.finishNum - 1].Size.Height - c.finish[c.finishNum - 1].Center), 32);
                // Width adds both argument widths, 11 px for the sign and the width of d;
                // integrand 40, variable 10 and d 8 give 69, and the variable is placed at x = 40
                // + 11 + 8 = 59.
                int width = Convert.ToInt16(c.finish[c.finishNum - 1].Size.Width + c.finish[c.finishNum - 2].Size.Width + 11 + g.MeasureString("d", c.Font).Width);
                int differentialPos = Math.Max(Math.Max(c.finish[c.finishNum - 1].Center, c.finish[c.finishNum - 2].Center), 16);
                c.DrawWizard(width, height2, new System.Drawing.Point[]{ 
                    new System.Drawing.Point(11, differentialPos - c.finish[c.finishNum - 2].Center),
                    new System.Drawing.Point(Convert.ToInt16(c.finish[c.finishNum - 2].Size.Width + 11 + g.MeasureString("d", c.Font).Width), 
                        differentialPos - c.finish[c.finishNum - 1].Center)}, termIndex, differentialPos);
            }
            else if (c.Terms[termIndex].Text == "xclimit" && c.Terms[termIndex].ChildCount == 3)
            {
                Graphics g = Graphics.FromImage(new System.Drawing.Bitmap(1, 1));
                // Reserves the 12 px gap where ProceedDrawing draws the arrow between the variable
                // and the limit point.
                int arrowWidth = 12;
                int limHeight = (int)g.MeasureString("lim", c.Font).Height;
                int limWidth = (int)g.MeasureString("lim", c.Font).Width;
                // The subscript row holds the variable, the arrow gap and the limit point side by
                // side; the expression sits to its right at y 0.
                int subscriptWidth = (c.finish[c.finishNum - 2].Size.Width + arrowWidth) + c.finish[c.finishNum - 1].Size.Width;
                int center = Math.Max(c.finish[c.finishNum - 3].Center, limHeight / 2);
                int expressionDescent = c.finish[c.finishNum - 3].Size.Height - c.finish[c.finishNum - 3].Center;
                int subscriptCenter = Math.Max(c.finish[c.finishNum - 2].Center, c.finish[c.finishNum - 1].Center);
                int variableDescent = c.finish[c.finishNum - 2].Size.Height - c.finish[c.finishNum - 2].Center;
                // Height takes the larger of the expression's descent and the subscript row, which
                // starts limHeight/2 - 3 px below the center line.
                int height = center + Math.Max(expressionDescent, subscriptCenter + Math.Max(variableDescent, c.finish[c.finishNum - 1].Size.Height - c.finish[c.finishNum - 1].Center) + limHeight / 2 - 3);
                int width = subscriptWidth + c.finish[c.finishNum - 3].Size.Width;
                int expressionCenter = c.finish[c.finishNum - 3].Center;
                int expressionX = Math.Max(subscriptWidth, limWidth);
                int expressionY = 0;
                int variableX = (subscriptWidth / 2) - (subscriptWidth / 2);
                // Both subscript items share one center line, so each is lowered by the gap
                // between the larger center and its own.
                int variableY = ((expressionCenter - 3) + limHeight / 2) + Math.Max(c.finish[c.finishNum - 2].Center, c.finish[c.finishNum - 1].Center) - c.finish[c.finishNum - 2].Center;
                c.DrawWizard(width, height, new System.Drawing.Point[]
                {
                    new System.Drawing.Point(expressionX, expressionY),
                    new System.Drawing.Point(variableX, variableY),
                    new System.Drawing.Point(variableX + c.finish[c.finishNum - 2].Size.Width + arrowWidth, ((expressionCenter - 3) + limHeight / 2) + Math.Max(c.finish[c.finishNum - 2].Center, c.finish[c.finishNum - 1].Center) - c.finish[c.finishNum - 1].Center)
                }, termIndex, expressionCenter);

            }
            else return false;
            return true;
        }

        public bool ProceedDrawing(object control, PaintEventArgs e, int drawIndex, ref bool bracket)
        {
            if (!(control is MathControl)) { return false; }
            MathControl c = (MathControl)control;
            // pm holds the mem indices of the node's children; pm[1] is the variable.
            if (c.mem[drawIndex].Text == "xcint" && c.mem[drawIndex].pm.Length == 2)
            {
                int startX = 5;
                // The sign's top is 12 px above the variable's center, clamped at 0 and made
                // relative to the node's own location, like every offset here.
                int startY = Math.Max(c.mem[c.mem[drawIndex].pm[1]].Location.Y + c.mem[c.mem[drawIndex].pm[1]].Center - 12, 0) - c.mem[drawIndex].Location.Y;
                // Seven segments trace the sign: a top hook, a stem from startY+1 to startY+24 and
                // a mirrored bottom hook.
                c.CustomLineDrawing(e, c.curLineClr, startX + 3, startY, startX + 4, startY + 2, drawIndex);
                c.CustomLineDrawing(e, c.curLineClr, startX + 1, startY, startX + 3, startY, drawIndex);
                c.CustomLineDrawing(e, c.curLineClr, startX + 1, startY, startX, startY + 1, drawIndex);
                c.CustomLineDrawing(e, c.curLineClr, startX, startY + 1, startX, startY + 24, drawIndex);
                c.CustomLineDrawing(e, c.curLineClr, startX, startY + 24, startX - 1, startY + 25, drawIndex);
                c.CustomLineDrawing(e, c.curLineClr, startX - 1, startY + 25, startX - 3, startY + 25, drawIndex);
                c.CustomLineDrawing(e, c.curLineClr, startX - 3, startY + 25, startX - 4, startY + 23, drawIndex);
                // d is right-aligned against the variable's left edge and centered vertically on
                // the node.
                c.CustomStringDrawing(e, "d", c.curFontClr, c.mem[c.mem[drawIndex].pm[1]].Location.X - (int)e.Graphics.MeasureString("d", c.Font).Width - c.mem[drawIndex].Location.X, c.mem[drawIndex].Center - (int)(e.Graphics.MeasureString("d", c.Font).Height / 2), drawIndex);
            }
            else if (c.mem[drawIndex].Text == "xclimit" && c.mem[drawIndex].pm.Length == 3)
            {
                // lim is centered over the span from the node's left edge to the right end of the
                // limit point (pm[2]), less 2 px.
                c.CustomStringDrawing(e, "lim", c.curFontClr, ((c.mem[c.mem[drawIndex].pm[2]].Location.X - c.mem[drawIndex].Location.X) + c.mem[c.mem[drawIndex].pm[2]].Size.Width) / 2 - (int)(e.Graphics.MeasureString("lim", c.Font).Width / 2) - 2, c.mem[drawIndex].Center - (int)(e.Graphics.MeasureString("lim", c.Font).Height / 2), drawIndex);
                int finishY = (c.mem[c.mem[drawIndex].pm[1]].Location.Y + c.mem[c.mem[drawIndex].pm[1]].Center) - c.mem[drawIndex].Location.Y;
                int finishX = c.mem[c.mem[drawIndex].pm[1]].Location.X + c.mem[c.mem[drawIndex].pm[1]].Size.Width - c.mem[drawIndex].Location.X;
                // The arrow starts 1 px right of the variable on its center line: an 8 px shaft
                // and two 3 px head strokes meeting at finishX+9, inside the 12 px gap reserved
                // earlier.
                c.CustomLineDrawing(e, c.curLineClr, finishX + 1, finishY, finishX + 9, finishY, drawIndex);
                c.CustomLineDrawing(e, c.curLineClr, finishX + 6, finishY + 3, finishX + 9, finishY, drawIndex);
                c.CustomLineDrawing(e, c.curLineClr, finishX + 6, finishY - 3, finishX + 9, finishY, drawIndex);
            }
            else { return false; }
            return true;
        }
        #endregion

        #region IPlugin Members

        string SMath.Manager.IPlugin.Name
        {
            get { return this.name; }
        }

        Version SMath.Manager.IPlugin.Version
        {
            get { return this.version; }
        }

        string SMath.Manager.IPlugin.Description
        {
            get { return this.description; }
        }

        string SMath.Manager.IPlugin.Author
        {
            get { return this.author; }
        }

        void SMath.Manager.IPlugin.Initialize()
        {
            name = "XCas Functions";
            version = new Version(0, 85);
            description = "XCas plugin for SMath Studio";
            author = "SMath";
            // These arities must match the argument counts tested in SpecialCalculation and in
            // both drawing methods.
            availableFunctions = new FunctionInfo[]{
                                                  new FunctionInfo("xcint", 2, "Inegral function",
                                                   FunctionSection.Custom),
                                                  new FunctionInfo("xcsolve", 2, "Solve function",
                                                   FunctionSection.Custom),
                                                  new FunctionInfo("xclimit", 3, "Limit function",
                                                   FunctionSection.Custom)
                                                  };
            impl = new PluginImplementation();
        }

        void SMath.Manager.IPlugin.Dispose()
        {
        }

        #endregion
    }
}
