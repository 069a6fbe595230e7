/*
 * Builds and splits single CSV lines. CreateCSVLine joins values with commas, optionally quoting
 * each value and doubling any quotes inside it. SplitCSVString reverses this with a small state
 * machine that tracks whether it is inside quotes. ConvertURLtoFileName turns a file URI into a
 * local path.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// 文字列ユーティリティ
    /// </summary>
    public static class StrUtil
    {
        /// <summary>
        /// file:// 形式の URL をファイルパスに変換します。
        /// </summary>
        public static string ConvertURLtoFileName(string szURL)
        {
            // new Uri throws UriFormatException for a relative or malformed string.
            return new Uri(szURL).LocalPath;
        }

        /// <summary>
        /// 値をカンマ区切りの１行にします。bQuote が true なら各値をダブルクォートで囲みます。
        /// </summary>
        public static string CreateCSVLine(bool bQuote, params string[] values)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0) sb.Append(',');
                // A null value is written as nothing, or as "" when quoting.
                string szValue = values[i] ?? "";
                if (bQuote)
                    sb.Append('"').Append(szValue.Replace("\"", "\"\"")).Append('"');
                else
                    sb.Append(szValue);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 区切り文字で分割します。ダブルクォートで囲まれた値の中の区切り文字と "" はそのまま値になります。
        /// </summary>
        public static string[] SplitCSVString(string szLine, char cSeparator)
        {
            List<string> lstValue = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool bInQuote = false;
            for (int i = 0; i < szLine.Length; i++)
            {
                char c = szLine[i];
                if (bInQuote)
                {
                    if (c != '"')
                        sb.Append(c);
                    else if (i + 1 < szLine.Length && szLine[i + 1] == '"')
                        sb.Append(szLine[++i]);
                    else
                        bInQuote = false;
                }
                else if (c == '"')
                    bInQuote = true;
                else if (c == cSeparator)
                {
                    lstValue.Add(sb.ToString());
                    sb.Length = 0;
                }
                else
                    sb.Append(c);
            }
            // The last value is added after the loop, so an empty line gives one empty value, and
            // "a,b," gives three values, the last one empty.
            lstValue.Add(sb.ToString());
            return lstValue.ToArray();
        }

        /// <summary>
        /// CreateCSVLine で作ったカンマ区切りの１行を分割します。
        /// </summary>
        public static string[] SplitCSVStringEx(string szLine)
        {
            return SplitCSVString(szLine, ',');
        }
    }
}
