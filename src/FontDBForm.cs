/*
 * Decrypts the font database file with the key and IV supplied by the add-in's font database,
 * writes the plain bytes as a CSV in the temp folder and opens that file in Notepad. A missing
 * file, a missing key or IV, or a failed decryption ends in a logged warning box rather than an
 * exception. The form is reached through a single instance that is recreated after the previous
 * one is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Utilities;
using Excel = Microsoft.Office.Interop.Excel;

namespace PinPrintCom
{
	/// <summary>
	/// 読み込んだフォントデータベースを CSV にしてメモ帳で表示します。
	/// </summary>
	public class FontDBForm : System.Windows.Forms.Form
	{
		static FontDBForm FInstance = null;

		// シングルトン
		public static FontDBForm Instance
		{
			get
			{
				// A disposed form cannot be shown again, so a closed instance is replaced instead
				// of being returned.
				if ((FInstance == null) || (FInstance.IsDisposed))
				{
					FInstance = new FontDBForm();
				}
				return FInstance;
			}
		}

		/// <summary>
		/// フォントデータベースファイルを復号化して FontDB.csv に書き出し、メモ帳で開きます。
		/// </summary>
		public void ShowFontDBCsv(Excel.Application xlsApp)
		{
			string szDBFile = PinUtil.FontDBFilePath;
			if (!File.Exists(szDBFile))
			{
				ShowWarning(PinUtil.GetMessage("NotFound_FontDB", szDBFile));
				return;
			}

			byte[] key, iv;
			PinDefine.AddIn.GetFontDB().GetKeyIv(out key, out iv);
			// A null key or IV skips decryption and takes the same path as a file that fails to
			// decrypt, because DecryptFile also returns null on any error.
			using (MemoryStream msData = (key == null || iv == null) ? null : RAngUtil.DecryptFile(szDBFile, key, iv))
			{
				if (msData == null)
				{
					ShowWarning(PinUtil.GetMessage("Failed_LoadDB_001"));
					return;
				}

				string szCsvFile = Path.Combine(Path.GetTempPath(), PinFontDB.FONTDB_CSV_NAME);
				// Each call overwrites the same fixed file name in the user's temp folder.
				File.WriteAllBytes(szCsvFile, msData.ToArray());
				try
				{
					// The quotes keep a temp path with spaces as one argument; if Notepad fails to
					// start, the error is only logged.
					Process.Start("notepad.exe", "\"" + szCsvFile + "\"");
				}
				catch (Exception ex)
				{
					PinUtil.WriteLine(ex);
				}
			}
		}

		private void ShowWarning(string szMessage)
		{
			PinUtil.WriteLine(szMessage);
			MessageBox.Show(szMessage, PinUtil.AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}
}
