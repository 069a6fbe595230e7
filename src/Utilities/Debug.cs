/*
 * Sends a message to debug output and formats it only when arguments are given, so text containing
 * braces passes through unchanged when there are none.
 */
namespace Utilities
{
    /// <summary>
    /// デバッグ出力
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// デバッガへ書式付きで出力します。引数が無ければ書式はそのまま出力します。
        /// </summary>
        public static void OutputDebugString(string szFormat, params object[] args)
        {
            System.Diagnostics.Debug.WriteLine((args == null || args.Length == 0) ? szFormat : string.Format(szFormat, args));
        }
    }
}
