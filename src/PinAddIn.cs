/*
 * Implements IPinAddIn for the add-in that Excel loads. It keeps the Excel application it was
 * built with, creates one PinMacro that receives the add-in itself, and answers many interface
 * calls by passing that application or the given arguments on to PinExcel or PinUtil. The font
 * database it reports is the one held by that PinMacro. Close calls PinUtil.TerminateSoftDenchi.
 */
using System.Collections.Generic;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;

namespace PinPrintCom
{
    /// <summary>
    /// Excel が読み込むアドイン本体。ワークブックのマクロが呼ぶ PinMacro を作ります。
    /// </summary>
    public class PinAddIn : IPinAddIn
    {
        // ソフト電池 SDK に製品を示す値
        private const string SDK_ID = "PINPRINT";
        /// <summary>
        /// Passed with SDK_ID to PinUtil.InitPinPrint as its third argument.
        /// </summary>
        private const int SDK_VERIFY = 0;

        private Excel.Application m_xlsApp;

        public PinAddIn(Excel.Application xlsApp)
        {
            m_xlsApp = xlsApp;
            // PinMacro receives this instance before the constructor finishes, and Macro is never
            // replaced afterwards.
            Macro = new PinMacro(this);
        }

        /// <summary>
        /// ワークブックのマクロが呼ぶオブジェクト
        /// </summary>
        public PinMacro Macro { get; private set; }

        public bool InitPinPrint()
        {
            return PinUtil.InitPinPrint(this, SDK_ID, SDK_VERIFY);
        }

        public Assembly GetAssembly()
        {
            return typeof(PinAddIn).Assembly;
        }

        /// <summary>
        /// Reads the font database from Macro on every call, so it reports whatever that PinMacro
        /// holds at the time of the call.
        /// </summary>
        public PinFontDB GetFontDB()
        {
            return Macro.FontDB;
        }

        public ExcelVersion GetExcelVersion()
        {
            return PinExcel.GetExcelVersion(m_xlsApp);
        }

        public int GetPageCount(Excel.Worksheet ws)
        {
            return PinExcel.GetPageCount(ws);
        }

        public Excel.Application GetExcelApplication()
        {
            return m_xlsApp;
        }

        public void CopyPageSetup(Excel.PageSetup xlsFromPs, Excel.PageSetup xlsToPs)
        {
            PinExcel.CopyPageSetup(xlsFromPs, xlsToPs);
        }

        public void SetPageSetBookInfo(Excel.Workbook xlsSrcBook, Excel.Sheets xlsPrnSheets, bool reverse)
        {
            PinExcel.SetPageSetBookInfo(xlsSrcBook, xlsPrnSheets, reverse);
        }

        public void CopyHeaderFooter(Excel.PageSetup xlsFromPs, Excel.PageSetup xlsToPs)
        {
            PinExcel.CopyHeaderFooter(xlsFromPs, xlsToPs);
        }

        public string[] GetPageLayoutSheets(Excel.Window xlsWindow)
        {
            List<string> lstName = new List<string>();
            // SelectedSheets can include chart sheets as well as worksheets, so each entry is
            // taken as an object and named by PinExcel.GetSheetName; the names keep the
            // enumeration order.
            foreach (object oxlsSheet in xlsWindow.SelectedSheets)
            {
                lstName.Add(PinExcel.GetSheetName(oxlsSheet));
            }
            return lstName.ToArray();
        }

        /// <summary>
        /// Excel がアドインを切り離すときに呼びます。
        /// </summary>
        public void Close()
        {
            PinUtil.TerminateSoftDenchi();
        }
    }
}
