/*
 * Loads, queries and produces an encrypted table of per-font size rates used to scale font sizes
 * for each font name, size and style. The open key comes from CreateFile or LoadIniFile and must
 * be set before Load, because Load derives the decryption key and IV from it. Load fills the rate
 * dictionary, the font-name set and the sorted size list. GetFontRate reads those three structures
 * together: exact keys first, then an average of the two nearest loaded sizes, which it caches
 * back into the dictionary. CreateFile, CreateIniFile and CreateInfFile write the encrypted
 * resource, the key file and the registry file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Utilities;
using System.Windows.Forms;
using PinPrintCom.Properties;

namespace PinPrintCom
{
    // PIN-PRINT FontDB 
    public class PinFontDB
    {
        public const string FONTDB_NAME = "FontDB";
        public const string FONTDB_CSV_NAME = FONTDB_NAME + ".csv";
        public const string FONTDB_KEY_NAME = FONTDB_NAME + ".key";
        public const string FONTDB_INF_NAME = FONTDB_NAME + ".inf";

        // フォント名-サイズ-スタイルのキー文字列のフォーマット
        private const string FONT_KEY_FMT = "{0}/{1}/{2}";

        // スタイルの文字列
        private const string STYLE_NORMAL = "n";
        /// <summary>
        /// Style codes form the last segment of each rate key; GetFontRate uses "bi" only when both
        /// bold and italic are requested.
        /// </summary>
        private const string STYLE_BOLD = "b";
        private const string STYLE_ITALIC = "i";
        private const string STYLE_BOLD_ITALIC = "bi";


        // 未取得フォントのデフォルト値
        public const double DEFAULT_RATE = 0.926;

        /// <summary>
        /// Maps "name/size/style" keys to rates. It holds both the rows read by Load and averages
        /// that GetFontRate adds for sizes not in the file.
        /// </summary>
        private Dictionary<string, double> m_dicResource;
        /// <summary>
        /// Each font name maps to itself, so the dictionary works as a set of fonts that have at
        /// least one row.
        /// </summary>
        private Dictionary<string, string> m_dicFontName;
        /// <summary>
        /// Holds the distinct integer sizes across all fonts, not per font, sorted ascending once
        /// Load finishes.
        /// </summary>
        private List<int> m_lstFontSize;

        private string m_szVersion;
        /// <summary>
        /// Holds the encoded key and IV. It stays null until LoadIniFile or CreateFile sets it, and
        /// Load fails while it is null.
        /// </summary>
        private byte[] m_arOpenKey;

        // フォントデータベースリソース
        public Dictionary<string, double> Resource
        {
            get { return m_dicResource; }
        }
        // フォント名の一覧
        public Dictionary<string, string> FontNameList
        {
            get { return m_dicFontName; }
        }

        // バージョン
        public string Version
        {
            get { return m_szVersion; }
            set { m_szVersion = value; }
        }
        // オープンキー
        public byte[] OpenKey
        {
            get { return m_arOpenKey; }
            set { m_arOpenKey = value; }
        }

        // 初期化
        public PinFontDB()
        {
            m_dicResource = new Dictionary<string, double>();
            m_dicFontName = new Dictionary<string, string>();
            m_lstFontSize = new List<int>();
            m_szVersion = "";
            m_arOpenKey = null;
        }

        // FontDBのiniファイルを読み込む処理
        public bool LoadIniFile(string szKeyFile)
        {
            bool bRes = false;
            // The not-found message is also used when decryption or key parsing fails, with any
            // exception text appended to it.
            string szErrMessage = PinUtil.GetMessage("NotFound_FontDB", szKeyFile);

            if (File.Exists(szKeyFile))
            {
                // The decrypted copy goes to a temp file, which the finally block deletes even
                // when decryption or reading throws.
                string szTmpKeyFile = Path.GetTempFileName();
                try
                {
                    // 暗号ファイルを復号化して一時ファイルに格納する
                    RAngUtil.CreateDecryptFile(szKeyFile, szTmpKeyFile, RAngUtil.StandardKey, RAngUtil.StandardIV);
                    if (File.Exists(szTmpKeyFile))
                    {
                        IniFileModel inif = new IniFileModel(szTmpKeyFile);

                        // Versionを上書きする
                        Version = inif.ReadString("FONTDB", "Version", Version);
                        // Version keeps its current value when the entry is absent. Success
                        // depends only on whether the Key entry parses into a non-empty byte
                        // array.
                        bRes = SetKeyFromKeyString(inif.ReadString("FONTDB", "Key", ""));
                    }
                }
                catch (Exception ex)
                {
                    szErrMessage += (Environment.NewLine + ex.ToString());
                }
                finally
                {
                    if(File.Exists(szTmpKeyFile))
                    {
                        try
                        {
                            File.Delete(szTmpKeyFile);
                        }
                        catch { }
                    }
                }
            }

            // This covers a missing key file, a missing decrypted file, an empty Key entry and any
            // exception, such as a Key value outside 0–255.
            if (!bRes)
            {
                PinUtil.WriteLine(szErrMessage);
                MessageBox.Show(szErrMessage, PinUtil.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return bRes;
        }

        // FontDB.resファイルを読み込む
        public bool Load(string szResFile)
        {
            // All three collections are cleared first, so every early return leaves the database
            // empty rather than holding stale rows.
            m_dicResource.Clear();
            m_dicFontName.Clear();
            m_lstFontSize.Clear();

            if (!File.Exists(szResFile))
            {
                string szMessage = PinUtil.GetMessage("NotFound_FontDB", szResFile);
                PinUtil.WriteLine(szMessage);
                MessageBox.Show(szMessage, PinUtil.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            byte[] key, iv;
            // This depends on OpenKey having been set by LoadIniFile or CreateFile; otherwise both
            // outputs stay null.
            GetKeyIv(out key, out iv);

            if (key == null || iv == null)
            {
                string szMessage = PinUtil.GetMessage("Failed_LoadDB_001");
                PinUtil.WriteLine(szMessage);
                MessageBox.Show(szMessage, PinUtil.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            using (MemoryStream msData = RAngUtil.DecryptFile(szResFile, key, iv))
            {
                // 復号化できなかった場合
                if (msData == null)
                {
                    string szMessage = PinUtil.GetMessage("Failed_LoadDB_001");
                    PinUtil.WriteLine(szMessage);
                    MessageBox.Show(szMessage, PinUtil.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // ハッシュ値でデータの改ざんをチェックする
                byte[] arHash = RAngUtil.GetHashValueFromMemory(msData);
                // The decrypted data passes the check only when its hash equals the decryption key
                // byte for byte.
                if (!ArrayUtil.ArrayEquals(key, arHash))
                {
                    string szMessage = PinUtil.GetMessage("Failed_LoadDB_002");
                    PinUtil.WriteLine(szMessage);
                    MessageBox.Show(szMessage, PinUtil.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                using (StreamReader sr = new StreamReader(msData))
                {
                    // Hashing has already read the stream, so it is rewound before the reader
                    // parses the CSV lines.
                    msData.Position = 0;

                    string szLine;
                    while ((szLine = sr.ReadLine()) != null)
                    {
                        // Each line must have at least six fields. A shorter line or a non-numeric
                        // rate throws outside any try block, and the exception leaves Load.
                        string[] saValue = StrUtil.SplitCSVString(szLine, ',');
                        // 項目１では、フォント名が格納されている
                        string szName = saValue[0];
                        // 項目２では、フォントサイズが格納されている
                        int nSize = 0;
                        // If the size does not parse, it is left out of the size list. Its rows
                        // are still stored under the raw size text, so only exact lookups can
                        // reach them.
                        try
                        {
                            nSize = int.Parse(saValue[1]);

                            if (m_lstFontSize.IndexOf(nSize) < 0)
                            {
                                m_lstFontSize.Add(nSize);
                            }
                        }
                        catch { }

                        // 項目３では、化けない文字のフォントサイズレート
                        AddResouceValue(CreateKey(szName, saValue[1], STYLE_NORMAL), CalcRate(saValue[2]));
                        // 項目４では、太字の化けない文字のフォントサイズレート
                        AddResouceValue(CreateKey(szName, saValue[1], STYLE_BOLD), CalcRate(saValue[3]));
                        // 項目５では、斜体の化けない文字のフォントサイズレート
                        AddResouceValue(CreateKey(szName, saValue[1], STYLE_ITALIC), CalcRate(saValue[4]));
                        // 項目６では、太字＋斜体の化けない文字のフォントサイズレート
                        AddResouceValue(CreateKey(szName, saValue[1], STYLE_BOLD_ITALIC), CalcRate(saValue[5]));

                        // フォント名を取得
                        if (!m_dicFontName.ContainsKey(szName))
                        {
                            // The first row of a font registers its name; later rows of the same
                            // font only add rates.
                            m_dicFontName.Add(szName, szName);
                        }
                    }
                    sr.Close();
                }
            }
            // Sorting is required because GetNearFontSize scans the list in order to bracket a
            // requested size.
            m_lstFontSize.Sort();

            return true;
        }

        // 暗号キーとIVを取得する
        public void GetKeyIv(out byte[] arKey, out byte[] arIv)
        {
            arKey = null;
            arIv = null;
            byte[] ar = OpenKey;
            if (ar != null)
            {
                // The key and IV come only from decoding the stored open key; nothing here uses
                // the file being read.
                RAngUtil.DecodeKeyIv(ar, out arKey, out arIv);
            }
        }

        // リソースファイルを書き出す
        public void CreateFile(string szCsvPath, string szResFile, string szVersion)
        {
            // The CSV is first rewritten as UTF-8 into the resource path, then key and IV are
            // derived from that file and the file is encrypted in place.
            ConvertToUTF8(szCsvPath, szResFile);

            byte[] arKey, arIv;
            RAngUtil.CreateKeyIv(szResFile, out arKey, out arIv);
            PinUtil.OutputByteArray("暗号化キー", arKey);
            PinUtil.OutputByteArray("暗号化IV", arIv);

            // Source and target are the same path, so the plain UTF-8 copy is replaced by its
            // encrypted form.
            RAngUtil.CreateEncryptFile(szResFile, szResFile, arKey, arIv);

            byte[] arOpen = RAngUtil.EncodeKeyIv(arKey, arIv);

            PinUtil.OutputByteArray("Reg キー", arOpen);

            // バージョンを格納する
            OpenKey = arOpen;
            // CreateIniFile, called after this, writes the Version and open key set here.
            Version = szVersion;
        }

        // iniファイルを書き出す
        public void CreateIniFile(string szIniFile)
        {
            IniFileModel inif = new IniFileModel(szIniFile);
            inif.WriteString("FONTDB", "Version", Version);
            // The key is stored as comma-separated decimal bytes, which SetKeyFromKeyString parses
            // back.
            inif.WriteString("FONTDB", "Key", ConvertKeyToString());
        }

        // 改ざん防止と難読化のため、レジストリ登録用のファイルを暗号化して出力する
        public void CreateInfFile(string szRegFile, string szInfFile)
        {
            // This uses the fixed standard key and IV rather than the per-database key, so
            // CreateRegFileFromInf can reverse it without the open key.
            RAngUtil.CreateEncryptFile(szRegFile, szInfFile, 
                                       RAngUtil.StandardKey, RAngUtil.StandardIV);
        }
        // 改ざん防止と難読化のため、レジストリ登録用のファイルを復号化して出力する
        public void CreateRegFileFromInf(string szRegFile, string szInfFile)
        {
            // This is the inverse of CreateInfFile, decrypting with the same standard key and IV.
            RAngUtil.CreateDecryptFile(szInfFile, szRegFile,
                                       RAngUtil.StandardKey, RAngUtil.StandardIV);
        }


        /*****************************************
                         以下、非公開関数
        *****************************************/
        // 文字コードを「シフトJIS」から「ＵＴＦ－８」に変換する
        private void ConvertToUTF8(string szFromFilePath, string szToFilePath)
        {
            List<string> lstBuf = new List<string>();

            // Every line is read with the system default encoding and held in memory before the
            // target is written, so source and target may be the same path.
            using (TextReader tr = new StreamReader(File.OpenRead(szFromFilePath), Encoding.Default))
            {
                string szInBuf = "";
                while ((szInBuf = tr.ReadLine()) != null)
                {
                    lstBuf.Add(szInBuf);
                }
                tr.Close();
            }

            // A StreamWriter with Encoding.UTF8 writes a byte order mark before the first line.
            using (TextWriter tw = new StreamWriter(File.Create(szToFilePath), Encoding.UTF8))
            {
                foreach (string szOutBuf in lstBuf)
                {
                    tw.WriteLine(szOutBuf);
                }
                tw.Close();
            }
        }

        // フォントの検索キーを作成する
        private string CreateKey(string szName, string rSize, string szStyle)
        {
            // For example, font "Foo", size text "10" and style "b" give the key "Foo/10/b". The
            // size text must match the CSV text exactly for a hit.
            return String.Format(FONT_KEY_FMT, szName, rSize, szStyle);
        }

        // フォントのサイズをレートに変換
        private double CalcRate(string szValue)
        {
            // The CSV stores rates as integers scaled by 10000; "9260" gives 0.926. Text that is
            // not a number throws FormatException.
            return double.Parse(szValue) / 10000.0;
        }

        // フォントデータベースリソースを追加する
        public void AddResouceValue(string szName, double rValue)
        {
            // The first value stored for a key is kept, so duplicate CSV rows and repeated cache
            // writes never change an existing rate.
            if (m_dicResource.ContainsKey(szName))
            {
                return ;
            }

            m_dicResource.Add(szName, rValue);
        }

        // フォントデータベースリソースを上書きする
        public  void UpdateResouceValue(string szName, double rValue)
        {
            // Keys that are not already present are ignored; this method never adds entries.
            if (m_dicResource.ContainsKey(szName))
            {
                m_dicResource[szName] = rValue;
            }
        }


        // フォントの取得
        // サーチ用のキーを作成
        public double GetFontRate(string szFont, double rSize, bool bBold, bool bItalic)
        {
            int nFromFontSize = 0;
            int nToFontSize   = 0;

            // スタイル文字列の作成
            string szStyle = STYLE_NORMAL;

            // If both flags are set, the combined style wins. Otherwise bold takes precedence over
            // italic, and normal is used when neither flag is set.
            if(bBold == true && bItalic == true)
            {
                szStyle = STYLE_BOLD_ITALIC;
            }
            else if (bBold)
            {
                szStyle = STYLE_BOLD;
            }
            else if (bItalic)
            {
                szStyle = STYLE_ITALIC;
            }
            // 検索キーの作成
            string szKey = CreateKey(szFont, rSize.ToString(), szStyle);
            // フォント値の検索
            double rValue = 0;
            // 検索キーでフォントサイズレートを検索
            if (m_dicResource.TryGetValue(szKey, out rValue))
            {
                // An exact key hit returns at once. This includes averages cached by earlier calls
                // for the same font, size and style.
                return rValue;
            }

            // 未取得のフォント名ならデフォルト倍率を利用する
            if (!m_dicFontName.ContainsKey(szFont))
            {
                // A font with no rows gets DEFAULT_RATE without consulting the size list.
                return DEFAULT_RATE;
            }

            // 最大・最小のフォントサイズを取得する
            GetNearFontSize(rSize, ref nFromFontSize, ref nToFontSize);

            // 上の行サイズ
            double rTopValue = DEFAULT_RATE;

            // The bracketing sizes come from all fonts, so this font may have no row at either
            // size.
            szKey = CreateKey(szFont, nFromFontSize.ToString(), szStyle);
            // A size that this font has no row for takes DEFAULT_RATE, since TryGetValue writes 0.
            if (!m_dicResource.TryGetValue(szKey, out rTopValue))
                rTopValue = DEFAULT_RATE;


            // 下の行サイズ
            double rBottomValue = rTopValue;

            // Equal bounds mean the size fell outside the loaded range or matched the first size,
            // and only one lookup is needed.
            if (nFromFontSize != nToFontSize)
            {
                szKey = CreateKey(szFont, nToFontSize.ToString(), szStyle);
                if (!m_dicResource.TryGetValue(szKey, out rBottomValue))
                    rBottomValue = DEFAULT_RATE;
            }

            // 間のレートを計算
            double rMatchValue = (rTopValue + rBottomValue) * 0.5;

            // 計算した結果を保存しておく
            AddResouceValue(CreateKey(szFont, rSize.ToString(), szStyle), rMatchValue);

            // The two rates are averaged without weighting by distance. With 0.90 at size 10 and
            // 0.95 at size 12, size 11 gives 0.925, which was cached under "Foo/11/b" before
            // returning.
            return rMatchValue;
        }

        // 最大・最小のフォントサイズを取得する
        public void GetNearFontSize(double rSize, ref int FromFontSize, ref int ToFontSize)
        {
            // The list is ascending: Load sorts the sizes of all fonts together.
            FromFontSize = m_lstFontSize[0];
            // At least one size must be loaded; with an empty list, indexing [0] throws.
            ToFontSize = m_lstFontSize[m_lstFontSize.Count - 1];

            // With sizes {8, 10, 12}, a request for 5 gives 8/8 and a request for 14 gives 12/12.
            if (FromFontSize > rSize)
            {
                ToFontSize = FromFontSize;
            }
            else if (ToFontSize < rSize)
            {
                FromFontSize = ToFontSize;
            }
            else
            {
                // The first size at or above the request closes the bracket. For 11 this is 10/12,
                // and for exactly 8 it is 8/10.
                for (int i = 1; i < m_lstFontSize.Count; i++)
                {
                    if (rSize <= m_lstFontSize[i])
                    {
                        FromFontSize = m_lstFontSize[i - 1];
                        ToFontSize = m_lstFontSize[i];
                        break;
                    }
                }
            }
        }

        // オープンキーの値をキー文字列として変換
        private string ConvertKeyToString()
        {
            // For example, bytes {12, 34, 5} become "12,34,5", and a null key becomes an empty
            // string.
            string szOpenKey = "";

            if (m_arOpenKey != null)
            {
                for (int i = 0, j = m_arOpenKey.Length; i < j; ++i)
                {
                    szOpenKey += m_arOpenKey[i];
                    if (i + 1 < j)
                    {
                        szOpenKey += ",";
                    }
                }
            }

            return szOpenKey;
        }

        // キー文字列をオープンキーの配列に格納する
        private bool SetKeyFromKeyString(string szValue)
        {
            if (String.IsNullOrEmpty(szValue))
            {
                return false;
            }

            // Split never returns null, and a string with no commas yields one element.
            String[] szArrayStr = szValue.Split(',');

            if (szArrayStr == null)
            {
                return false;
            }

            int nArrayLen = szArrayStr.Length;
            if (nArrayLen > 0)
            {
                m_arOpenKey = new byte[nArrayLen];
                for (int i = 0; i < nArrayLen; i++)
                {
                    // Each element must parse as 0–255; otherwise byte.Parse throws to the caller,
                    // and LoadIniFile catches it.
                    m_arOpenKey[i] = byte.Parse(szArrayStr[i]);
                }
                return true;
            }
            return false;
        }
    }
}
