/*
 * Runs a symbolic computation in an external cas.exe by exchanging text files kept beside the
 * plugin assembly. CommonFunction turns the terms into a command with FormatInput and writes it to
 * cas.txt. RunXCas then starts the process and polls TryToRead until Out.txt can be read. The
 * result is flattened by ProcessResult and parsed back into terms by FormatOutput. Every call on
 * an instance shares the three paths fixed in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using SMath.Manager;

namespace XCasPlugins
{
    class PluginImplementation
    {
        private string fileIn;
        private string fileOut;
        private string fileExe;
        private string currentDir;

        public PluginImplementation()
        {
            // Cuts the first module's full path after the last directory separator and keeps that
            // separator, so file names can be appended directly.
            currentDir = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            currentDir = currentDir.Substring(0, currentDir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            fileIn = currentDir + "cas.txt";
            fileOut = currentDir + "Out.txt";
            fileExe = currentDir + "cas.exe";
        }

        private void WriteToFile(string line)
        {
            StreamWriter file = new StreamWriter(fileIn);
            file.Write(line);
            file.Close();
        }

        private bool ProcessResult(ref string result)
        {
            // Drops everything up to and including the first CRLF, then deletes every later CRLF
            // pair; "a\r\nb\r\nc" becomes "bc". Always returns true.
            int index = result.IndexOf("\r\n");
            if (index >= 0)
            {
                index += 2;
                result = result.Remove(0, index);
            }

            index = result.IndexOf("\r\n");
            while (index >= 0)
            {
                result = result.Remove(index, 2);
                index = result.IndexOf("\r\n");
            }
            return true;
        }

        private bool TryToRead(string file, out string result)
        {
            bool res = false;
            result = "";
            try
            {
                if (File.Exists(file))
                {
                    // Waits briefly after the file appears; any exception while opening or reading
                    // is caught below and returned as false, so RunXCas polls again.
                    Thread.Sleep(100);

                    StringBuilder answerStringBuilder = new StringBuilder();
                    byte[] answerBuffer = new byte[10240];
                    int bytesCount = 0;

                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        do
                        {
                            bytesCount = fs.Read(answerBuffer, 0, answerBuffer.Length);
                            if (bytesCount > 0)
                                answerStringBuilder.Append(Encoding.UTF8.GetChars(answerBuffer, 0, bytesCount));
                        } while (bytesCount > 0);

                        fs.Close();
                    }
                    // Turns reversed LF-CR pairs into CRLF so that ProcessResult finds the line
                    // breaks.
                    answerStringBuilder = answerStringBuilder.Replace("\n\r", "\r\n");
                    result = answerStringBuilder.ToString();
                    res = ProcessResult(ref result);
                }
            }
            catch
            { res = false; }
            return res;
        }

        private bool RunXCas(out string result)
        {
            result = "";
            // Deletes the previous answer first, or TryToRead would return it at once.
            if (File.Exists(fileOut)) { File.Delete(fileOut); }
            Process p = new Process();
            p.StartInfo.FileName = fileExe;
            p.StartInfo.Arguments = "\"" + currentDir + "\"2";
            if (!p.Start()) { return false; }

            DateTime now = DateTime.Now;
            TimeSpan timeout = new TimeSpan(0, 0, 30);
            int sleepTime = 100;

            // Polls every 100 ms; after 30 seconds the process is killed if still running and the
            // call fails.
            while (!TryToRead(fileOut, out result))
            {
                if (DateTime.Now - now > timeout)
                {
                    if (!p.HasExited) { p.Kill(); }
                    return false;
                }
                Thread.Sleep(sleepTime);
            }
            return true;
        }

        Term[] FormatOutput(string value)
        {
            if (value == null) { return null; }
            // Only the text before the first space is parsed; an answer with no space yields null.
            int index = value.IndexOf(' ');
            if (index == -1) { return null; }
            value = value.Substring(0, index);
            value = value.Replace(',', LangSelection.fun);
            value = value.Replace('.', LangSelection.sep);
            value = value.Replace("[", "mat(");
            value = value.Replace("]", ")");
            Term[] res = Converter.ToTerms(value);
            // Each mat term gets its child count and 1 as extra operands, and its own child count
            // rises by 2; a two-element list gives 2, 1 and a mat term with 4 children. i then
            // moves past the inserted operands.
            for (int i = 0; i < res.Length; i++)
                if (res[i].Type == TermType.Function && res[i].Text == Function.Mat)
                {
                    res = Expression.Merge(res, new Term[] { new Term(res[i].ChildCount.ToString(), TermType.Operand, 0), 
                        new Term("1", TermType.Operand, 0), new Term(res[i].Text, res[i].Type, res[i].ChildCount + 2) }, i);
                    i += 2;
                }
            return res;
        }

        string FormatInput(Term[] value)
        {
            if (value == null) { return null; }
            string res = Converter.ToString(value);
            // Reverses FormatOutput's mapping: braces become parentheses, ∞ becomes infinity, and
            // SMath's decimal and argument separators become . and ,.
            res = res.Replace('{', '(');
            res = res.Replace('}', ')');
            res = res.Replace("∞", "infinity");
            res = res.Replace(LangSelection.sep, '.');
            res = res.Replace(LangSelection.fun, ',');
            return res;
        }

        public Term[] CommonFunction(string name, Term[][] args)
        {
            // For "int" with arguments x^2 and x this builds int(x^2,x); the trailing comma is
            // trimmed before the bracket closes.
            string command = name + "(";
            for (int i = 0; i < args.Length; i++)
            { command += FormatInput(args[i]) + ","; }
            command = command.TrimEnd(',') + ");";

            WriteToFile(command);

            string answer;

            // A failed or timed-out run, or an answer starting with undef, raises an
            // EvaluationException.
            if (!RunXCas(out answer)) { throw new EvaluationException(Error.ArrayMustContainSpecificTypeOfData); }
            if (answer.IndexOf("undef") == 0)
            {
                throw new EvaluationException(Error.ArrayMustContainSpecificTypeOfData);
            }

            return FormatOutput(answer);
        }
    }
}
