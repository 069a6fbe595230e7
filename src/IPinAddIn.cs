using System.Reflection;

namespace PinPrintCom
{
    /// <summary>
    /// Excelのバージョン
    /// </summary>
    /// <remarks>
    /// Excel 2000=9,Excel 2002=10,Excel 2003=11,Excel 2007=12,Excel 2010=14
    /// </remarks>
    public enum ExcelVersion
    {
        /// <summary>
        /// Each value is Excel's major version number, so a parsed major number can be cast
        /// straight to this enum. No member has value 13; casting 13 or any other unlisted number
        /// still succeeds but gives an unnamed value.
        /// </summary>
        Excel2000 = 9,
        Excel2002 = 10,
        Excel2003 = 11,
        Excel2007 = 12,
        Excel2010 = 14,
        Excel2013 = 15,
    }

    public interface IPinAddIn
    {
        /// <summary>
        /// IPinPrintMacro declares the same signature, so one class implementing both interfaces
        /// can satisfy both with a single public method.
        /// </summary>
        bool InitPinPrint();
        /// <summary>
        /// このDLLのAssemblyを取得します。
        /// </summary>
        /// <returns>このDLLのAssemblyを返します。</returns>
        Assembly GetAssembly();
        /// <summary>
        /// Ｐinプリント用フォント管理クラスインスタンスを取得します。
        /// </summary>
        /// <returns>Ｐinプリント用フォント管理クラスインスタンスを返します。</returns>
        PinFontDB GetFontDB();
        /// <summary>
        /// ExcelのVersionを取得します。
        /// </summary>
        /// <returns>ExcelのVersionを返します。</returns>
        ExcelVersion GetExcelVersion();
        /// <summary>
        /// 引数で指定したワークシートのページ数を取得する
        /// </summary>
        /// <param name="ws"></param>
        /// <returns>ページ数</returns>
        int GetPageCount(Microsoft.Office.Interop.Excel.Worksheet ws);
        /// <summary>
        /// ワークシートの実際（instance）のExcelApplicationを取得します。
        /// </summary>
        /// <returns>ワークシートの実際（instance）のExcelApplicationを返します</returns>
        Microsoft.Office.Interop.Excel.Application GetExcelApplication();

        /// <summary>
        /// The first argument is the source and the second the destination, so swapping them
        /// overwrites the settings being copied.
        /// </summary>
        void CopyPageSetup(Microsoft.Office.Interop.Excel.PageSetup xlsFromPs, Microsoft.Office.Interop.Excel.PageSetup xlsToPs);

        void SetPageSetBookInfo(Microsoft.Office.Interop.Excel.Workbook xlsSrcBook, Microsoft.Office.Interop.Excel.Sheets xlsPrnSheets, bool reverse);

        /// <summary>
        /// Uses the same source-then-destination order as CopyPageSetup.
        /// </summary>
        void CopyHeaderFooter(Microsoft.Office.Interop.Excel.PageSetup xlsFromPs, Microsoft.Office.Interop.Excel.PageSetup xlsToPs);

        /// <summary>
        /// シートを返す
        /// </summary>
        /// <param name="xlsWindow">Excel Window オブジェクト</param>
        /// <returns>シートをString配列で返します。</returns>
        string[] GetPageLayoutSheets(Microsoft.Office.Interop.Excel.Window xlsWindow);
    }
}
