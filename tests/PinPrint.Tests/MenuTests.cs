/*
 * Runs the PinPrint menu commands and other PinMacro calls, then checks the dialogs they show and
 * what they open. The static constructor puts shell scripts named xdg-open and notepad.exe first
 * on PATH, and each script appends its name and argument to one record file. Opened starts a fresh
 * add-in for each call, runs the calls in a chosen UI culture, and then polls that file, because
 * opens finish outside the add-in.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PinPrintCom;
using PinPrintCom.Properties;
using Xunit;

namespace PinPrint.Tests
{
    /// <summary>
    /// The PinPrint menu's dialogs and links. Stand-ins for xdg-open and notepad.exe, first on
    /// PATH, record what they were asked to open.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// This file is shared by all tests. Opened deletes it before each run, so only that run's
        /// lines are read.
        /// </summary>
        private static readonly string Record;

        static MenuTests()
        {
            string bin = Path.Combine(Path.GetTempPath(), "pinprint-test-bin-" + Path.GetRandomFileName());
            Directory.CreateDirectory(bin);
            Record = Path.Combine(bin, "opened.txt");
            foreach (string name in new[] { "xdg-open", "notepad.exe" })
            {
                string script = Path.Combine(bin, name);
                // Each script appends a line of the form "name argument", and that is the form the
                // tests compare against.
                File.WriteAllText(script, "#!/bin/sh\necho \"" + name + " $1\" >> '" + Record + "'\n");
                // Waiting for chmod makes sure each script is executable before any test starts
                // it.
                System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            }
            // ':' separates PATH entries, and putting this folder first makes these scripts win
            // over programs with the same names.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Starts the add-in, runs the calls in the given UI culture and returns what was opened,
        /// waiting for the expected number of opens (they run apart from the add-in).
        /// </summary>
        private static string[] Opened(int expected, string culture, Action<PinMacro> calls, out Ui ui, params Action<Form>[] answers)
        {
            File.Delete(Record);
            ui = Ui.Run(() =>
            {
                Host.MakeDB();
                PinMacro macro = Host.Start().Macro;
                // The culture is set after start, just before the calls, because the link commands
                // behave differently outside Japanese.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                calls(macro);
            }, answers);
            string[] opened = new string[0];
            // Polls up to 50 times, 100 ms apart (about 5 s), and stops once the expected number
            // of lines has appeared.
            for (int i = 0; i < 50 && opened.Length < expected; i++, Thread.Sleep(100))
                opened = File.Exists(Record) ? File.ReadAllLines(Record) : opened;
            // The extra 300 ms lets any opens beyond the expected count arrive, so surplus opens
            // still show up in the result.
            Thread.Sleep(300);
            return File.Exists(Record) ? File.ReadAllLines(Record) : opened;
        }

        [Fact]
        public void OptionDialogSavesTheSevenSettingsOnOkOnly()
        {
            Settings saved = new Settings();
            int std = Settings.Default.StdRateIndex, bold = Settings.Default.BoldRateIndex;
            bool error = Settings.Default.ContinueError, print = Settings.Default.DispPrint, label = Settings.Default.DispLabel;
            bool dialog = Settings.Default.DispPrintDialog, breaks = Settings.Default.DispPageBreaks;
            string shown = null;
            Action<Form> change = form =>
            {
                Func<string, Control> c = name => form.Controls[name];
                // Records the values the dialog starts with (both rate indexes, the five check
                // boxes and the DB label) before changing every one of them.
                shown = ((ComboBox)c("cmbStdRate")).SelectedIndex + "," + ((ComboBox)c("cmbBoldRate")).SelectedIndex + "," +
                        string.Join(",", new[] { "chkContinueError", "chkDispPrint", "chkDispLabel", "chkDispPrintDialog", "chkDispPageBreaks" }
                            .Select(n => ((CheckBox)c(n)).Checked)) + "," + c("lblFontDB").Text;
                ((ComboBox)c("cmbStdRate")).SelectedIndex = 0;
                ((ComboBox)c("cmbBoldRate")).SelectedIndex = 10;
                foreach (string n in new[] { "chkContinueError", "chkDispPrint", "chkDispLabel", "chkDispPrintDialog", "chkDispPageBreaks" })
                    ((CheckBox)c(n)).Checked = !((CheckBox)c(n)).Checked;
            };
            try
            {
                PinMacro macro = null;
                Ui cancelled;
                Opened(0, "ja-JP", m => { macro = m; m.OptionMenuProc("mniOption"); }, out cancelled,
                    form => { change(form); ((Button)form.Controls["CancelBtn"]).PerformClick(); });
                // The label is expected to show the DB name, Version and today's date in
                // yyyy.MM.dd form.
                Assert.Equal(std + "," + bold + "," + string.Join(",", new[] { error, print, label, dialog, breaks }) + "," +
                             PinUtil.GetMessage("FontDB") + " " + PinUtil.GetMessage("Version") + ": " + DateTime.Today.ToString("yyyy.MM.dd"), shown);
                // Cancel must leave both the stored settings and what the macro reports unchanged.
                Assert.Equal(std, Settings.Default.StdRateIndex);
                Assert.Equal(error, macro.IsContinueError());

                Ui ok;
                Opened(0, "ja-JP", m => { macro = m; m.OptionMenuProc("mniOption"); }, out ok,
                    form => { change(form); ((Button)form.Controls["OKBtn"]).PerformClick(); });
                // After OK, each of the five check-box settings reported by the macro is flipped.
                Assert.Equal(new[] { !error, !label, !print, !dialog, !breaks },
                    new[] { macro.IsContinueError(), macro.IsDispLabel(), macro.IsDispPrint(), macro.IsDispPrintDialog(), macro.IsDispPageBreaks() });
                // With indexes 0 and 10, the plain size becomes 9.26 × 0.95 = 8.797 and the styled
                // size becomes 9.11 × 1.05 = 9.5655.
                Assert.Equal(9.26 * 0.95, macro.GetFontSize("ＭＳ Ｐゴシック", 10, false, false), 6);
                Assert.Equal(9.11 * 1.05, macro.GetFontSize("ＭＳ Ｐゴシック", 10, true, false), 6);
                // A new Settings object reads the stored values, which shows that OK saved them
                // rather than only setting them in memory.
                Settings again = new Settings();
                Assert.Equal(new object[] { 0, 10, !error, !print, !label, !dialog, !breaks },
                    new object[] { again.StdRateIndex, again.BoldRateIndex, again.ContinueError, again.DispPrint, again.DispLabel, again.DispPrintDialog, again.DispPageBreaks });
            }
            finally
            {
                // Restores the seven values and saves them, so later tests start from the previous
                // settings.
                Settings.Default.StdRateIndex = std;
                Settings.Default.BoldRateIndex = bold;
                Settings.Default.ContinueError = error;
                Settings.Default.DispPrint = print;
                Settings.Default.DispLabel = label;
                Settings.Default.DispPrintDialog = dialog;
                Settings.Default.DispPageBreaks = breaks;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void VersionDialogShowsTheAppAndTheUnpaidBatteryWithItsChargeButton()
        {
            string app = null, state = null;
            bool chargeVisible = false;
            Ui ui;
            Opened(0, "ja-JP", m => m.OptionMenuProc("mniVersion"), out ui,
                Ui.Click("btnCharge", form =>
                {
                    app = form.Controls["lblApp"].Text;
                    state = form.Controls["lblDenchiInfo"].Text;
                    chargeVisible = form.Controls["btnCharge"].Visible;
                    form.DialogResult = DialogResult.OK;
                }),
                Ui.Press(DialogResult.OK));

            Assert.Equal("Pinプリント ver 1.0.0", app);
            // The battery label must match the manager's state text, and the charge button must be
            // visible while the battery is unpaid.
            Assert.Equal(SoftDenchiForm.Instance.SoftDenchiMan.GetSoftDenchiStateString(), state);
            Assert.True(chargeVisible);
            // Two items are expected. The second comes from the code entry dialog, whose text says
            // it accepts no code.
            Assert.Equal(2, ui.Seen.Count);
            Assert.Contains("accepts no code", ui.Seen[1]);
        }

        [Fact]
        public void LinksAskOutsideJapaneseAndOpenThroughTheDesktop()
        {
            Ui ui;
            // In en-US, mniHp first asks the Check_JapLang001 question and opens its page after
            // OK. The next link is answered with Cancel, so one open and two items in ui.Seen are
            // expected.
            string[] opened = Opened(1, "en-US", m =>
            {
                m.OptionMenuProc("mniHp");
                m.OptionMenuProc("mniSuport");
                m.OptionMenuProc("mniNothing");
            }, out ui, Ui.Press(DialogResult.OK), Ui.Press(DialogResult.Cancel));
            Assert.Equal(new[] { "xdg-open http://www.software-vendor.example/pittari/" }, opened);
            Assert.Equal(2, ui.Seen.Count);
            Assert.Contains(PinUtil.GetMessage("Check_JapLang001"), ui.Seen[0]);

            // In ja-JP, each of the three commands opens once without any question.
            opened = Opened(3, "ja-JP", m =>
            {
                m.OptionMenuProc("mniHelp");
                m.OptionMenuProc("mniRegUser");
                m.OptionMenuProc("mniBuySD");
            }, out ui);
            Assert.Empty(ui.Seen);
            // The three opens run side by side, so they may be recorded in any order.
            Assert.Equal(new[] { "xdg-open " + PinUtil.HelpFilePath, "xdg-open http://www.software-vendor.example/pittari/modules/inquirysp2/",
                "xdg-open http://www.software-vendor.example/pittari/modules/tinyd0/index.php?id=3" }.OrderBy(s => s), opened.OrderBy(s => s));
        }

        [Fact]
        public void HelpWithoutTheUsersGuideSaysFileNotFound()
        {
            // The user's guide is moved aside here and moved back in finally, so other tests still
            // find it.
            string guide = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PinDefine.USERS_GUIDE);
            File.Move(guide, guide + ".away");
            try
            {
                Ui ui;
                Assert.Empty(Opened(0, "ja-JP", m => m.OptionMenuProc("mniHelp"), out ui, Ui.Press(DialogResult.OK)));
                // Without the guide, mniHelp opens nothing and shows File_Not_Found with
                // HelpFilePath.
                Assert.Contains(PinUtil.GetMessage("File_Not_Found", PinUtil.HelpFilePath), Assert.Single(ui.Seen));
            }
            finally
            {
                File.Move(guide + ".away", guide);
            }
        }

        [Fact]
        public void ShowLogOpensTodaysLog()
        {
            Ui ui;
            string[] opened = Opened(2, "en-US", m => { m.OptionMenuProc("mniShowLog"); m.ShowErrorLog(); }, out ui);
            // The log path is built with backslashes and then converted to slashes, to match the
            // argument the script records.
            string log = (Host.LogFolder + @"\" + DateTime.Today.ToString("yyyyMMdd") + ".log").Replace('\\', '/');
            Assert.Equal(new[] { "xdg-open " + log, "xdg-open " + log }, opened);
            Assert.Empty(ui.Seen);
        }

        [Fact]
        public void ShowFontDBCsvOpensTheLoadedDBAsCsvInNotepad()
        {
            Ui ui;
            string[] opened = Opened(1, "ja-JP", m => m.ShowFontDBCsv(), out ui);
            // ShowFontDBCsv writes the loaded DB as a CSV under FONTDB_CSV_NAME in the temp folder
            // and opens it with notepad.exe. Its lines must equal the shipped FontDB.csv, so the
            // DB round-trips to CSV.
            string csv = Path.Combine(Path.GetTempPath(), PinFontDB.FONTDB_CSV_NAME);
            Assert.Equal(new[] { "notepad.exe " + csv }, opened);
            Assert.Equal(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FontDB.csv")), File.ReadAllLines(csv));

            // Deleting the DB file after start makes the command show NotFound_FontDB with that
            // path and open nothing.
            Assert.Empty(Opened(0, "ja-JP", m => { File.Delete(PinUtil.FontDBFilePath); m.ShowFontDBCsv(); }, out ui, Ui.Press(DialogResult.OK)));
            Assert.Contains(PinUtil.GetMessage("NotFound_FontDB", PinUtil.FontDBFilePath), Assert.Single(ui.Seen));
        }

        [Fact]
        public void PasswordDialogsGiveTheTypedTextOrNull()
        {
            string typed = "x", cancelled = "x";
            object typed2 = null;
            bool same = false;
            Ui ui;
            Opened(0, "ja-JP", m =>
            {
                // Typed text is returned and Cancel gives null. The second form hands the text
                // back through its out parameter.
                typed = m.ShowInputPasswordForm("first", "second");
                cancelled = m.ShowInputPasswordForm("first", "second");
                m.ShowInputPasswordForm2("third", "fourth", true, out typed2, ref same);
            }, out ui, Ui.Type("abc"), Ui.Press(DialogResult.Cancel), Ui.Type("def"));

            Assert.Equal("abc", typed);
            Assert.Null(cancelled);
            Assert.Equal("def", typed2);
            // The prompts passed in must appear in the dialog texts, the first call's in the first
            // item and the third call's in the third.
            Assert.Contains("first", ui.Seen[0]);
            Assert.Contains("fourth", ui.Seen[2]);
        }
    }
}
