/*
 * Runs the PinPrint macro end to end on a workbook described by a small text file, then checks
 * what was printed, which dialogs appeared and what was left behind. Each test writes the book
 * text to a fresh temporary folder. PinPrint then opens the book inside Ui.Run, starts the add-in
 * and calls the macro a given number of times while capturing output. Afterwards it records the
 * temp folder and the registry trusted-location subkeys. The scripted answers are used in order by
 * the modal dialogs the macro opens, and Lines filters the captured text before any assertion.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using PinPrintCom;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace PinPrint.Tests
{
    /// <summary>
    /// PinPrint through PinAddIn, PinMacro, PinExcel and the Excel stand-in.
    /// </summary>
    public class PinPrintTests
    {
        /// <summary>
        /// The subkeys of this key are read after each run, and the print test expects none to
        /// remain.
        /// </summary>
        private const string TrustedLocations = @"Software\Microsoft\Office\14.0\Excel\Security\Trusted Locations";

        /// <summary>
        /// In this book template, {0} inserts extra book lines such as a Password entry and {1}
        /// sets Sheet1's Protect value. Sheet1 and Sheet2 are selected but Sheet3 is not, so only
        /// two sheets are expected to print.
        /// </summary>
        private const string TwoSheets = "[Book]\n{0}[Sheet1]\nPages=2\nProtect={1}\nSelected=1\nLeftHeader=&Z&F\nCenterFooter=&F\nOrientation=2\n" +
                                         "[Sheet2]\nPages=1\nSelected=1\nRightHeader=&F\n[Sheet3]\nPages=3\n";

        /// <summary>
        /// Collects results on the UI thread so the test thread can assert on them once Ui.Run has
        /// joined.
        /// </summary>
        private sealed class Run
        {
            public Ui Ui;
            public string Printed;
            public Excel.Workbook Book;
            public Excel.Application App;
            public string TempFolder;
            public string[] TrustedAfter;
        }

        /// <summary>
        /// A null password becomes Type.Missing for Workbooks.Open. times repeats the macro within
        /// one session, so a cached password can be checked on the later calls.
        /// </summary>
        private static Run PinPrint(string bookText, string password, string mode, int times, params Action<Form>[] answers)
        {
            // A random folder per run lets every test use the same name, Book.xls.
            string path = Path.Combine(Path.GetTempPath(), "pinprint-test-" + Path.GetRandomFileName(), "Book.xls");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, bookText);
            Run run = new Run();
            run.Ui = Ui.Run(() =>
            {
                Host.MakeDB();
                run.App = new Excel.Application();
                run.Book = run.App.Workbooks.Open(path, Password: password ?? Type.Missing);
                PinAddIn addIn = Host.Start(run.App);
                // Each selected sheet adds one captured line per call, so two calls over two
                // sheets give four lines.
                run.Printed = Host.Capture(() => { for (int i = 0; i < times; i++) addIn.Macro.PinPrint(mode); });
                run.TempFolder = new PinExcel().GetTempFolderPath();
                // A missing key yields an empty array instead of null, so Assert.Empty holds in
                // both cases.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TrustedLocations))
                    run.TrustedAfter = key == null ? new string[0] : key.GetSubKeyNames();
            }, answers);
            return run;
        }

        private static string[] Lines(string printed)
        {
            // Drops blank lines and any line ending in user.config, which leaves only the print
            // records.
            return printed.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => !l.EndsWith("user.config")).ToArray();
        }

        [Fact]
        public void PrintPrintsTheSelectedSheetsOnceWithTheSourceHeadersAndCleansUp()
        {
            // With Protect set to QuavoVio no dialog appears. Headers come back expanded, so &Z&F
            // becomes folder plus file name. The copy is closed and deleted, and no trusted
            // location remains.
            Run run = PinPrint(string.Format(TwoSheets, "", "QuavoVio"), null, "Print", 1);

            string folder = run.Book.Path + "\\";
            Assert.Equal(new[] {
                "Print\tBook_Pin3.xls\tSheet1\tpages=2\tLeftHeader=" + folder + "Book.xls\tCenterFooter=Book.xls",
                "Print\tBook_Pin3.xls\tSheet2\tpages=1\tRightHeader=Book.xls" }, Lines(run.Printed));
            Assert.Empty(run.Ui.Seen);
            Assert.Equal(new[] { "Book.xls" }, run.App.Workbooks.Cast<Excel.Workbook>().Select(b => b.Name));
            Assert.False(File.Exists(Path.Combine(run.TempFolder, "Book_Pin3.xls")));
            Assert.Empty(run.TrustedAfter);
        }

        [Fact]
        public void PreviewCopiesThePageSetupBackWithTheHeaderCodes()
        {
            // In preview mode the source sheets must end up with the original header codes and
            // orientation rather than expanded text.
            Run run = PinPrint(string.Format(TwoSheets, "", "QuavoVio"), null, "Preview", 1);

            Assert.Equal(2, Lines(run.Printed).Count(l => l.StartsWith("Preview\tBook_Pin3.xls\t")));
            Excel.PageSetup ps = ((Excel.Worksheet)run.Book.Worksheets["Sheet1"]).PageSetup;
            Assert.Equal("&Z&F", ps.LeftHeader);
            Assert.Equal("&F", ps.CenterFooter);
            Assert.Equal("2", ps.Orientation);
            Assert.Equal("&F", ((Excel.Worksheet)run.Book.Worksheets["Sheet2"]).PageSetup.RightHeader);
            Assert.Single(run.App.Workbooks.Cast<Excel.Workbook>());
        }

        [Fact]
        public void ShowLeavesTheCopyOpenAndPrintsNothing()
        {
            Run run = PinPrint(string.Format(TwoSheets, "", "QuavoVio"), null, "Show", 1);

            Assert.Empty(Lines(run.Printed));
            Excel.Workbook copy = run.App.ActiveWorkbook;
            Assert.Equal("Book_Pin3.xls", copy.Name);
            Assert.Equal("Sheet1", ((Excel.Worksheet)copy.ActiveSheet).Name);
            Assert.True(File.Exists(Path.Combine(run.TempFolder, "Book_Pin3.xls")));
        }

        [Fact]
        public void BookPasswordIsAskedAgainWhenWrongThenCached()
        {
            // The answers are the wrong password, then OK on the error message, then the right
            // password. The second macro call raises no prompt, so two runs show three dialogs.
            Run run = PinPrint(string.Format(TwoSheets, "Password=secret\n", "QuavoVio"), "secret", "Print", 2,
                Ui.Type("wrong"), Ui.Press(DialogResult.OK), Ui.Type("secret"));

            Assert.Equal(4, Lines(run.Printed).Length);
            Assert.Equal(3, run.Ui.Seen.Count);
            Assert.Contains(PinUtil.GetMessage("FilePassword"), run.Ui.Seen[0]);
            Assert.Contains(PinUtil.GetMessage("PasswordError"), run.Ui.Seen[1]);
            Assert.Contains(PinUtil.GetMessage("DispFileNameFormat", "Book.xls"), run.Ui.Seen[2]);
        }

        [Fact]
        public void CancelledBookPasswordPrintsNothing()
        {
            Run run = PinPrint(string.Format(TwoSheets, "Password=secret\n", "QuavoVio"), "secret", "Print", 1, Ui.Press(DialogResult.Cancel));

            Assert.Empty(Lines(run.Printed));
            Assert.Contains(PinUtil.GetMessage("FilePassword"), Assert.Single(run.Ui.Seen));
            Assert.Single(run.App.Workbooks.Cast<Excel.Workbook>());
        }

        [Fact]
        public void SheetPasswordOtherThanTheDefaultIsAskedAndCancelPrintsNothing()
        {
            // A Protect value other than QuavoVio raises a sheet-password prompt, and cancelling
            // it stops every print.
            Run typed = PinPrint(string.Format(TwoSheets, "", "other"), null, "Print", 1, Ui.Type("other"));
            Assert.Equal(2, Lines(typed.Printed).Length);
            Assert.Contains(PinUtil.GetMessage("DispSheetNameFormat", "Sheet1"), Assert.Single(typed.Ui.Seen));

            Run cancelled = PinPrint(string.Format(TwoSheets, "", "other"), null, "Print", 1, Ui.Press(DialogResult.Cancel));
            Assert.Empty(Lines(cancelled.Printed));
            Assert.Contains(PinUtil.GetMessage("SheetPassword"), Assert.Single(cancelled.Ui.Seen));
        }

        [Fact]
        public void SheetsWithoutPagesAreNotPrinted()
        {
            // A book whose only sheet has Pages=0 raises the Failed_Print_005 message, which is
            // answered with OK.
            Run run = PinPrint("[Book]\n[Empty]\nPages=0\n", null, "Print", 1, Ui.Press(DialogResult.OK));

            Assert.Empty(Lines(run.Printed));
            Assert.Contains(PinUtil.GetMessage("Failed_Print_005"), Assert.Single(run.Ui.Seen));
        }
    }
}
