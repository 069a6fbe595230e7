/*
 * Checks the file formats beneath the add-in: the font DB built from a CSV and read back through
 * its key and .inf files, the INI reader and writer, the CSV helpers, and the encrypted product
 * info. Each test that writes files uses a new temporary folder with a random name, so runs do not
 * share files.
 */
using System.IO;
using System.Windows.Forms;
using PinPrintCom;
using Utilities;
using Xunit;

namespace PinPrint.Tests
{
    /// <summary>
    /// The rules that the font DB, the product info and the settings files rest on.
    /// </summary>
    public class FontDBTests
    {
        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pinprint-test-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string WriteCsv(string dir)
        {
            string csv = Path.Combine(dir, "in.csv");
            // Each row holds a font, a size and four rates in ten-thousandths. The last font name
            // is quoted so that quoted fields are exercised too.
            File.WriteAllText(csv, "Arial,10,9800,9650,9720,9580\nArial,12,9780,9630,9700,9560\n\"ＭＳ 明朝\",10,9450,9300,9370,9230\n");
            return csv;
        }

        [Fact]
        public void FontDBRoundTripGivesTheCsvRatesAndRefusesAChangedFile()
        {
            string dir = TempDir();
            string res = Path.Combine(dir, "FontDB"), ini = Path.Combine(dir, "FontDB.key"), inf = Path.Combine(dir, "FontDB.inf");
            PinFontDB loaded = null;
            bool iniOk = false, loadOk = false, changedOk = true;
            Ui ui = Ui.Run(() =>
            {
                PinDefine.AddIn = new PinAddIn(new Microsoft.Office.Interop.Excel.Application());
                PinFontDB db = new PinFontDB();
                db.CreateFile(WriteCsv(dir), res, "2026.1");
                db.CreateIniFile(ini);
                db.CreateInfFile(ini, inf);

                // The reading side takes the .inf file first and then the DB, in the same order in
                // which they were written.
                loaded = new PinFontDB();
                iniOk = loaded.LoadIniFile(inf);
                loadOk = loaded.Load(res);

                byte[] data = File.ReadAllBytes(res);
                // Changing one byte must make Load return false even with the correct OpenKey. It
                // must also show a single Failed_LoadDB_002 message.
                data[0] ^= 0x55;
                File.WriteAllBytes(res, data);
                changedOk = new PinFontDB { OpenKey = loaded.OpenKey }.Load(res);
            }, Ui.Press(DialogResult.OK));

            Assert.True(iniOk);
            Assert.True(loadOk);
            Assert.Equal("2026.1", loaded.Version);
            // Rates are the CSV integers divided by 10000, in column order normal, bold, italic,
            // bold italic. For example, Arial 12 bold is 9630, giving 0.963, and the quoted font's
            // bold italic is 9230, giving 0.923.
            Assert.Equal(0.98, loaded.Resource["Arial/10/n"], 6);
            Assert.Equal(0.963, loaded.Resource["Arial/12/b"], 6);
            Assert.Equal(0.937, loaded.Resource["ＭＳ 明朝/10/i"], 6);
            Assert.Equal(0.923, loaded.Resource["ＭＳ 明朝/10/bi"], 6);
            // The quoted font has no 11-point row, so its rate averages the 10-point normal rate
            // with DEFAULT_RATE.
            Assert.Equal((0.945 + PinFontDB.DEFAULT_RATE) / 2, loaded.GetFontRate("ＭＳ 明朝", 11, false, false), 6);
            Assert.False(changedOk);
            Assert.Single(ui.Seen);
            Assert.Contains(PinUtil.GetMessage("Failed_LoadDB_002"), ui.Seen[0]);
        }

        [Fact]
        public void IniFileAndCsvSplitReadBackWhatWasWritten()
        {
            string path = Path.Combine(TempDir(), "a.ini");
            IniFileModel ini = new IniFileModel(path);
            // A missing key gives back the default that was passed in.
            Assert.Equal("none", ini.ReadString("S", "Key", "none"));
            ini.WriteString("S", "Key", "1,2");
            ini.WriteString("T", "Key", "other");
            ini.WriteString("S", "Next", "x=y");
            // Writing "key" replaces "Key", so key names match regardless of case. Values
            // containing '=' survive, and sections stay apart.
            ini.WriteString("S", "key", "3");
            IniFileModel again = new IniFileModel(path);
            Assert.Equal("3", again.ReadString("S", "Key", ""));
            Assert.Equal("x=y", again.ReadString("S", "Next", ""));
            Assert.Equal("other", again.ReadString("T", "Key", ""));

            // The quoted line must split back into the same three fields, including the comma and
            // quotes inside one field and the empty last field.
            string line = StrUtil.CreateCSVLine(true, "1", "a,\"b\"", "");
            Assert.Equal(new[] { "1", "a,\"b\"", "" }, StrUtil.SplitCSVStringEx(line));
            // SplitCSVString removes the quotes and keeps the trailing empty field.
            Assert.Equal(new[] { "ＭＳ 明朝", "10", "" }, StrUtil.SplitCSVString("\"ＭＳ 明朝\",10,", ','));
        }

        [Fact]
        public void ProductInfReadsBackWhatItEncryptedAndSaved()
        {
            ProductInfModel product = new ProductInfModel { Functions = ProductInfModel.FunctionMode.NotifyUseage, ProductKey = "AB,\"CD\"" };
            string encrypted = product.GetEncryptProductInf();
            // The encrypted text must not contain the product key in readable form.
            Assert.DoesNotContain("CD", encrypted);

            ProductInfModel read = new ProductInfModel();
            read.SetEncryptProductInf(encrypted);
            Assert.Equal(ProductInfModel.FunctionMode.NotifyUseage, read.Functions);
            Assert.Equal("AB,\"CD\"", read.ProductKey);

            string file = Path.Combine(TempDir(), "product.ini");
            product.License = ProductInfModel.LicenseMode.Every_Year;
            product.SaveProductFile(file);
            ProductInfModel loaded = new ProductInfModel();
            loaded.LoadProductFile(file);
            // Loading the same file twice must give the same values as loading it once.
            loaded.LoadProductFile(file);
            Assert.Equal(new[] { "AB,\"CD\"", "○", "年間" }, new[] { loaded.ProductKey, loaded.GetFunctionsText(), loaded.GetLicenseText() });

            // Text that cannot be decrypted resets the mode to None and the key to an empty
            // string.
            read.SetEncryptProductInf("not encrypted");
            Assert.Equal(ProductInfModel.FunctionMode.None, read.Functions);
            Assert.Equal("", read.ProductKey);
        }
    }
}
