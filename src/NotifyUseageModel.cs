/*
 * Reports product usage to a remote endpoint at most once per configured interval and checks the
 * license values stored on the machine. Initialize loads the product key, company name, encrypted
 * product information, product ID and user ID from the registry. It passes the product information
 * to Product and reads the last send day from a per-version subkey. It must run before
 * CheckLicense, IsSendDay or Send give meaningful results. Send posts a form-encoded query built
 * by GetQueryString and returns at once. ResponseCallback later either stores the current day as
 * the last send day or renames the font database information file, depending on the reply text.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Web;
using System.Threading;

namespace PinPrintCom
{
    public class NotifyUseageModel
    {
        #region 定数
        /// <summary>
        /// 送信先URL
        /// </summary>
        private const string NOTIFY_URL = "http://www.vendor.example/pittari/log/volume/volume.cgi";

        /// <summary>
        /// リクエストクエリのフォーマット
        /// </summary>
        private const string QUERY_FORMAT = "prcd={0}&cmp={1}&pid={6}&uid={2}&ver={3}&aver={4}&dt={5}";

        /// <summary>
        /// 送信タイミングのフォーマット
        /// </summary>
        private const string SENDTIME_FORMAT = "yyyy/MM/dd";

        /// <summary>
        /// 送信済時間のレジストリ名
        /// </summary>
        private const string LASTNOTIFY_NM = "LastNotify";

        /// <summary>
        /// ユーザIDのレジストリ名
        /// </summary>
        private const string USER_ID = "UserID";

        /// <summary>
        /// プロダクトIDのレジストリ名
        /// </summary>
        private const string PRODUCT_ID = "ProductID";

        /// <summary>
        /// プロダクトキーのレジストリ名
        /// </summary>
        private const string PRODUCT_KEY = "ProductKey";

        /// <summary>
        /// プロダクト情報のレジストリ名
        /// </summary>
        private const string PRODUCT_INF = "ProductInf";

        /// <summary>
        /// 会社名のレジストリ名
        /// </summary>
        private const string COMPANY_NAME = "CompanyName";
        #endregion

        #region フィールド
        /// <summary>
        /// デバッグモード
        /// </summary>
        public bool IsDebug = false;

        /// <summary>
        /// 送信間隔日数
        /// </summary>
        public int SendTermDay = 0;

        /// <summary>
        /// 送信間隔月数
        /// </summary>
        public int SendTermMonth = 1;

        /// <summary>
        /// タイムアウト
        /// </summary>
        public int SendTimeout = 30000;

        /// <summary>
        /// プロダクトキー
        /// </summary>
        private string m_szProductKey = "";

        /// <summary>
        /// 企業名
        /// </summary>
        private string m_szCompanyName = "";

        /// <summary>
        /// プロダクト情報
        /// </summary>
        private string m_szProductInf = "";

        /// <summary>
        /// ユーザID
        /// </summary>
        private string m_szUserID = "";

        /// <summary>
        /// ライセンスID
        /// </summary>
        private string m_szProductID = "";

        /// <summary>
        /// 送信済日時
        /// </summary>
        private DateTime m_dtLastNotifyDay = DateTime.MinValue;
        #endregion

        #region プロパティ
        /// <summary>
        /// プロダクト情報モデル
        /// </summary>
        public ProductInfModel Product;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public NotifyUseageModel()
        {
            // Product is created here so that Initialize can hand it the stored product
            // information before CheckLicense compares keys.
            this.Product = new ProductInfModel();
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 送信すべき日かどうか
        /// </summary>
        public bool IsSendDay
        {
            get
            {
                // デバッグモードなら常に送信
                if (this.IsDebug)
                {
                    return true;
                }
                // 未来の送信日なら常に送信
                if (this.m_dtLastNotifyDay.Date > DateTime.Now)
                {
                    return true;
                }
                // Take the defaults of 0 days and 1 month: a send recorded on the 10th of one
                // month becomes due from the 10th of the next. When nothing was stored the value
                // is DateTime.MinValue, so the result lies far in the past and a send is due.
                DateTime dtNotify = this.m_dtLastNotifyDay.AddDays(this.SendTermDay);
                dtNotify = dtNotify.AddMonths(this.SendTermMonth);
                // Only dates are compared, so the send becomes due at the start of the due day
                // regardless of time of day.
                return (dtNotify.Date.CompareTo(DateTime.Today) <= 0);
            }
        }

        /// <summary>
        /// バージョン別のサブキーを取得します
        /// </summary>
        public string PinVersionSubKey
        {
            get
            {
                // The last send day is kept per assembly name, so each assembly tracks its own
                // interval, while the license values stay under the base key.
                return "Software\\QuavoVio\\PinPrint\\" + PinUtil.AssemblyName;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // アクティベーションキー
            this.m_szProductKey = Utilities.SystemUtil.GetRegistValue(Utilities.RegistType.MachineAll, PinDefine.APP_REG_KEY, PRODUCT_KEY);
            // 企業名
            this.m_szCompanyName = Utilities.SystemUtil.GetRegistValue(Utilities.RegistType.MachineAll, PinDefine.APP_REG_KEY, COMPANY_NAME);
            // プロダクト情報
            this.m_szProductInf = Utilities.SystemUtil.GetRegistValue(Utilities.RegistType.MachineAll, PinDefine.APP_REG_KEY, PRODUCT_INF);
            // ユーザID
            this.m_szUserID = Utilities.SystemUtil.GetRegistValue(Utilities.RegistType.Current, PinDefine.APP_REG_KEY, USER_ID);
            // プロダクトID
            this.m_szProductID = Utilities.SystemUtil.GetRegistValue(Utilities.RegistType.MachineAll, PinDefine.APP_REG_KEY, PRODUCT_ID);

            // プロダクト情報セット(復号化→モデルプロパティセット)
            this.Product.SetEncryptProductInf(this.m_szProductInf);

            // 送信済日時
            string szLastDay = Utilities.SystemUtil.GetRegistValue(Utilities.RegistType.Current, this.PinVersionSubKey, NotifyUseageModel.LASTNOTIFY_NM);
            // An empty value means no send has been recorded, so the MinValue default stays and
            // IsSendDay reports a send as due.
            if (szLastDay != "")
            {
                try
                {
                    // The text must match yyyy/MM/dd exactly, as written by the LastNotifyDay
                    // setter, and both use the current culture's date separator for '/'. A
                    // malformed value is ignored and the previous value kept.
                    this.m_dtLastNotifyDay = DateTime.ParseExact(szLastDay, SENDTIME_FORMAT, null);
                }
                catch
                {
                } 
            }
        }

        /// <summary>
        /// ProductKeyを取得します
        /// </summary>
        public string ProductKey
        {
            get
            {
                return this.m_szProductKey;
            }
        }

        /// <summary>
        /// 企業名を取得します
        /// </summary>
        public string CompanyName
        {
            get
            {
                return this.m_szCompanyName;
            }
        }

        /// <summary>
        /// プロダクト情報を取得します
        /// </summary>
        public string ProductInf
        {
            get
            {
                return this.m_szProductInf;
            }
        }

        /// <summary>
        /// ライセンスIDを取得します
        /// </summary>
        public string ProductID
        {
            get
            {
                return this.m_szProductID;
            }
        }

        /// <summary>
        /// ユーザIDを取得または設定します
        /// </summary>
        public string UserID
        {
            get
            {
                return this.m_szUserID;
            }
            set
            {
                this.m_szUserID = value;
                // Setting the user ID also persists it under the current-user hive, so it survives
                // restarts and is sent as uid.
                Utilities.SystemUtil.SetRegistValue(Utilities.RegistType.Current, PinDefine.APP_REG_KEY, USER_ID, this.m_szUserID);
            }
        }

        /// <summary>
        /// 送信済日時を取得または設定します
        /// </summary>
        public DateTime LastNotifyDay
        {
            get
            {
                return this.m_dtLastNotifyDay;
            }
            set
            {
                this.m_dtLastNotifyDay = value;
                // Only the day is persisted, so the time part is lost the next time Initialize
                // reads it back.
                string szLastDay = this.m_dtLastNotifyDay.ToString(SENDTIME_FORMAT);
                // -- 送信時間 --
                // Software\QuavoVio\PinPrint\{AppliName}[See:PinVersionSubKey]
                Utilities.SystemUtil.SetRegistValue(Utilities.RegistType.Current, this.PinVersionSubKey, NotifyUseageModel.LASTNOTIFY_NM, szLastDay);
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 送信
        /// </summary>
        public IAsyncResult Send()
        {
            // リクエストストリーム作成
            try
            {
                // Only the company name is URL-encoded, as UTF-8 bytes in %XX form, which keeps
                // the body plain ASCII. The other values are inserted as read.
                byte[] byteQuery = Encoding.ASCII.GetBytes(this.GetQueryString());
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(NOTIFY_URL);
                request.Timeout = this.SendTimeout;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteQuery.Length;
                // The body is written synchronously before the response is requested, so
                // connection failures here land in the catch below and yield null.
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(byteQuery, 0, byteQuery.Length);
                    reqStream.Close();
                }
                // The request itself is passed as state so that the callback, which runs on a
                // thread-pool thread, can finish it with EndGetResponse.
                return request.BeginGetResponse(new AsyncCallback(this.ResponseCallback), request);
            }
            catch
            {
            }
            // Null tells the caller the request could not be started; no day is stored in that
            // case, so IsSendDay stays true.
            return null;
        }

        /// <summary>
        /// Completes the request started by Send and acts on a short text reply from the endpoint.
        /// </summary>
        private void ResponseCallback(IAsyncResult ar)
        {
            HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
            try
            {
                using (WebResponse response = request.EndGetResponse(ar))
                {
                    using (Stream resStream = response.GetResponseStream())
                    {
                        // Replies with any other content type are dropped without changing state.
                        if (response.ContentType.ToLower().Contains("text/plain") || response.ContentType.ToLower().Contains("text/html"))
                        {
                            StreamReader sr = new StreamReader(resStream, Encoding.UTF8);
                            string szResult = sr.ReadToEnd();
                            // Reply "0" records now as the last send day, restarting the interval.
                            // Any text other than "0" or "999" leaves state unchanged, so the next
                            // due check sends again.
                            if (szResult == "0")
                            {
                                this.LastNotifyDay = DateTime.Now;
                            }
                            else if (szResult == "999")
                            {
                                this.ChangeFontDBInfName();
                            }
                        } 
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged and swallowed, leaving the last send day unchanged. This
                // includes a timeout or an HTTP error status raised by EndGetResponse.
                PinUtil.WriteLine(ex);
            }
        }

        /// <summary>
        /// フォント情報DB用拡張子を変更する
        /// </summary>
        private void ChangeFontDBInfName()
        {
            string szInfPath = PinUtil.FontDBInfPath;
            // The backup keeps the same name with extension 999, for example a file named x.inf
            // becomes x.999.
            string szBackupPath = Path.ChangeExtension(szInfPath, "999");

            // Nothing is done when the information file is already absent, for example after an
            // earlier rename.
            if (!File.Exists(szInfPath))
            {
                return;
            }

            // Up to 10 attempts are made with a 100 ms pause after each failure, about one second
            // of waiting at most. After the last failure the method returns without renaming.
            for (int i = 0, n = 10; i < n; i++)
            {
                try
                {
                    // An existing backup is deleted first because File.Move fails when the
                    // destination already exists.
                    if (File.Exists(szBackupPath))
                    {
                        File.Delete(szBackupPath);
                    }
                    File.Move(szInfPath, szBackupPath);
                    break;
                }
                catch
                {
                    Thread.Sleep(100);
                    continue;
                }
            }
        }
        /// <summary>
        /// ライセンスキーチェック
        /// </summary>
        /// <returns></returns>
        /// <remarks>1：対話型、0:即時終了、-2:不正値(対話型のみ)</remarks>
        public int CheckLicense()
        {
            // ProductKeyがない→未インストール
            // ProductInfがない→未インストール
            if (string.IsNullOrEmpty(this.ProductKey) || string.IsNullOrEmpty(this.CompanyName) ||
                 string.IsNullOrEmpty(this.ProductInf) || string.IsNullOrEmpty(this.ProductID))
            {
                return 1;
            }

            // プロダクトキーと保存されているキー情報が一致しなければインストールキー違い
            if (!this.Product.ProductKey.Equals(this.ProductKey))
            {
                return -2;
            }

            return 0;
        }
        #endregion
        #region 内部メソッド
        /// <summary>
        /// リクエストクエリを取得
        /// </summary>
        private string GetQueryString()
        {
            // Placeholders refer to positions in args: {0} prcd, {1} cmp, {2} uid, {3} ver, {4}
            // aver and {5} dt. {6} pid sits third in the format but last in the array.
            string szFormat = NotifyUseageModel.QUERY_FORMAT;

            // The version text has its "ver " prefix removed, so "ver 1.2" is sent as "1.2". The
            // timestamp is local time as 14 digits from year through second.
            object[] args = new object[]{
                this.ProductKey, 
                HttpUtility.UrlEncode(this.CompanyName, Encoding.UTF8),
                this.UserID,
                PinDefine.AddIn.GetExcelVersion().ToString(),
                PinUtil.AppVersion.Replace("ver ", ""),
                DateTime.Now.ToString("yyyyMMddHHmmss"),
                this.ProductID,
            };

            return string.Format(szFormat, args);
        }
        #endregion
    }
}
