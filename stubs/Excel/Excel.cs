// Stand-in for Microsoft Excel and its interop assembly Microsoft.Office.Interop.Excel, which no
// registry serves. A plain in-memory Excel with only the types and members that src/ and example/
// call. Workbooks are read by Workbooks.Open and written by SaveCopyAs in a plain text form:
// a [Book] section (Password=, Shared=) and one section a worksheet (Pages=, Protect=, Selected=,
// and any PageSetup property by name). Printing writes one line a sheet to standard output.
// No VBA runs: Run only checks that the macro's book is open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlBuiltInDialog { xlDialogPrint = 8 }

    public enum XlWindowType { xlChartInPlace = 4, xlChartAsWindow = 5, xlWorkbook = 1 }

    public enum XlWindowView { xlNormalView = 1, xlPageBreakPreview = 2, xlPageLayoutView = 3 }

    public class Application
    {
        internal readonly List<Workbook> m_lstBooks = new List<Workbook>();

        public Application()
        {
            Workbooks = new Workbooks(this);
            Dialogs = new Dialogs(this);
            ScreenUpdating = true;
            DisplayAlerts = true;
            StatusBar = false;
        }

        /// <summary>
        /// Fixed at 14.0 in this stub; Excel reports the version actually running.
        /// </summary>
        public string Version { get { return "14.0"; } }
        public Workbooks Workbooks { get; private set; }
        public Dialogs Dialogs { get; private set; }
        public Window ActiveWindow { get; internal set; }
        public Workbook ActiveWorkbook { get { return ActiveWindow == null ? null : ActiveWindow.Book; } }
        public Windows Windows { get { return new Windows(m_lstBooks.Select(b => b.Window)); } }
        public bool DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; }
        public bool Visible { get; set; }
        public object StatusBar { get; set; }

        /// <summary>
        /// Runs "Book!Macro": the stand-in runs no VBA, it needs the macro's book open and returns true.
        /// </summary>
        public dynamic Run(object Macro, params object[] args)
        {
            string szBook = Macro.ToString().Split('!')[0];
            if (!m_lstBooks.Any(b => string.Equals(b.Name, szBook, StringComparison.OrdinalIgnoreCase)))
                throw new COMException("Cannot run the macro '" + Macro + "': its book is not open.");
            return true;
        }

        /// <summary>
        /// Answers GET.DOCUMENT(50,"sheet"): the page count of that sheet of the active workbook.
        /// </summary>
        public dynamic ExecuteExcel4Macro(string String)
        {
            // Any other XLM macro throws here, whereas Excel evaluates Excel 4 macros in general.
            Match m = Regex.Match(String, "^get\\.document\\(50,\"((?:[^\"]|\"\")*)\"\\)$", RegexOptions.IgnoreCase);
            if (!m.Success || ActiveWorkbook == null)
                throw new COMException("Unsupported macro: " + String);
            Worksheet ws = (Worksheet)ActiveWorkbook.Worksheets[m.Groups[1].Value.Replace("\"\"", "\"")];
            return (double)ws.Pages;
        }

        internal void Print(string szMode, IEnumerable<SheetBase> sheets)
        {
            foreach (SheetBase sheet in sheets)
            {
                StringBuilder sb = new StringBuilder(szMode + "\t" + sheet.Book.Name + "\t" + sheet.Name + "\tpages=" + sheet.Pages);
                foreach (string szName in PageSetup.HeaderFooterNames)
                {
                    string szValue = (string)sheet.PageSetup.Get(szName);
                    if (szValue != "") sb.Append("\t" + szName + "=" + szValue);
                }
                Console.WriteLine(sb.ToString());
            }
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application m_App;

        internal Workbooks(Application app) { m_App = app; }

        public IEnumerator GetEnumerator() { return m_App.m_lstBooks.ToList().GetEnumerator(); }

        /// <summary>
        /// Reads a book file; a book with a password needs it, as Excel does.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null,
            object Delimiter = null, object Editable = null, object Notify = null, object Converter = null,
            object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            Workbook book = Workbook.Read(m_App, Filename);
            if (book.HasPassword && !(Password is string && (string)Password == book.m_szPassword))
                throw new COMException("The password you supplied is not correct: " + book.Name);
            m_App.m_lstBooks.Add(book);
            book.Window.Activate();
            return book;
        }
    }

    public class Workbook
    {
        internal string m_szPassword = "";
        internal readonly List<SheetBase> m_lstSheets = new List<SheetBase>();

        internal Workbook(Application app)
        {
            Application = app;
            Window = new Window(this);
            CustomViews = new CustomViews();
            Saved = true;
        }

        public Application Application { get; private set; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public string FullName { get { return System.IO.Path.Combine(Path, Name); } }
        public bool HasPassword { get { return m_szPassword != ""; } }
        /// <summary>
        /// Always false in this stub; Excel reports whether the book is write-reserved.
        /// </summary>
        public bool WriteReserved { get { return false; } }
        public bool MultiUserEditing { get; private set; }
        /// <summary>
        /// Always false here; Excel reports whether the book's windows are protected.
        /// </summary>
        public bool ProtectWindows { get { return false; } }
        public bool Saved { get; set; }
        public CustomViews CustomViews { get; private set; }
        internal Window Window { get; private set; }
        public Windows Windows { get { return new Windows(new[] { Window }); } }
        public Sheets Sheets { get { return new Sheets(Application, m_lstSheets); } }
        public Sheets Worksheets { get { return new Sheets(Application, m_lstSheets.OfType<Worksheet>()); } }
        public dynamic ActiveSheet { get { return Window.ActiveSheet; } }

        /// <summary>
        /// SaveChanges is ignored, and nothing is saved or asked; Excel may save, or prompt about
        /// unsaved changes.
        /// </summary>
        public void Close(object SaveChanges = null)
        {
            Application.m_lstBooks.Remove(this);
            if (Application.ActiveWindow == Window)
                Application.ActiveWindow = Application.m_lstBooks.Select(b => b.Window).LastOrDefault();
        }

        /// <summary>
        /// Writes one Preview line per selected sheet instead of opening a preview, and ignores
        /// EnableChanges.
        /// </summary>
        public void PrintPreview(object EnableChanges = null)
        {
            Application.Print("Preview", Window.m_lstSelected);
        }

        /// <summary>
        /// Writes the book in the stand-in's text form; the open book keeps its own name.
        /// </summary>
        public void SaveCopyAs(string Filename)
        {
            StringBuilder sb = new StringBuilder("[Book]\n");
            if (HasPassword) sb.Append("Password=" + m_szPassword + "\n");
            if (MultiUserEditing) sb.Append("Shared=1\n");
            foreach (SheetBase sheet in m_lstSheets)
            {
                sb.Append("[" + sheet.Name + "]\nPages=" + sheet.Pages + "\n");
                if (sheet.m_szProtect != null) sb.Append("Protect=" + sheet.m_szProtect + "\n");
                if (Window.m_lstSelected.Contains(sheet)) sb.Append("Selected=1\n");
                foreach (KeyValuePair<string, object> kv in sheet.PageSetup.m_dicValue)
                    sb.Append(kv.Key + "=" + kv.Value + "\n");
            }
            File.WriteAllText(Filename, sb.ToString(), new UTF8Encoding(false));
        }

        internal static Workbook Read(Application app, string szFile)
        {
            Workbook book = new Workbook(app);
            book.Name = System.IO.Path.GetFileName(szFile);
            book.Path = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(szFile));
            SheetBase sheet = null;
            bool bInBook = false;
            foreach (string szRaw in File.ReadAllLines(szFile, Encoding.UTF8))
            {
                string szLine = szRaw.Trim();
                if (szLine == "" || szLine.StartsWith(";")) continue;
                if (szLine.StartsWith("[") && szLine.EndsWith("]"))
                {
                    string szSection = szLine.Substring(1, szLine.Length - 2);
                    bInBook = szSection == "Book";
                    if (!bInBook)
                    {
                        sheet = new Worksheet(book, szSection);
                        book.m_lstSheets.Add(sheet);
                    }
                    continue;
                }
                int nEqual = szLine.IndexOf('=');
                if (nEqual < 0) throw new COMException("Not a book file: " + szFile);
                string szKey = szLine.Substring(0, nEqual).Trim();
                string szValue = szLine.Substring(nEqual + 1).Trim();
                if (bInBook)
                {
                    if (szKey == "Password") book.m_szPassword = szValue;
                    else if (szKey == "Shared") book.MultiUserEditing = szValue == "1";
                }
                else if (sheet == null) throw new COMException("Not a book file: " + szFile);
                else if (szKey == "Pages") sheet.Pages = int.Parse(szValue);
                else if (szKey == "Protect") sheet.m_szProtect = szValue;
                else if (szKey == "Selected") { if (szValue == "1") sheet.Select(false); }
                else sheet.PageSetup.m_dicValue[szKey] = szValue;
            }
            if (book.m_lstSheets.Count == 0) throw new COMException("A book needs a sheet: " + szFile);
            if (book.Window.m_lstSelected.Count == 0) book.m_lstSheets[0].Select(true);
            book.Window.m_ActiveSheet = book.Window.m_lstSelected[0];
            return book;
        }
    }

    public class Window
    {
        internal readonly List<SheetBase> m_lstSelected = new List<SheetBase>();
        internal SheetBase m_ActiveSheet;

        internal Window(Workbook book)
        {
            Book = book;
            Visible = true;
            View = XlWindowView.xlNormalView;
        }

        internal Workbook Book { get; private set; }
        public dynamic Parent { get { return Book; } }
        public Application Application { get { return Book.Application; } }
        public string Caption { get { return Book.Name; } }
        public bool Visible { get; set; }
        public XlWindowView View { get; set; }
        /// <summary>
        /// Always xlWorkbook here; Excel reports the window's real type.
        /// </summary>
        public XlWindowType Type { get { return XlWindowType.xlWorkbook; } }
        /// <summary>
        /// Always null in this stub; Excel returns the active chart when one is active.
        /// </summary>
        public Chart ActiveChart { get { return null; } }
        public dynamic ActiveSheet { get { return m_ActiveSheet; } }
        public Sheets SelectedSheets { get { return new Sheets(Application, m_lstSelected); } }

        public void Activate() { Application.ActiveWindow = this; }

        public void Close(object SaveChanges = null) { Book.Close(SaveChanges); }
    }

    public class Windows : IEnumerable
    {
        private readonly List<Window> m_lstWindows;

        internal Windows(IEnumerable<Window> windows) { m_lstWindows = windows.ToList(); }

        public int Count { get { return m_lstWindows.Count; } }

        /// <summary>A window by its number from 1, or by its caption (the book's name).</summary>
        public Window this[object Index]
        {
            get { return Find(m_lstWindows, Index, w => w.Caption); }
        }

        public IEnumerator GetEnumerator() { return m_lstWindows.GetEnumerator(); }

        /// <summary>An item of a collection by its number from 1, or by its name.</summary>
        internal static T Find<T>(List<T> items, object Index, Func<T, string> name)
        {
            if (Index is int) return items[(int)Index - 1];
            T item = items.FirstOrDefault(i => string.Equals(name(i), (string)Index, StringComparison.OrdinalIgnoreCase));
            if (item == null) throw new COMException("Not found: " + Index);
            return item;
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly List<SheetBase> m_lstSheets;

        internal Sheets(Application app, IEnumerable<SheetBase> sheets)
        {
            Application = app;
            m_lstSheets = sheets.ToList();
        }

        public Application Application { get; private set; }
        public int Count { get { return m_lstSheets.Count; } }

        /// <summary>A sheet by its number from 1, or by its name.</summary>
        public dynamic this[object Index]
        {
            get { return Windows.Find(m_lstSheets, Index, s => s.Name); }
        }

        public IEnumerator GetEnumerator() { return m_lstSheets.GetEnumerator(); }

        public void Select(object Replace = null)
        {
            for (int i = 0; i < m_lstSheets.Count; i++)
                m_lstSheets[i].Select(i == 0 && !(Replace is bool && !(bool)Replace));
        }

        /// <summary>
        /// Every argument, such as copies, page range or printer, is ignored; each sheet only
        /// writes one line to standard output.
        /// </summary>
        public void PrintOut(params object[] args)
        {
            Application.Print("Print", m_lstSheets);
        }
    }

    public abstract class SheetBase
    {
        internal string m_szProtect;

        internal SheetBase(Workbook book, string szName)
        {
            Book = book;
            Name = szName;
            PageSetup = new PageSetup();
        }

        internal Workbook Book { get; private set; }
        internal int Pages { get; set; }
        public string Name { get; set; }
        public Application Application { get { return Book.Application; } }
        public PageSetup PageSetup { get; private set; }
        public bool DisplayPageBreaks { get; set; }
        public bool DisplayAutomaticPageBreaks { get; set; }

        /// <summary>Selects the sheet in its book's window: alone (Replace) or added to the selection.</summary>
        public void Select(object Replace = null)
        {
            List<SheetBase> lstSelected = Book.Window.m_lstSelected;
            if (!(Replace is bool && !(bool)Replace))
            {
                lstSelected.Clear();
                Book.Window.m_ActiveSheet = this;
            }
            if (!lstSelected.Contains(this))
                lstSelected.Add(this);
        }
    }

    public class Worksheet : SheetBase
    {
        internal Worksheet(Workbook book, string szName) : base(book, szName) { }

        public bool ProtectContents { get { return m_szProtect != null; } }

        /// <summary>
        /// Returns a placeholder whose indexer ignores row and column and whose Select does
        /// nothing; Excel returns real cell ranges.
        /// </summary>
        public Range Cells { get { return new Range(); } }

        public void Unprotect(object Password = null)
        {
            if (m_szProtect != null && !(Password is string && (string)Password == m_szProtect))
                throw new COMException("The password you supplied is not correct: " + Name);
            m_szProtect = null;
        }
    }

    public interface _Chart
    {
        void Select(object Replace = null);
    }

    public class Chart : SheetBase, _Chart
    {
        internal Chart(Workbook book, string szName) : base(book, szName) { }
    }

    public class DialogSheet : SheetBase
    {
        internal DialogSheet(Workbook book, string szName) : base(book, szName) { }
    }

    public class Range
    {
        public Range this[object RowIndex, object ColumnIndex] { get { return this; } }

        public void Select() { }
    }

    /// <summary>
    /// Page setup values by property name; a value never set reads as "".
    /// </summary>
    public class PageSetup
    {
        internal static readonly string[] HeaderFooterNames = { "LeftHeader", "CenterHeader", "RightHeader", "LeftFooter", "CenterFooter", "RightFooter" };
        internal readonly SortedDictionary<string, object> m_dicValue = new SortedDictionary<string, object>();

        public PageSetup() { PrintQuality = new IndexedValue(this, "PrintQuality"); }

        /// <summary>
        /// Every unset property reads as an empty string; Excel returns typed defaults, such as
        /// numbers for margins and Zoom.
        /// </summary>
        internal object Get(string szName)
        {
            object oValue;
            return m_dicValue.TryGetValue(szName, out oValue) ? oValue : "";
        }

        internal void Set(string szName, object oValue) { m_dicValue[szName] = oValue; }

        public string LeftHeader { get { return (string)Get("LeftHeader"); } set { Set("LeftHeader", value); } }
        public string CenterHeader { get { return (string)Get("CenterHeader"); } set { Set("CenterHeader", value); } }
        public string RightHeader { get { return (string)Get("RightHeader"); } set { Set("RightHeader", value); } }
        public string LeftFooter { get { return (string)Get("LeftFooter"); } set { Set("LeftFooter", value); } }
        public string CenterFooter { get { return (string)Get("CenterFooter"); } set { Set("CenterFooter", value); } }
        public string RightFooter { get { return (string)Get("RightFooter"); } set { Set("RightFooter", value); } }
        public object Orientation { get { return Get("Orientation"); } set { Set("Orientation", value); } }
        public object Zoom { get { return Get("Zoom"); } set { Set("Zoom", value); } }
        public object FitToPagesTall { get { return Get("FitToPagesTall"); } set { Set("FitToPagesTall", value); } }
        public object FitToPagesWide { get { return Get("FitToPagesWide"); } set { Set("FitToPagesWide", value); } }
        public object PaperSize { get { return Get("PaperSize"); } set { Set("PaperSize", value); } }
        public IndexedValue PrintQuality { get; private set; }
        public object FirstPageNumber { get { return Get("FirstPageNumber"); } set { Set("FirstPageNumber", value); } }
        public object TopMargin { get { return Get("TopMargin"); } set { Set("TopMargin", value); } }
        public object BottomMargin { get { return Get("BottomMargin"); } set { Set("BottomMargin", value); } }
        public object LeftMargin { get { return Get("LeftMargin"); } set { Set("LeftMargin", value); } }
        public object RightMargin { get { return Get("RightMargin"); } set { Set("RightMargin", value); } }
        public object HeaderMargin { get { return Get("HeaderMargin"); } set { Set("HeaderMargin", value); } }
        public object FooterMargin { get { return Get("FooterMargin"); } set { Set("FooterMargin", value); } }
        public object CenterHorizontally { get { return Get("CenterHorizontally"); } set { Set("CenterHorizontally", value); } }
        public object CenterVertically { get { return Get("CenterVertically"); } set { Set("CenterVertically", value); } }
        public object PrintGridlines { get { return Get("PrintGridlines"); } set { Set("PrintGridlines", value); } }
        public object PrintHeadings { get { return Get("PrintHeadings"); } set { Set("PrintHeadings", value); } }
        public object BlackAndWhite { get { return Get("BlackAndWhite"); } set { Set("BlackAndWhite", value); } }
        public object Draft { get { return Get("Draft"); } set { Set("Draft", value); } }
        public object PrintErrors { get { return Get("PrintErrors"); } set { Set("PrintErrors", value); } }
        public object Order { get { return Get("Order"); } set { Set("Order", value); } }
        public object ChartSize { get { return Get("ChartSize"); } set { Set("ChartSize", value); } }

        /// <summary>An indexed property such as PrintQuality[1], kept as "PrintQuality1".</summary>
        public class IndexedValue
        {
            private readonly PageSetup m_Owner;
            private readonly string m_szName;

            internal IndexedValue(PageSetup owner, string szName) { m_Owner = owner; m_szName = szName; }

            public object this[int Index] { get { return m_Owner.Get(m_szName + Index); } set { m_Owner.Set(m_szName + Index, value); } }
        }
    }

    public class Dialogs
    {
        private readonly Application m_App;

        internal Dialogs(Application app) { m_App = app; }

        /// <summary>
        /// The index is ignored, so every built-in dialog behaves as the print dialog.
        /// </summary>
        public Dialog this[XlBuiltInDialog Index] { get { return new Dialog(m_App); } }
    }

    /// <summary>
    /// The print dialog: acts as OK, printing the active window's selected sheets.
    /// </summary>
    public class Dialog
    {
        private readonly Application m_App;

        internal Dialog(Application app) { m_App = app; }

        /// <summary>
        /// Arguments are ignored and no user is involved, so it never returns false the way a
        /// cancelled Excel dialog does.
        /// </summary>
        public bool Show(params object[] args)
        {
            m_App.Print("Print", m_App.ActiveWindow.m_lstSelected);
            return true;
        }
    }

    public class CustomViews : IEnumerable
    {
        internal readonly List<CustomView> m_lstViews = new List<CustomView>();

        /// <summary>
        /// PrintSettings and RowColSettings are ignored; Excel stores them with the view.
        /// </summary>
        public CustomView Add(string ViewName, object PrintSettings = null, object RowColSettings = null)
        {
            CustomView view = new CustomView(this, ViewName);
            m_lstViews.Add(view);
            return view;
        }

        public IEnumerator GetEnumerator() { return m_lstViews.ToList().GetEnumerator(); }
    }

    public class CustomView
    {
        private readonly CustomViews m_Owner;

        internal CustomView(CustomViews owner, string szName) { m_Owner = owner; Name = szName; }

        public string Name { get; private set; }

        public void Delete() { m_Owner.m_lstViews.Remove(this); }

        /// <summary>
        /// Does nothing in this stub; Excel applies the saved view.
        /// </summary>
        public void Show() { }
    }
}
