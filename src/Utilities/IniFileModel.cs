/*
 * Reads and writes single values in an INI-style text file by reading the whole file as UTF-8 on
 * every call and, for writes, rewriting it in full. FindSection finds a header line, ignoring case
 * and surrounding spaces. FindKey then scans the lines below that header until the next line
 * starting with a bracket. A write replaces a found key line, inserts the key at the end of its
 * section, or appends a new section to the end of the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// INI ファイル([セクション] と キー=値 の行)の読み書き
    /// </summary>
    public class IniFileModel
    {
        private string m_szFilePath;

        public IniFileModel(string szFilePath)
        {
            m_szFilePath = szFilePath;
        }

        /// <summary>
        /// 値を読みます。ファイル、セクション、キーが無ければ szDefault を返します。
        /// </summary>
        public string ReadString(string szSection, string szKey, string szDefault)
        {
            List<string> lstLine = ReadLines();
            int nLine = FindKey(lstLine, szSection, szKey);
            if (nLine < 0)
                return szDefault;
            string szLine = lstLine[nLine];
            // The value is everything after the first '=', trimmed, so "Key = a=b " gives "a=b".
            return szLine.Substring(szLine.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// 値を書きます。セクションやキーが無ければ追加します。
        /// </summary>
        public void WriteString(string szSection, string szKey, string szValue)
        {
            List<string> lstLine = ReadLines();
            string szNewLine = szKey + "=" + szValue;
            int nLine = FindKey(lstLine, szSection, szKey);
            if (nLine >= 0)
            {
                // The replaced line becomes plain Key=Value, losing the original spacing around
                // the key and value.
                lstLine[nLine] = szNewLine;
            }
            else
            {
                int nSection = FindSection(lstLine, szSection);
                if (nSection < 0)
                {
                    lstLine.Add("[" + szSection + "]");
                    lstLine.Add(szNewLine);
                }
                else
                {
                    // The new key goes just before the next header, or at the end of the file; for
                    // the lines [A], x=1, [B], a new key for A lands at index 2, ahead of [B].
                    int nEnd = nSection + 1;
                    while (nEnd < lstLine.Count && !IsSection(lstLine[nEnd]))
                        nEnd++;
                    lstLine.Insert(nEnd, szNewLine);
                }
            }
            // Encoding.UTF8 writes a byte-order mark, and ReadAllLines skips it again on the next
            // read.
            File.WriteAllLines(m_szFilePath, lstLine.ToArray(), Encoding.UTF8);
        }

        private List<string> ReadLines()
        {
            List<string> lstLine = new List<string>();
            if (File.Exists(m_szFilePath))
                lstLine.AddRange(File.ReadAllLines(m_szFilePath, Encoding.UTF8));
            return lstLine;
        }

        private static bool IsSection(string szLine)
        {
            // Any line whose trimmed text starts with '[' ends a section, even if it is not a
            // well-formed header.
            return szLine.Trim().StartsWith("[");
        }

        private static int FindSection(List<string> lstLine, string szSection)
        {
            for (int i = 0; i < lstLine.Count; i++)
            {
                if (string.Equals(lstLine[i].Trim(), "[" + szSection + "]", StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private static int FindKey(List<string> lstLine, string szSection, string szKey)
        {
            int nSection = FindSection(lstLine, szSection);
            if (nSection < 0)
                return -1;
            for (int i = nSection + 1; i < lstLine.Count && !IsSection(lstLine[i]); i++)
            {
                int nEqual = lstLine[i].IndexOf('=');
                // nEqual > 0 skips lines with no '=' and lines that begin with '=', since those
                // have no key name.
                if (nEqual > 0 && string.Equals(lstLine[i].Substring(0, nEqual).Trim(), szKey, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
