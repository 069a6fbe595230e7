/*
 * Drives the add-in end to end through PinMacro, mostly after Host.MakeDB has rebuilt the font DB
 * and Host.Start or the example program has initialised it. Tests that damage the DB or its .inf
 * file rebuild it afterwards, because later tests read the same files at PinUtil's fixed paths.
 * Results are checked through return values, the example's printed lines, files on disk and the
 * items in ui.Seen.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PinPrintCom;
using PinPrintCom.Properties;
using Xunit;

namespace PinPrint.Tests
{
    /// <summary>
    /// The add-in's jobs through PinAddIn and PinMacro, as the example starts them.
    /// </summary>
    public class AddInTests
    {
        [Fact]
        public void ExampleMakesTheDBAndCallsTheMacroByName()
        {
            string output = null, tampered = null;
            Ui ui = Ui.Run(() =>
            {
                Host.MakeDB();
                // Each input line names a macro and its arguments, and the example prints one line
                // per call. Void calls print "(void)", null results print "null", and an unknown
                // name prints a failed line.
                output = Host.Example(string.Join("\n",
                    "GetFontSize \"ＭＳ Ｐゴシック\" 10 false false",
                    "RegistPassword book secret", "GetPassword book", "UnRegistPassword book", "GetPassword book",
                    "NoSuchCall 1"));

                // Flipping bits in one byte of the DB file must make the next start refuse it. The
                // MakeDB call that follows restores a valid file for later tests.
                byte[] data = File.ReadAllBytes(PinUtil.FontDBFilePath);
                data[1] ^= 0x20;
                File.WriteAllBytes(PinUtil.FontDBFilePath, data);
                tampered = Host.Example("");
                Host.MakeDB();
            }, Ui.Press(DialogResult.OK));

            // Lines ending in user.config are left out of the comparison, and the remaining lines
            // must match in order. The second GetPassword gives null because UnRegistPassword has
            // removed the entry.
            Assert.Equal(new[] { "InitPinPrint = True", "GetFontSize = 9.26", "RegistPassword = (void)", "GetPassword = secret",
                "UnRegistPassword = (void)", "GetPassword = null", "NoSuchCall failed: Method 'IPinPrintMacro.NoSuchCall' not found." },
                output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => !l.EndsWith("user.config")));
            Assert.Contains("InitPinPrint = False", tampered);
            // The damaged DB must leave exactly one item in ui.Seen, and that item must contain
            // the Failed_LoadDB_002 message.
            Assert.Contains(PinUtil.GetMessage("Failed_LoadDB_002"), Assert.Single(ui.Seen));
        }

        [Fact]
        public void InitPinPrintWarnsAndFailsWithoutTheDB()
        {
            bool result = true;
            Ui ui = Ui.Run(() =>
            {
                Host.MakeDB();
                // Without the .inf file, InitPinPrint must return false and show NotFound_FontDB
                // with that path. The finally block rebuilds the files even if the call throws.
                File.Delete(PinUtil.FontDBInfPath);
                try { result = new PinAddIn(new Microsoft.Office.Interop.Excel.Application()).Macro.InitPinPrint(); }
                finally { Host.MakeDB(); }
            }, Ui.Press(DialogResult.OK));

            Assert.False(result);
            Assert.Contains(PinUtil.GetMessage("NotFound_FontDB", PinUtil.FontDBInfPath), Assert.Single(ui.Seen));
        }

        [Fact]
        public void GetFontSizeUsesTheDBRatesStylesCustomRatesAndClamp()
        {
            PinMacro macro = null;
            Ui.Run(() => { Host.MakeDB(); macro = Host.Start().Macro; });
            const string font = "ＭＳ Ｐゴシック";

            Assert.Equal(9.26, macro.GetFontSize(font, 10, false, false), 6);
            // The expected 11-point size averages two rates: (0.926 + 0.922) / 2 = 0.924, and
            // 0.924 × 11 = 10.164.
            Assert.Equal((0.926 + 0.922) / 2 * 11, macro.GetFontSize(font, 11, false, false), 6);
            // A font that is missing from the DB still gets a size: 0.926 × 20 = 18.52.
            Assert.Equal(0.926 * 20, macro.GetFontSize("Unknown", 20, false, false), 6);
            Assert.Equal(9.11, macro.GetFontSize(font, 10, true, false), 6);
            Assert.Equal(9.18, macro.GetFontSize(font, 10, false, true), 6);
            Assert.Equal(9.04, macro.GetFontSize(font, 10, true, true), 6);
            // Results are clamped, so 0.5 rises to 1.0 and 500 falls to 409.
            Assert.Equal(1.0, macro.GetFontSize(font, 0.5, false, false));
            Assert.Equal(409.0, macro.GetFontSize(font, 500, false, false));

            // The rate indexes are global settings, so they are saved here and put back in
            // finally.
            int std = Settings.Default.StdRateIndex, bold = Settings.Default.BoldRateIndex;
            try
            {
                Settings.Default.StdRateIndex = 0;
                Settings.Default.BoldRateIndex = 10;
                // Index 0 scales the plain size by 0.95, giving 9.26 × 0.95 = 8.797. Index 10
                // scales the styled size by 1.05, giving 9.18 × 1.05 = 9.639.
                Assert.Equal(9.26 * 0.95, macro.GetFontSize(font, 10, false, false), 6);
                Assert.Equal(9.18 * 1.05, macro.GetFontSize(font, 10, false, true), 6);
            }
            finally
            {
                Settings.Default.StdRateIndex = std;
                Settings.Default.BoldRateIndex = bold;
            }
        }

        [Fact]
        public void GetMultiFontCellIndexGivesTheRunBoundariesOfTheClipboardText()
        {
            string runs = null, other = null;
            Ui.Run(() =>
            {
                PinMacro macro = new PinAddIn(new Microsoft.Office.Interop.Excel.Application()).Macro;
                DataObject data = new DataObject();
                // In this RTF, "abc" is plain Arial, "de" is bold and "fg" is Courier New, so the
                // runs end at characters 3, 5 and 7.
                data.SetData(DataFormats.Rtf, @"{\rtf1\ansi{\fonttbl{\f0 Arial;}{\f1 Courier New;}}\f0\fs20 abc\b de\b0\f1 fg}");
                data.SetData(DataFormats.Text, "abcdefg");
                Clipboard.SetDataObject(data, true);
                runs = macro.GetMultiFontCellIndex("abcdefg");
                // Text that differs from the clipboard's plain text gives an empty string instead
                // of boundaries.
                other = macro.GetMultiFontCellIndex("abcdefh");
            });
            Assert.Equal("3,5,7", runs);
            Assert.Equal("", other);
        }

        [Fact]
        public void ErrorLogWritesTodayAndOldLogsGoAtStart()
        {
            Directory.CreateDirectory(Host.LogFolder);
            Func<int, string> log = days => Path.Combine(Host.LogFolder, DateTime.Today.AddDays(-days).ToString("yyyyMMdd") + ".log");
            // Logs 30, 7 and 6 days old are planted here. Starting the add-in must delete the
            // first two and keep the 6-day one.
            foreach (int days in new[] { 30, 7, 6 })
                File.WriteAllText(log(days), "old\n");
            // A fresh GUID makes the stamp unique, so the line found below comes from this run
            // even though today's log is shared.
            string stamp = "error {" + Guid.NewGuid() + "}";

            Ui.Run(() => { Host.MakeDB(); Host.Start().Macro.OutputErrorLog(stamp); });

            Assert.False(File.Exists(log(30)));
            Assert.False(File.Exists(log(7)));
            Assert.True(File.Exists(log(6)));
            string line = File.ReadAllLines(log(0)).Last(l => l.Contains(stamp));
            Assert.StartsWith(DateTime.Today.ToString("yyyyMMdd "), line);
        }

        [Fact]
        public void UnpaidSoftBatteryIsATrialAndMessagesComeFromResources()
        {
            PinMacro macro = null;
            bool charged = true, rest = true, trial = false;
            Ui ui = Ui.Run(() =>
            {
                Host.MakeDB();
                macro = Host.Start().Macro;
                charged = macro.IsChargedSoftDenchi();
                // An unpaid battery means not charged, no credit left and a trial. Exactly one
                // item is expected in ui.Seen from this sequence.
                rest = macro.CheckSoftDenchiRest();
                trial = macro.IsTrial();
            }, Ui.Press(DialogResult.OK));

            Assert.False(charged);
            Assert.False(rest);
            Assert.True(trial);
            Assert.Single(ui.Seen);
            // Messages are looked up in the resources by key. The installed path must hold both
            // the macro file and the add-in's DLL.
            Assert.Equal("ピっと電池", macro.GetMessage("DenchiName"));
            Assert.True(File.Exists(Path.Combine(macro.GetInstalledPath(), PinDefine.MACRO_FILE_NAME)));
            Assert.True(File.Exists(Path.Combine(macro.GetInstalledPath(), "PinPrintCom.dll")));
        }
    }
}
