// The example does Excel's part, and no more: it connects the add-in to the stand-in Excel and
// makes the calls that the workbook macros make, read from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PinPrintCom;
using Excel = Microsoft.Office.Interop.Excel;

namespace PinPrintExample
{
    /// <summary>
    /// Runs the add-in from the console in one of two modes: with "makedb" it builds the font DB
    /// files, otherwise it opens an optional workbook, starts the add-in and feeds each non-blank
    /// standard-input line to Call until input ends. Call tokenises a line, looks up the
    /// IPinPrintMacro member by name, converts the tokens to its parameter types and invokes it on
    /// the add-in's macro object. Failures of a single call are printed, so the loop goes on.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Excel.Application xlsApp = new Excel.Application();
            // makedb is checked before any workbook is opened, so it is never taken as a book
            // path; a second argument is the CSV to read.
            if (args.Length > 0 && args[0] == "makedb")
                return MakeDB(xlsApp, args.Length > 1 ? args[1] : null);

            // BOOK [PASSWORD]: the password is what the user would type when Excel opens the book.
            if (args.Length > 0)
                xlsApp.Workbooks.Open(args[0], Password: args.Length > 1 ? args[1] : Type.Missing);
            PinAddIn addIn = new PinAddIn(xlsApp);
            // The loop below runs even when InitPinPrint returns false.
            Console.WriteLine("InitPinPrint = " + addIn.Macro.InitPinPrint());

            string szLine;
            while ((szLine = Console.ReadLine()) != null)
            {
                // Blank lines would give no tokens, and lstToken[0] in Call is read outside its
                // try.
                if (szLine.Trim() != "")
                    Call(addIn.Macro, szLine);
            }
            addIn.Close();
            return 0;
        }

        /// <summary>
        /// Builds the font DB from CSV into the add-in's data folder.
        /// </summary>
        private static int MakeDB(Excel.Application xlsApp, string szCsv)
        {
            PinAddIn addIn = new PinAddIn(xlsApp);
            PinDefine.AddIn = addIn;
            if (szCsv == null)
                szCsv = Path.Combine(PinUtil.InstalledDirPath, PinFontDB.FONTDB_CSV_NAME);
            // CreateFile writes into this folder; CreateDirectory does nothing if it already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(PinUtil.FontDBFilePath));
            PinFontDB fontDB = addIn.GetFontDB();
            // The DB version is today's date formatted as year.month.day.
            fontDB.CreateFile(szCsv, PinUtil.FontDBFilePath, DateTime.Today.ToString("yyyy.MM.dd"));
            // The temporary INI only feeds CreateInfFile and is deleted even if either call
            // throws.
            string szIni = Path.GetTempFileName();
            try
            {
                fontDB.CreateIniFile(szIni);
                fontDB.CreateInfFile(szIni, PinUtil.FontDBInfPath);
            }
            finally
            {
                File.Delete(szIni);
            }
            Console.WriteLine("Font DB " + fontDB.Version + ": " + PinUtil.FontDBFilePath + ", " + PinUtil.FontDBInfPath);
            return 0;
        }

        /// <summary>
        /// Calls an IPinPrintMacro member by name: "Name arg1 "arg 2" ...". Out parameters take no
        /// argument; what the call returns, and its out and ref values, are printed.
        /// </summary>
        private static void Call(PinMacro macro, string szLine)
        {
            // A quoted run becomes one token without its quotes, anything else splits at white
            // space: Foo a "b c" gives Foo, a and b c.
            List<string> lstToken = Regex.Matches(szLine, "\"([^\"]*)\"|(\\S+)")
                .Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            string szName = lstToken[0];
            try
            {
                // The lookup is case-sensitive; an overloaded name throws AmbiguousMatchException,
                // which the catch prints.
                MethodInfo method = typeof(IPinPrintMacro).GetMethod(szName);
                if (method == null)
                    throw new MissingMethodException(typeof(IPinPrintMacro).Name, szName);
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                int nToken = 1;
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Out parameters consume no token and stay null until Invoke fills them.
                    if (parameters[i].IsOut)
                        continue;
                    // A by-ref type is T&; conversion needs T.
                    Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                    // Tokens beyond the last parameter are ignored.
                    if (nToken >= lstToken.Count)
                        throw new ArgumentException("missing argument: " + parameters[i].Name);
                    // For example, "3" becomes int 3; a token that cannot convert throws
                    // FormatException, which is printed.
                    values[i] = (type == typeof(object)) ? lstToken[nToken++] : Convert.ChangeType(lstToken[nToken++], type);
                }
                // Invoke writes out and ref results back into values, which the loop below prints.
                object result = method.Invoke(macro, values);
                Console.WriteLine(szName + " = " + (method.ReturnType == typeof(void) ? "(void)" : Show(result)));
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef)
                        Console.WriteLine("  " + parameters[i].Name + " = " + Show(values[i]));
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the macro arrive wrapped in TargetInvocationException.
                Exception inner = (ex is TargetInvocationException) ? ex.InnerException : ex;
                Console.WriteLine(szName + " failed: " + inner.Message);
            }
        }

        private static string Show(object value)
        {
            return (value == null) ? "null" : value.ToString();
        }
    }
}
