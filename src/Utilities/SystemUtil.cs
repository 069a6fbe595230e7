/*
 * Wraps registry access under HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE, chosen from RegistType by
 * GetRootKey, and opens files or URLs with their associated program. Reads return empty or null
 * when the subkey or value is absent, and writes create the subkey as needed. FileExecute turns
 * every failure into false, optionally with a message box. On Unix it checks that the path exists
 * before handing it to xdg-open; elsewhere it relies on the Windows shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Utilities
{
    /// <summary>
    /// レジストリの種類
    /// </summary>
    public enum RegistType
    {
        /// <summary>
        /// HKEY_CURRENT_USER
        /// </summary>
        Current = 0,
        /// <summary>
        /// HKEY_LOCAL_MACHINE
        /// </summary>
        MachineAll,
    }

    /// <summary>
    /// レジストリ、ファイル実行のユーティリティ
    /// </summary>
    public static class SystemUtil
    {
        /// <summary>
        /// 文字列値を読みます。無ければ "" を返します。
        /// </summary>
        public static string GetRegistValue(RegistType type, string szSubKey, string szName)
        {
            object oValue = GetRegistObjValue(type, szSubKey, szName);
            // Non-string values come back through ToString, so a DWORD of 1 reads as "1"; a
            // missing subkey and a missing value both give "".
            return (oValue == null) ? "" : oValue.ToString();
        }

        /// <summary>
        /// 文字列値を書きます。
        /// </summary>
        public static void SetRegistValue(RegistType type, string szSubKey, string szName, string szValue)
        {
            SetRegistObjValue(type, szSubKey, szName, szValue, RegistryValueKind.String);
        }

        /// <summary>
        /// 値を読みます。無ければ null を返します。
        /// </summary>
        public static object GetRegistObjValue(RegistType type, string szSubKey, string szName)
        {
            // OpenSubKey opens the key read-only and returns null for a missing subkey, which is
            // why the null test comes before GetValue.
            using (RegistryKey key = GetRootKey(type).OpenSubKey(szSubKey))
            {
                return (key == null) ? null : key.GetValue(szName);
            }
        }

        /// <summary>
        /// 値を種類を指定して書きます。サブキーが無ければ作ります。
        /// </summary>
        public static void SetRegistObjValue(RegistType type, string szSubKey, string szName, object oValue, RegistryValueKind kind)
        {
            // CreateSubKey opens an existing subkey for writing, or creates every missing level of
            // the path.
            using (RegistryKey key = GetRootKey(type).CreateSubKey(szSubKey))
            {
                key.SetValue(szName, oValue, kind);
            }
        }

        /// <summary>
        /// サブキーを配下ごと削除します。
        /// </summary>
        public static void RemoveRegistSubKey(RegistType type, string szSubKey)
        {
            // The false argument makes a missing subkey a no-op instead of an exception.
            GetRootKey(type).DeleteSubKeyTree(szSubKey, false);
        }

        /// <summary>
        /// ファイルや URL を関連付けられたプログラムで開きます(Windows 以外では xdg-open)。
        /// </summary>
        /// <param name="szFile">ファイルパスまたは URL</param>
        /// <param name="bWait">終了まで待つ</param>
        /// <param name="bHide">ウィンドウを隠す</param>
        /// <param name="bShowError">失敗したときメッセージを表示する</param>
        /// <returns>開けたら true</returns>
        public static bool FileExecute(string szFile, bool bWait, bool bHide, bool bShowError)
        {
            try
            {
                ProcessStartInfo psi;
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // xdg-open は見つからないファイルでも起動するので、ShellExecute と同じく先に確かめる
                    if (!szFile.Contains("://") && !File.Exists(szFile) && !Directory.Exists(szFile))
                        throw new FileNotFoundException(szFile);
                    // Windows の区切り文字(MONO_IOMAP が読み替えるもの)は外のプログラムには通じない
                    if (!szFile.Contains("://"))
                        szFile = szFile.Replace('\\', '/');
                    // The path is quoted so that a path with spaces reaches xdg-open as one
                    // argument, and UseShellExecute is false so xdg-open itself runs as the
                    // process.
                    psi = new ProcessStartInfo("xdg-open", "\"" + szFile + "\"");
                    psi.UseShellExecute = false;
                }
                else
                {
                    psi = new ProcessStartInfo(szFile);
                    // With UseShellExecute, Windows opens a document or URL with its associated
                    // program instead of requiring an executable.
                    psi.UseShellExecute = true;
                }
                if (bHide)
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                using (Process proc = Process.Start(psi))
                {
                    // Process.Start can return null when no new process is started, for example
                    // when the shell hands the file to a running program, so the wait is skipped
                    // then.
                    if (bWait && proc != null)
                        proc.WaitForExit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // The failure always goes to debug output, and to an error box with the file as
                // its caption only when bShowError is true.
                Debug.OutputDebugString("FileExecute {0}: {1}", szFile, ex.Message);
                if (bShowError)
                    MessageBox.Show(ex.Message, szFile, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private static RegistryKey GetRootKey(RegistType type)
        {
            // Any value other than MachineAll, including an undefined cast value, falls back to
            // HKEY_CURRENT_USER.
            return (type == RegistType.MachineAll) ? Registry.LocalMachine : Registry.CurrentUser;
        }
    }
}
