using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PinPrintCom
{
    /// <summary>
    /// Clients bind to this interface late, through IDispatch only, and resolve each member by name
    /// at call time. Renaming a member or changing its parameter count or types breaks existing
    /// workbook macros with no compile error. The out and ref parameters of ShowInputPasswordForm2
    /// reach the macro as by-reference arguments, so the caller must pass variables rather than
    /// literals.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPinPrintMacro
    {
        /// <summary>
        /// マクロからフォントサイズ取得を呼ばれるイベント
        /// </summary>
        /// <param name="szFont">フォント名</param>
        /// <param name="rSize">フォントサイズ</param>
        /// <param name="bBold">太字指定</param>
        /// <param name="bItalic">イタリック指定</param>
        /// <returns>フォントサイズを返します。</returns>
        double GetFontSize(string szFont, double rSize, bool bBold, bool bItalic);

        string GetMultiFontCellIndex(string text);
        /// <summary>
        /// PinPrintメニューのマクロからオプションメニューの項目ID文字列を引数
        ///  として呼び出してください。マクロ名はOptionMenuProcです。
        /// </summary>
        /// <param name="szMenuID">オプションメニューの項目ID文字列</param>
        void OptionMenuProc(string szMenuID);
        /// <summary>
        /// マクロから設定が呼び出すメソッドDLLの設定が正しくされているかの状態を得ます
        /// </summary>
        /// <returns>正しく設定されていれば、true、設定されていなければ、falseを返します。</returns>
        bool IsChargedSoftDenchi();
        /// <summary>
        /// マクロから設定が呼び出すメソッド残り時間を確認する
        /// </summary>
        /// <returns>残り時間があればtrue、なければfalseを返します。</returns>
        bool CheckSoftDenchiRest();
        /// <summary>
        /// マクロから呼ばれるメソッド、PinPrintの初期化処理を行います。
        /// </summary>
        /// <returns>初期化が成功すれば、true,失敗すればfalseを返します。</returns>
        bool InitPinPrint();
        /// <summary>
        /// マクロから呼ばれるメソッド、エラーメッセージをログファイルに出力します。
        /// </summary>
        /// <param name="szLog">エラーメッセージ</param>
        void OutputErrorLog(string szLog);
        /// <summary>
        /// マクロから呼ばれます。プリントエラー発生時、継続の確認をするかどうかの値を得ます。
        /// </summary>
        /// <returns>確認する指定であれば、true、確認しない指定であれば、falseを返します。</returns>
        bool IsContinueError();
        /// <summary>
        /// マクロから呼ばれます。ラベル印刷の選択部分を表示するかどうかの値を得ます。
        /// </summary>
        /// <returns>表示する指定であれば、true、表示しない指定であれば、falseを返します。</returns>
        bool IsDispLabel();
        /// <summary>
        /// マクロから呼ばれます。Pinプリント印刷の選択部分を表示するかどうかの値を得ます。
        /// </summary>
        /// <returns>表示する指定であれば、true、表示しない指定であれば、falseを返します。</returns>
        bool IsDispPrint();
        /// <summary>
        /// マクロから呼ばれます。試用版であるかどうかの値を得ます。
        /// </summary>
        /// <returns>試用版であれば、true、製品版であれば、falseを返します。</returns>
        bool IsTrial();
        /// <summary>
        /// マクロから呼ばれます。Pinプリントを行います。
        /// </summary>
        /// <param name="szBtnId">ボタンID文字列</param>
        void PinPrint(string szBtnId);
        /// <summary>
        /// マクロから呼ばれます。PinPrintの設置された場所名を取得します。
        /// </summary>
        /// <returns>PinPrintの設置された場所名を返します。</returns>
        string GetInstalledPath();
        /// <summary>
        /// マクロから呼ばれます。印刷ダイアログ表示の指定値を取得します。
        /// </summary>
        /// <returns>印刷ダイアログ表示する指定であれば、true、表示しない指定であれば、falseを返します。</returns>
        bool IsDispPrintDialog();
        /// <summary>
        /// マクロから呼ばれます。改ページ挿入の指定値を取得します。
        /// </summary>
        /// <returns>改ページ挿入する指定であれば、true、表示しない指定であれば、falseを返します。</returns>
        bool IsDispPageBreaks();
        /// <summary>
        /// The message number is taken as a string, so the macro passes the key as text rather than
        /// as a numeric value.
        /// </summary>
        string GetMessage(string szMsgNo);
        /// <summary>
        /// マクロから呼ばれます。接続されているExcel（ワークブック）に対応した
        ///  日本語文字幅情報データファイルをメモ帳で表示します。
        /// </summary>
        void ShowFontDBCsv();
        /// <summary>
        /// マクロから呼ばれます。秘密情報をレジストリに登録します。
        /// </summary>
        /// <param name="szKey">各秘密情報の名前</param>
        /// <param name="pValue">秘密情報</param>
        void RegistPassword(string szKey, object pValue);
        /// <summary>
        /// マクロから呼ばれます。マクロで扱う秘密情報をレジストリから削除します。
        /// </summary>
        /// <param name="szKey">各秘密情報の名前</param>
        void UnRegistPassword(string szKey);
        /// <summary>
        ///  マクロから呼ばれます。マクロで扱う秘密情報をレジストリから取得して返します。
        /// </summary>
        /// <param name="szKey">各秘密情報の名前</param>
        /// <returns>レジストリから取得した秘密情報を返します。</returns>
        object GetPassword(string szKey);
        /// <summary>
        ///  マクロから呼ばれます。秘密情報表示用、または登録用フォームを表示します。
        /// </summary>
        /// <param name="szMessage">表示メッセージ</param>
        /// <param name="szMessage2">表示メッセージ2</param>
        /// <returns>表示したフォームに入力された文字を返します。</returns>
        string ShowInputPasswordForm(string szMessage, string szMessage2);
        /// <summary>
        ///  マクロから呼ばれます。操作割当ボタン登録、編集フォームを表示します。
        /// </summary>
        /// <param name="szMessage">表示メッセージ</param>
        /// <param name="szMessage2">表示メッセージ2</param>
        /// <param name="bVisibleSamePassword">同一結果チェック表示指定</param>
        /// <param name="pPassword">入力した文字</param>
        /// <param name="bSamePassword">指定同一結果チェック表示時のView情報</param>
        void ShowInputPasswordForm2(string szMessage, string szMessage2, bool bVisibleSamePassword, out object pPassword, ref bool bSamePassword);
        /// <summary>
        /// マクロから呼ばれます。ログファイルを起動します。
        /// </summary>
        void ShowErrorLog();
    }
}
