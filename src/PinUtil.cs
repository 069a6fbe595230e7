/*
 * Helper for the add-in. It resolves install, data, font-database, help and log paths from the
 * assembly stored in PinDefine.AddIn, runs startup licensing through InitPinPrint, handles
 * option-menu commands, writes timestamped Trace log lines and reads localized resource messages.
 * InitPinPrint must run first, because it stores the add-in that AssemblyName and the data paths
 * read, starts the logger, and creates the NotifyUseage model that the license queries call. The
 * CheckLicense status then chooses the route: a positive status goes to the shared SoftDenchi
 * manager, zero is the volume-license route, and a negative status refuses.
 */
using System;
using System.Windows.Forms;
using Utilities;
using System.Reflection;
using PinPrintCom.Properties;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace PinPrintCom
{
    public static class PinUtil
    {
        /// <summary>
        /// アドオンをインストールしているパスを取得
        /// </summary>
        /// <param name="pType">取得したいType(アドオンインターフェイスを取得する場合はPinDefine.AddIn.GetType())</param>
        /// <returns>アドオンのパス</returns>
        public static string GetInstalledPath(Type pType)
        {
            // CodeBase is a URL, so it is converted to a file path before the directory is taken;
            // the result is the folder that pType's assembly was loaded from.
            return Path.GetDirectoryName(StrUtil.ConvertURLtoFileName(pType.Assembly.CodeBase));
        }

        /// <summary>
        /// 全ユーザのアプリケーションデータフォルダ
        /// </summary>
        public static string AllUsersAppPath
        {
            get
            {
                // A per-machine folder keyed by the add-in assembly name, so each add-in keeps its
                // own font database; it needs PinDefine.AddIn to be set.
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"QuavoVio\PinPrint\" + AssemblyName);
            }
        }
        /// <summary>
        /// インストール先のパス(\Office..\AddIn\)
        /// </summary>
        public static string InstalledDirPath
        {
            get
            {
                // Uses PinUtil's own assembly, not the add-in's, so this is where PinPrintCom
                // itself was loaded from.
                return PinUtil.GetInstalledPath(typeof(PinUtil));
            }
        }

        /// <summary>
        /// 印刷に関するデータ格納先のパス
        /// </summary>
        public static string PrintDataDirPath
        {
            get
            {
                // The "..\" segment points one level above the install folder; the combined path
                // is returned without normalizing it.
                return Path.Combine(InstalledDirPath, @"..\" + PinDefine.PRINT_DATA_DIR);
            }
        }

        /// <summary>
        /// マクロファイルのパス(PinFont.xls)
        /// </summary>
        public static string MacroFilePath
        {
            get
            {
                return Path.Combine(InstalledDirPath, PinDefine.MACRO_FILE_NAME);
            }
        }

        /// <summary>
        /// フォントデータベースファイルのパス
        /// </summary>
        public static string FontDBFilePath
        {
            get
            {
                // InitPinPrint loads the INI at FontDBInfPath first and then this database file,
                // both from AllUsersAppPath.
                return Path.Combine(PinUtil.AllUsersAppPath, PinFontDB.FONTDB_NAME);
            }
        }
        /// <summary>
        /// フォントデータベースINIファイルのパス
        /// </summary>
        public static string FontDBInfPath
        {
            get
            {
                return Path.Combine(PinUtil.AllUsersAppPath, PinFontDB.FONTDB_INF_NAME);
            }
        }
        /// <summary>
        /// ユーザーガイドファイルのパス
        /// </summary>
        public static string HelpFilePath
        {
            get
            {
                return Path.Combine(PinUtil.InstalledDirPath, PinDefine.USERS_GUIDE);
            }
        }

        /// <summary>
        /// アドインをインストールしてるアセンブリ
        /// </summary>
        public static Assembly AddInAssembly
        {
            get
            {
                // AssemblyName, AppName, AppVersion and AllUsersAppPath all go through this
                // property, so all of them depend on PinDefine.AddIn, which InitPinPrint assigns.
                return PinDefine.AddIn.GetAssembly();
            }
        }

        /// <summary>
        /// アドインの製品名
        /// </summary>
        public static string AssemblyName
        {
            get { return AddInAssembly.GetName().Name; }
        }

        /// <summary>
        /// アドインの名前
        /// </summary>
        public static string AppName
        {
            get
            {
                // The literal "PinPrint" in the title is replaced by the localized AppName
                // resource; for example, a title "PinPrint Word" becomes that resource text
                // followed by " Word".
                AssemblyTitleAttribute ass = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(
                            AddInAssembly, typeof(AssemblyTitleAttribute));
                return ass.Title.Replace("PinPrint", GetMessage("AppName"));
            }
        }

        /// <summary>
        /// 「ピっと電池」文字列
        /// </summary>
        public static string DenchiName
        {
            get
            {
                return GetMessage("DenchiName");
            }
        }

        /// <summary>
        /// アドインのバージョン
        /// </summary>
        public static string AppVersion
        {
            get
            {
                return "ver " +
                    AddInAssembly.GetName().Version.Major +
                    "." + AddInAssembly.GetName().Version.Minor +
                    "." + AddInAssembly.GetName().Version.Build;
            }
        }


        /// <summary>
        /// ソフト電池を初期化
        /// </summary>
        /// <param name="SdkId">ソフト電池のID</param>
        /// <param name="Verify">ソフト電池のVerify</param>
        /// <returns>初期化が成功したらtrue、失敗したらfalse</returns>
        /// <remarks>ソフト電池が初期化できなかった場合は強制終了する</remarks>
        public static bool InitializeSoftDenchi(string SdkId, int Verify)
        {
            // Ret stays false until Initialize succeeds, so the finally block calls Terminate
            // whenever Initialize returned false or threw; any exception still reaches the caller.
            bool Ret = false;

            // The manager is the single instance held by SoftDenchiForm, the same one that
            // IsTrial, IsChargedSoftDenchi and TerminateSoftDenchi query.
            SoftDenchi.SoftDenchiManager SoftMan = SoftDenchiForm.Instance.SoftDenchiMan;
            try
            {
                SoftMan.SdkId = SdkId;
                SoftMan.Verify = Verify;
                if (SoftMan.Initialize() == false)
                    return Ret;
                Ret = true;
            }
            finally
            {
                if (Ret == false)
                    SoftMan.Terminate();
            }
            return Ret;
        }

        /// <summary>
        /// ボリュームライセンスの場合のソフト稼動数を記録
        /// </summary>
        public static bool SendVolumeLicense()
        {
            //--- ボリュームライセンスの場合ユーザーＩＤを更新
            if (string.IsNullOrEmpty(NotifyUseage.UserID) == true)
                NotifyUseage.UserID = Guid.NewGuid().ToString().ToUpper();
            //--- ライセンス通知する
            if ((NotifyUseage.Product.Functions & ProductInfModel.FunctionMode.NotifyUseage) != 0
                 && NotifyUseage.IsSendDay)
                NotifyUseage.Send();

            // Always returns true. The user ID (an uppercase GUID) is generated only when it is
            // empty, and Send runs only when the product has the NotifyUseage function flag and
            // IsSendDay is true.
            return true;
        }
        /// <summary>
        /// ピっと印刷で呼出すための初期化処理
        /// </summary>
        public static bool InitPinPrint(IPinAddIn AddIn, string SdkId, int Verify)
        {
            bool Ret = false;
            // Assigned before InitializeLogger because the log folder name uses AssemblyName,
            // which reads the add-in's assembly.
            PinDefine.AddIn = AddIn;

            // The logger starts before the license check, so failures below are written to today's
            // log file.
            InitializeLogger();
            //アップグレード時の処理
            Settings.Default.SettingsUpgrade();

            try
            {
                // Creates the shared model that the other license methods read; it stays null if
                // InitPinPrint never runs.
                NotifyUseage = new NotifyUseageModel();
                NotifyUseage.Initialize();

                int status = NotifyUseage.CheckLicense();
                // Status 1 initializes SoftDenchi and status 0 takes the volume route. Any other
                // status shows an error and leaves Ret false, so the font database is not loaded.
                if (status == 1)
                {
                    //--- 正常にライセンスが確認できたらソフト電池初期化
                    Ret = InitializeSoftDenchi(SdkId, Verify);
                }
                else if (status == 0)
                {
                    //--- ボリュームライセンスの場合起動回数のカウントして終了
                    Ret = SendVolumeLicense();
                }
                else
                {
                    string szBuff = "";
                    // The text for -2 is passed as a format argument into Failed_VolumeLicense;
                    // other negative statuses pass an empty string.
                    if (status == -2)
                        szBuff = GetMessage("Failed_VL_IgnoreKey");
                    szBuff = GetMessage("Failed_VolumeLicense", szBuff);
                    PinUtil.WriteLine(szBuff);
                    MessageBox.Show(szBuff, PinUtil.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                if (Ret == true)
                {
                    // The INI is loaded before the database, and a false from either returns false
                    // at once without showing a message.
                    if (AddIn.GetFontDB().LoadIniFile(PinUtil.FontDBInfPath) == false)
                        return false;
                    if (AddIn.GetFontDB().Load(PinUtil.FontDBFilePath) == false)
                        return false;
                    Ret = true;
                }
            }
            catch (System.Exception e)
            {
                // Catches exceptions from licensing and font loading: the full exception text goes
                // to the log, and answering Yes opens the log file through ShowErrorLog.
                string szMsg = GetMessage("Failed_PinInit", AppName);
                PinUtil.WriteLine(e.ToString());
                if (MessageBox.Show(szMsg, AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    ShowErrorLog();
                }
            }
            return Ret;
        }

        /// <summary>
        /// オプションメニュー選択時の処理
        /// </summary>
        /// <param name="menuID"></param>
        public static void OptionMenuProc(string menuID)
        {
            // An empty string means there is nothing to launch; the option and version menus open
            // modal dialogs and leave it empty, as does an unknown menuID.
            string szRun = "";
            if (menuID == PinDefine.OPT_MENU_OPTION)
            {
                // The dialog works on the font database the add-in holds; it is modal and disposed
                // by the using block.
                using (OptionForm dlg = new OptionForm())
                {
                    dlg.FontDB = PinDefine.AddIn.GetFontDB();
                    dlg.ShowDialog();
                }
            }
            else if (menuID == PinDefine.OPT_MENU_HELP)
            {
                szRun = HelpFilePath;
            }
            else if (menuID == PinDefine.OPT_MENU_HP)
            {
                szRun = "http://www.software-vendor.example/pittari/";
            }
            else if (menuID == PinDefine.OPT_MENU_SUPORT)
            {
                szRun = "http://www.software-vendor.example/pittari/modules/inquirysp1/";
            }
            else if (menuID == PinDefine.OPT_MENU_REGUSER)
            {
                szRun = "http://www.software-vendor.example/pittari/modules/inquirysp2/";
            }
            else if (menuID == PinDefine.OPT_MENU_BUYSD)
            {
                szRun = "http://www.software-vendor.example/pittari/modules/tinyd0/index.php?id=3";
            }
            else if (menuID == PinDefine.OPT_MENU_VERSION)
            {
                using (VersionForm dlg = new VersionForm())
                {
                    // The version dialog receives the shared license model, so it needs
                    // InitPinPrint to have run.
                    dlg.NotifyUseage = NotifyUseage;
                    dlg.ShowDialog();
                }
            }
            else if (menuID == PinDefine.OPT_MENU_SHOWLOG)
            {
                //--- ログファイルを表示
                szRun = m_szLogFilePath;
            }

            //--- リンクがあるか？
            if (szRun != "")
            {
                //--- 日本語でなかったら警告を表示してリンクを実行する
                if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID != 1041 && menuID != PinDefine.OPT_MENU_SHOWLOG &&
                    MessageBox.Show(GetMessage("Check_JapLang001"), PinUtil.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                {
                    // Cancelling the prompt skips the launch; the log menu never prompts.
                    return;
                }
                // The last argument is false only for the help file. On failure only the help menu
                // reports anything: File_Not_Found naming the path when the file is missing,
                // otherwise NotFound_AR.
                if (SystemUtil.FileExecute(szRun, false, false, (menuID != PinDefine.OPT_MENU_HELP)) == false)
                {
                    if (menuID == PinDefine.OPT_MENU_HELP)
                    {
                        string szMsg = GetMessage("NotFound_AR");
                        if (File.Exists(szRun) == false)
                            szMsg = GetMessage("File_Not_Found", szRun);
                        System.Windows.Forms.MessageBox.Show(szMsg, PinUtil.AppName,
                             MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// 体験版かどうか
        /// </summary>
        public static bool IsTrial
        {
            get
            {
                // Trial only on the SoftDenchi route (positive status) and when the manager
                // reports trial or debug mode; the volume (0) and refused statuses never count as
                // trial.
                return ((NotifyUseage.CheckLicense() > 0) &&
                    (SoftDenchiForm.Instance.SoftDenchiMan.IsTrial() ||
                    SoftDenchiForm.Instance.SoftDenchiMan.DebugMode)) ? true : false;
            }
        }

        #region ***** デバッグ出力用 *****

        /// <summary>
        /// デバッグ用に汎用ポイントを出力
        /// </summary>
        /// <param name="arTarget">出力したいポインター</param>
        public static void OutputByteArray(string szTitle, byte[] arTarget)
        {
            // The bytes {1, 255}, for example, give "1 255 ", including the trailing space.
            string szBuff = "";
            foreach (byte by in arTarget)
            {
                szBuff += by.ToString() + " ";
            }
            Utilities.Debug.OutputDebugString("{0} {1}", szTitle, szBuff);
        }

        #endregion



        #region ***** ログ出力 *****

        /// <summary>
        /// Set once by InitializeLogger; while it is empty, the log menu launches nothing.
        /// </summary>
        private static string m_szLogFilePath = "";

        /// <summary>
        /// ログ出力処理の初期化
        /// </summary>
        public static void InitializeLogger()
        {
            //--- 出力先フォルダ、ファイル名の設定
            string szLogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                                       + @"\SoftAdvance\PinPrint\" + PinUtil.AssemblyName + @"\Log";
            // The file name is today's date in LOGFILE_FORMAT, giving one file per day; because
            // the path is set only here, a session that runs past midnight keeps writing to the
            // first day's file.
            m_szLogFilePath = szLogFolderPath + @"\" + DateTime.Today.ToString(PinDefine.LOGFILE_FORMAT) + PinDefine.LOG_EXT;

            // Any failure here is swallowed so that startup continues; if the listener's
            // LogFileName was not set, Trace output does not reach the file.
            try
            {
                //--- 出力先フォルダを作成
                Directory.CreateDirectory(szLogFolderPath);
                //--- 古いファイルを削除
                DeleteOldLog(szLogFolderPath, 7);
                //--- 出力リスナーの作成
                DefaultTraceListener Listener =
                    (DefaultTraceListener)System.Diagnostics.Trace.Listeners["Default"];
                //--- 出力先を設定
                Listener.LogFileName = m_szLogFilePath;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 古いログファイルを削除
        /// </summary>
        /// <param name="szLogFolderPath">ログフォルダのパス</param>
        /// <param name="nTerm">「本日 − nTerm」より古いファイルを削除</param>
        /// <remarks>
        /// 例：「nTerm=7」         本日が 2011/05/20 の場合、
        ///                         2011/05/13 以前のファイルを削除。
        /// </remarks>
        private static void DeleteOldLog(string szLogFolderPath, int nTerm)
        {
            // The cutoff is today minus nTerm. With 7, a file dated exactly seven days ago is
            // deleted (CompareTo is 0) and one dated six days ago is kept.
            DateTime DelDay = DateTime.Today.AddDays(-nTerm);
            //--- すべてのログファイルを日付順に処理
            string[] arFiles = System.IO.Directory.GetFiles(szLogFolderPath, "*" + PinDefine.LOG_EXT);
            // The loop treats ordinal name order as date order, oldest first, and stops at the
            // first file newer than the cutoff.
            Array.Sort(arFiles, StringComparer.Ordinal);
            foreach (string srFile in arFiles)
            {
                try
                {
                    //--- ファイル名を日付に変換
                    string szFileName = Path.GetFileNameWithoutExtension(srFile);
                    // Names that do not match LOGFILE_FORMAT throw here and are skipped by the
                    // outer catch, and the loop moves on to the next file.
                    DateTime FileDay = DateTime.ParseExact(szFileName, PinDefine.LOGFILE_FORMAT, null);
                    // ファイル名と削除対象日を比較し、古いか同じならファイルを削除
                    if (FileDay.CompareTo(DelDay) <= 0)
                    {
                        try
                        {
                            // A file that cannot be deleted is ignored on its own and does not
                            // stop the loop.
                            File.Delete(srFile);
                        }
                        catch { }
                    }
                    else
                    {
                        //--- 条件のファイルは無いので終了
                        break;
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="szMsg">出力メッセージ</param>
        public static void WriteLine(Object szMsg)
        {
            // Passing through "{0}" writes the object's text rather than treating it as a format
            // string; a plain string argument binds to the other overload, where an empty args
            // array leaves it unformatted.
            WriteLine("{0}", szMsg);
        }

        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="szFormat">出力フォーマット文字列</param>
        /// <param name="args">フォーマットに渡す変数</param>
        public static void WriteLine(String szFormat, params object[] args)
        {
            //--- 書式を解析した後の文字列
            string szBuff;
            //--- フォーマットする変数があれば、フォーマットする
            if (args != null && args.Length > 0)
                szBuff = String.Format(szFormat, args);
            else
                szBuff = szFormat;

            // The prefix is local time to the second; Trace.WriteLine reaches every registered
            // listener, including the default one whose file InitializeLogger set.
            szBuff = DateTime.Now.ToString("yyyyMMdd HH:mm:ss ") + szBuff;
            //--- デバッグ出力
            System.Diagnostics.Trace.WriteLine(szBuff);
        }

        /// <summary>
        /// エラー発生時にログファイルを開く
        /// </summary>
        public static void ShowErrorLog()
        {
            // Reuses the log menu entry, which opens m_szLogFilePath with no language prompt.
            OptionMenuProc(PinDefine.OPT_MENU_SHOWLOG);
        }

        #endregion


        #region ***** メッセージ取得 *****

        /// <summary>
        /// メッセージ取得(引数がない場合)
        /// </summary>
        /// <param name="szMsgNo"> メッセージ番号を指定</param>
        /// <returns> メッセージ取得</returns>
        public static String GetMessage(String szMsgNo)
        {
            // Null args make the overload below return the resource text as it is, without calling
            // String.Format.
            return GetMessage(szMsgNo, null);
        }

        /// <summary>
        /// メッセージ取得(引数がある場合はフォーマットして返す)
        /// </summary>
        /// <param name="szMsgNo"> メッセージ番号を指定</param>
        /// <param name="args">フォーマットに渡す変数</param>
        /// <returns> メッセージ取得(フォーマット済みの文字列を返す)</returns>
        public static string GetMessage(string szMsgNo, params Object[] args)
        {
            //--- リソースから書式を取得
            string szBuff = Resources.ResourceManager.GetString(szMsgNo);

            if (args != null)
            {
                // Fills {0}, {1} and so on from args; for example, Failed_PinInit receives
                // AppName.
                szBuff = String.Format(szBuff, args);
            }

            return szBuff;
        }

        #endregion

        #region ***** ソフト電池処理 *****

        /// <summary>
        /// ソフト電池に課金されているか
        /// </summary>
        public static bool IsChargedSoftDenchi()
        {
            // A positive status asks the manager, status 0 (volume) is always true, and a negative
            // status is false.
            int status = NotifyUseage.CheckLicense();
            if (status > 0)
                return SoftDenchiForm.Instance.SoftDenchiMan.IsChargedSoftDenchi();
            else
                return (status == 0) ? true : false;
        }

        /// <summary>
        /// ソフト電池残数をチェックをしてソフト電池ダイアログ表示
        /// </summary>
        /// <returns>成功したらtrue 失敗したらfalse。</returns>
        public static bool CheckSoftDenchiRest()
        {
            // Uses the same status mapping as IsChargedSoftDenchi, but asks the manager to check
            // the remaining count instead.
            int status = NotifyUseage.CheckLicense();
            if (status > 0)
                return SoftDenchiForm.Instance.SoftDenchiMan.CheckSoftDenchiRest(true, false);
            else
                return (status == 0) ? true : false;
        }

        /// <summary>
        /// ソフト電池終了
        /// </summary>
        public static void TerminateSoftDenchi()
        {
            // Terminate runs only on the SoftDenchi route; volume or refused statuses do nothing.
            int status = NotifyUseage.CheckLicense();
            if (status > 0)
                SoftDenchiForm.Instance.SoftDenchiMan.Terminate();
        }

        #endregion



        #region ***** Stopwatch ファンクション *****

        /// <summary>
        /// A single shared stopwatch, so overlapping or nested timings overwrite each other.
        /// </summary>
        private static Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Reset followed by Start restarts the count from zero.
        /// </summary>
        public static void StartTimer()
        {
            //計測終了
            stopWatch.Reset();

            //計測開始
            stopWatch.Start();
        }

        public static void EndTimer(string Msg, bool ShowMsg)
        {
            // Elapsed time is read while the stopwatch keeps running, so repeated EndTimer calls
            // report the cumulative time since the last StartTimer.
            string sMsg = string.Format(Msg + ":{0}ミリ秒", stopWatch.ElapsedMilliseconds.ToString());
            Utilities.Debug.OutputDebugString(sMsg);

            if (ShowMsg == true)
            {
                // Shown as a modal box that blocks until it is dismissed.
                MessageBox.Show(sMsg);
            }
        }

        #endregion

        #region NotifyUseage
        /// <summary>
        /// Null until InitPinPrint creates it; every license query in this class dereferences it.
        /// </summary>
        private static NotifyUseageModel NotifyUseage = null;
        #endregion
    }

}
