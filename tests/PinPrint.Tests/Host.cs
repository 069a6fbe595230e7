using System;
using System.IO;
using PinPrintCom;
using Excel = Microsoft.Office.Interop.Excel;

namespace PinPrint.Tests
{
    /// <summary>
    /// Starts the add-in as the example does; call from Ui.Run.
    /// </summary>
    public static class Host
    {
        /// <summary>Runs PinPrintExample.exe with these arguments and standard input; returns its output.</summary>
        public static string Example(string input, params string[] args)
        {
            TextReader oldIn = Console.In;
            Console.SetIn(new StringReader(input));
            try { return Capture(() => PinPrintExample.Program.Main(args)); }
            finally { Console.SetIn(oldIn); }
        }

        /// <summary>Runs the action and returns what it wrote to standard output.</summary>
        public static string Capture(Action action)
        {
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(oldOut); }
            return output.ToString();
        }

        /// <summary>Builds the font DB with the example's makedb from the shipped FontDB.csv.</summary>
        public static void MakeDB()
        {
            Example("", "makedb");
        }

        /// <summary>Connects the add-in to a stand-in Excel and initialises it, as the macro book does.</summary>
        public static PinAddIn Start(Excel.Application xlsApp = null)
        {
            PinAddIn addIn = new PinAddIn(xlsApp ?? new Excel.Application());
            if (!addIn.Macro.InitPinPrint())
                throw new InvalidOperationException("InitPinPrint failed");
            return addIn;
        }

        public static string LogFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SoftAdvance\PinPrint\PinPrintCom\Log"; }
        }
    }
}
