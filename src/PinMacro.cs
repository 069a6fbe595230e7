/*
 * Implements the COM-visible macro interface by forwarding most calls to shared utilities,
 * settings, the add-in or the PinExcel helper. GetFontSize combines the font database rate, a
 * configured multiplier and a size clamp. GetMultiFontCellIndex pastes clipboard text into a
 * hidden RichTextBox and reports where character formatting changes. InitPinPrint calls the add-in
 * once and caches whether it succeeded.
 */
using System;
using System.Windows.Forms;
using PinPrintCom.Properties;

namespace PinPrintCom
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PinMacro : IPinPrintMacro
    {
        /// <summary>
        /// The RichTextBox is never displayed; it serves only as a paste target for reading
        /// per-character fonts. The font database starts empty and needs its key and data loaded
        /// elsewhere.
        /// </summary>
        public PinMacro(IPinAddIn AddIn)
        {
            m_FontDB = new PinFontDB();
            m_TextEdit = new System.Windows.Forms.RichTextBox();
            m_AddIn = AddIn;
            m_nInitPinPrintState = 0;

            pinExcel = new PinExcel();
        }

        //フォントデータベースへのアクセス
        public PinFontDB    FontDB { get { return m_FontDB; } }

        // 標準倍率、太字倍率のインデックスを適用したと考えたときのフォントサイズを返す
        public virtual double GetFontSize(string szFont, double rSize, bool bBold, bool bItalic)
        {
            try
            {
                // The database rate is a multiplier, and later steps scale it further before
                // applying it to the requested size.
                double rDBSize = m_FontDB.GetFontRate(szFont, rSize, bBold, bItalic);
                int nIndex;
                if (bBold || bItalic)
                {
                    nIndex = PinPrintCom.Properties.Settings.Default.BoldRateIndex;
                }
                else
                {
                    nIndex = PinPrintCom.Properties.Settings.Default.StdRateIndex;
                }
                // An index outside CustomRate leaves the database rate unscaled rather than
                // failing.
                if (nIndex >= 0 && nIndex < PinDefine.CustomRate.Length)
                {
                    rDBSize *= PinDefine.CustomRate[nIndex];
                }

                // For example, rate 0.926, custom multiplier 1.0 and size 11 give 10.186, which
                // lies within the clamp and is returned.
                return GetExcelFontSize(rDBSize * rSize);
            }
            catch
            {
                // Any exception, such as a database with no sizes loaded, returns the requested
                // size unchanged.
                return (rSize);
            }   
        }

        public static double GetExcelFontSize(double rSize )
        {
            // Results are clamped to 1–409, so for example 0.5 becomes 1.0 and 500 becomes 409.
            if (rSize < 1.0) return 1.0;
            if (rSize > 409.0) return 409.0;

            return ( rSize );
        }

        // 文字列中の文字、サイズ、太字属性、斜体属性が変っている箇所のセルインデックスをカンマ区切りの文字列で返す
        public virtual string GetMultiFontCellIndex(string text)
        {
            string szOldFont = "";
            float  rOldSize = 0;
            bool   bOldBold = false;
            bool   bOldItalic = false;
            string szIndex = "";

            try
            {
                // テキストのペーストを実行
                m_TextEdit.Paste();

                // ペーストした文字列を比べる
                if (text != m_TextEdit.Text)
                {
                    // Paste reads the clipboard, so the caller must have put the formatted text
                    // there. A mismatch with the expected text gives an empty result.
                    return "";
                }

                // テキストを取り出し
                for (int i = 0; i < m_TextEdit.TextLength; i++)
                {

                    // 指定位置の１文字を選択する
                    m_TextEdit.SelectionStart = i;
                    // Each character is selected alone, so SelectionFont describes exactly that
                    // character.
                    m_TextEdit.SelectionLength = 1;

                    // 取得先が存在しない場合、関数の終了
                    if (m_TextEdit.SelectionFont == null)
                    {
                        // A null SelectionFont ends the scan with an empty result.
                        return "";
                    }

                    // Index 0 only records the first font; a change is reported at the index of
                    // the first character that differs from its predecessor.
                    if (i != 0)
                    {
                        if (szOldFont != m_TextEdit.SelectionFont.OriginalFontName || rOldSize != m_TextEdit.SelectionFont.Size
                                                                                   || bOldBold != m_TextEdit.SelectionFont.Bold
                                                                                   || bOldItalic != m_TextEdit.SelectionFont.Italic)
                        {
                            
                            if (szIndex != "")
                            {
                                szIndex += ",";
                            }

                            szIndex += i.ToString();
                        }
                    }

                    szOldFont   = m_TextEdit.SelectionFont.OriginalFontName;
                    rOldSize    = m_TextEdit.SelectionFont.Size;
                    bOldBold    = m_TextEdit.SelectionFont.Bold;
                    bOldItalic  = m_TextEdit.SelectionFont.Italic;
                }

                if (szIndex != "")
                {
                    // The text length is appended as a closing boundary only when a change was
                    // found. For "abC" with C formatted differently, the result is "2,3"; uniform
                    // text gives "".
                    szIndex += "," + m_TextEdit.TextLength;
                }
            }
            catch(Exception e)
            {
                PinUtil.WriteLine(e);
                szIndex = "";
            }
            finally
            {
                // The box is cleared on every path, so the next paste starts from empty text.
                m_TextEdit.Clear();
            }
            return szIndex;
        }

        public virtual string GetMessage(string szMsgNo)
        {
            return PinUtil.GetMessage(szMsgNo);
        }

        public void OutputErrorLog(string szLog)
        {
            PinUtil.WriteLine(szLog);
        }

        public void OptionMenuProc(string szMenuID)
        {
            PinUtil.OptionMenuProc(szMenuID);
        }

        public bool IsChargedSoftDenchi()
        {
            return (PinUtil.IsChargedSoftDenchi());
        }

        //（ソフト電池が直近の課金に比べて残っているかを判定します。）
        public bool CheckSoftDenchiRest()
        {
            return PinUtil.CheckSoftDenchiRest();
        }

        // GetPLLicenceextendedが遅いので、起動時にGetPLLicenceextendedをキャッシュする為の初期化を行います。
        public bool InitPinPrint()
        {
            if(m_nInitPinPrintState == 0)
            {
                // State 0 means not tried, 1 succeeded and -1 failed. After a failure the add-in
                // is not asked again and false is returned.
                m_nInitPinPrintState = (m_AddIn.InitPinPrint()) ? 1 : -1;
            }
            return (m_nInitPinPrintState == 1);
        }

        public bool IsContinueError()
        {
            return (PinPrintCom.Properties.Settings.Default.ContinueError);
        }

        public bool IsDispLabel()
        {
            return (PinPrintCom.Properties.Settings.Default.DispLabel);
        }

        public bool IsDispPrint()
        {
            return (PinPrintCom.Properties.Settings.Default.DispPrint);
        }

        public bool IsDispPageBreaks()
        {
            return (PinPrintCom.Properties.Settings.Default.DispPageBreaks);
        }

        public bool IsTrial()
        {
            return PinUtil.IsTrial;
        }

        public string GetInstalledPath()
        {
            return PinUtil.InstalledDirPath;
        }

        public bool IsDispPrintDialog()
        {
            return Settings.Default.DispPrintDialog;
        }

        public void ShowFontDBCsv()
        {
            // The form is a shared instance and receives the Excel application obtained from the
            // add-in.
            FontDBForm.Instance.ShowFontDBCsv(m_AddIn.GetExcelApplication());
        }

        #region パスワード関連

        public void RegistPassword(string szKey, object pValue)
        {
            // Password storage is delegated to the PinExcel helper created in the constructor.
            pinExcel.RegistPassword(szKey, pValue);
        }

        public void UnRegistPassword(string szKey)
        {
            pinExcel.UnRegistPassword(szKey);
        }

        public object GetPassword(string szKey)
        {
            return pinExcel.GetPassword(szKey);
        }

        public string ShowInputPasswordForm(string szMessage, string szMessage2 )
        {
            return pinExcel.ShowInputPasswordForm(m_AddIn.GetExcelApplication(), szMessage, szMessage2);
        }

        public void ShowInputPasswordForm2(string szMessage, string szMessage2, bool bVisibleSamePassword, out object pPassword, ref bool bSamePassword)
        {
            pinExcel.ShowInputPasswordForm(m_AddIn.GetExcelApplication(), szMessage, szMessage2, bVisibleSamePassword, out pPassword, ref bSamePassword);
        }

        #endregion // パスワード関連

        /// <summary>
        /// The button id is passed to PinExcel together with the Excel application taken from the
        /// add-in.
        /// </summary>
        public void PinPrint(string szBtnId)
        {
            // アドインを呼び出し
            pinExcel.PinPrint(m_AddIn.GetExcelApplication(), szBtnId);
        }

        public void ShowErrorLog()
        {
            PinUtil.ShowErrorLog();
        }

        private PinFontDB           m_FontDB;
        private RichTextBox         m_TextEdit;
        private IPinAddIn           m_AddIn;
        /// <summary>
        /// Caches the outcome of InitPinPrint as described there.
        /// </summary>
        private int                 m_nInitPinPrintState;
        private PinExcel            pinExcel;
     }
}
