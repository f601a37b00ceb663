// Stand-in for SMath Studio's SMath.Control: a control that lays out and paints one expression, and asks the plug-in
// to prepare and draw the functions it knows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SMath.Manager;

namespace SMath.Control
{
    /// <summary>A laid out part of the expression: a text, or a plug-in's function with its children (pm).</summary>
    public class DrawItem
    {
        public string Text;
        public int[] pm = new int[0];
        public Point Location;
        public int Center;
        public Size Size;
        internal int firstTerm;
    }

    public class MathControl : System.Windows.Forms.Control
    {
        #region Fields

        public Term[] Terms;
        public List<DrawItem> finish = new List<DrawItem>();
        public List<DrawItem> mem = new List<DrawItem>();
        public Color curFontClr = Color.Black;
        public Color curLineClr = Color.Black;
        IPluginFunctionsExtension plugin;

        #endregion

        public int finishNum
        {
            get { return finish.Count; }
        }

        /// <summary>Lays out the terms (postfix) as a stack of finished items; the plug-in prepares its own functions.</summary>
        public MathControl(IPluginFunctionsExtension plugin, Term[] terms)
        {
            this.plugin = plugin;
            Terms = terms;
            BackColor = Color.White;
            Graphics g = Graphics.FromImage(new Bitmap(1, 1));
            for (int i = 0; i < terms.Length; i++)
            {
                if (terms[i].Type == TermType.Function && plugin.PrepareDrawing(this, i)) { continue; }
                int count = terms[i].ChildCount;
                int first = count == 0 ? i : finish[finishNum - count].firstTerm;
                Term[] part = new Term[i + 1 - first];
                Array.Copy(terms, first, part, 0, part.Length);
                finish.RemoveRange(finishNum - count, count);
                DrawItem item = new DrawItem { Text = Converter.ToString(part), firstTerm = first };
                item.Size = Size.Ceiling(g.MeasureString(item.Text, Font));
                item.Center = item.Size.Height / 2;
                Add(item);
            }
            Place(finish[0], new Point(4, 4));
            Size = finish[0].Size + new Size(8, 8);
        }

        void Add(DrawItem item)
        {
            finish.Add(item);
            mem.Add(item);
        }

        /// <summary>Makes the term's item and places the last points.Length finished items inside it.</summary>
        public void DrawWizard(int width, int height, Point[] points, int termIndex, int center)
        {
            DrawItem item = new DrawItem { Text = Terms[termIndex].Text, Size = new Size(width, height), Center = center };
            int first = finishNum - points.Length;
            item.pm = new int[points.Length];
            item.firstTerm = finish[first].firstTerm;
            for (int k = 0; k < points.Length; k++)
            {
                finish[first + k].Location = points[k];
                item.pm[k] = mem.IndexOf(finish[first + k]);
            }
            finish.RemoveRange(first, points.Length);
            Add(item);
        }

        /// <summary>Turns the Locations, relative to the parent's while laid out, into the control's.</summary>
        void Place(DrawItem item, Point origin)
        {
            item.Location = new Point(origin.X + item.Location.X, origin.Y + item.Location.Y);
            foreach (int child in item.pm) { Place(mem[child], item.Location); }
        }

        #region Drawing

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PaintItem(e, mem.IndexOf(finish[0]));
        }

        /// <summary>A text item is drawn here; an item with children is the plug-in's to draw.</summary>
        void PaintItem(PaintEventArgs e, int index)
        {
            bool bracket = false;
            if (mem[index].pm.Length > 0) { plugin.ProceedDrawing(this, e, index, ref bracket); }
            else { CustomStringDrawing(e, mem[index].Text, curFontClr, 0, 0, index); }
            foreach (int child in mem[index].pm) { PaintItem(e, child); }
        }

        public void CustomLineDrawing(PaintEventArgs e, Color color, int x1, int y1, int x2, int y2, int drawIndex)
        {
            Point l = mem[drawIndex].Location;
            using (Pen pen = new Pen(color)) { e.Graphics.DrawLine(pen, l.X + x1, l.Y + y1, l.X + x2, l.Y + y2); }
        }

        public void CustomStringDrawing(PaintEventArgs e, string text, Color color, int x, int y, int drawIndex)
        {
            Point l = mem[drawIndex].Location;
            using (Brush brush = new SolidBrush(color)) { e.Graphics.DrawString(text, Font, brush, l.X + x, l.Y + y); }
        }

        #endregion
    }
}
