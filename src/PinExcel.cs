using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.IO;
using Utilities;

namespace PinPrintCom {
    /// <summary>
    /// Execute Microsoft Excel.
    /// </summary>
    public class PinExcel {

        /// <summary>
        /// {0} is filled with the location index by RegistTrustedFolderPath. The template is fixed
        /// to the 14.0 registry branch.
        /// </summary>
        private const string SECURITY_REGKEY = @"Software\Microsoft\Office\14.0\Excel\Security\Trusted Locations\Location{0}";
        private const string SECURITY_VALNM = "Path";

        private string m_szPrtFilePath;
        private int m_nSrcPageCount;
        private PinPassword m_dicPass;
        /// <summary>
        /// This holds the full registry key paths added during the current PinPrint run.
        /// </summary>
        private List<string> m_lstTrustLocationKey;

        /// <summary>
        /// Construction.
        /// </summary>
        public PinExcel() {
            m_dicPass = new PinPassword();
            m_lstTrustLocationKey = new List<string>();
        }

        /// <summary>
        /// Print to Excel.
        /// </summary>
        /// <param name="xlsApp">Excel application.</param>
        /// <param name="pinMode">A mode.</param>
        public void PinPrint(Excel.Application xlsApp, string pinMode) {
            Excel.Workbook xlsSrcBook = null;
            Excel.Window xlsSrcWindow = null;
            Excel.Sheets xlsSrcSheets = null;
            Excel.Window xlsPrnWindow = null;
            Excel.Workbook xlsPrnBook = null;
            Excel.Sheets xlsPrnSheets = null;
            Excel.Workbook xlsPinBook = null;
            object xlsPrnActiveSheet = null;
            Excel.Dialogs xlsDialogs = null;
            Excel.Dialog xlsDialog = null;
            bool bDeletePrnWindow = true;

            // Initialize.
            m_nSrcPageCount = 0;
            // This is reset on each call, so DeleteWorkBook never removes the previous run's file.
            m_szPrtFilePath = "";
            try {
                // Exit if there's no book.
                if (xlsApp.ActiveWindow == null) return;

                try {
                    // Canceled print when print setting screen was closed.
                    xlsApp.DisplayAlerts = false;
                    xlsApp.ScreenUpdating = false;
                    try {
                        // Unselect the Graph window,
                        if (!UnSelectGraphWindow(xlsApp.ActiveWindow)) {
                            // Exit if any one is not selected.
                            ShowMessageBox(xlsApp, PinUtil.GetMessage("Failed_Print_007"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }

                        // Set source Objects.
                        xlsSrcWindow = xlsApp.ActiveWindow;
                        xlsSrcBook = xlsApp.ActiveWorkbook;
                        xlsSrcSheets = xlsSrcWindow.SelectedSheets;

                        // Get pages count from the selected sheets.
                        m_nSrcPageCount = GetPageCountFromSheets(xlsSrcSheets);

                        // Exit if any one is not selected.
                        if (m_nSrcPageCount <= 0) {
                            ShowMessageBox(xlsApp, PinUtil.GetMessage("Failed_Print_005"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }

                        // Show the message.
                        xlsApp.StatusBar = PinUtil.GetMessage("NowPrinting");

                        // Get the sheet that including the page setting information sheet.
                        string[] szSheetNames = PinDefine.AddIn.GetPageLayoutSheets(xlsSrcWindow);

                        // Add path of trusted folder for pin-print.
                        AddTrustedFolderPath();

                        // Open the book that for pin-print.
                        xlsPinBook = OpenFile(xlsApp, PinUtil.MacroFilePath, true, Type.Missing);
                        try {
                            // Hide the book that for pin-print.
                            if (xlsPinBook != null) {
                                // The macro book's window is found by its file name and hidden so
                                // it does not appear to the user. It is closed in the finally
                                // block either way.
                                xlsApp.Windows[Path.GetFileName(PinUtil.MacroFilePath)].Visible = false;
                            }

                            // Get print window.
                            xlsPrnWindow = GetPrintBookWindow(xlsSrcWindow);
                            if (xlsPrnWindow == null) return;

                            // Create print objects.
                            xlsPrnBook = xlsPrnWindow.Parent;
                            xlsPrnSheets = xlsPrnWindow.SelectedSheets;

                            // Execute pin-print.
                            if (!xlsApp.Run(Path.GetFileName(PinUtil.MacroFilePath) + "!PinPrint", PinUtil.AssemblyName, Properties.Settings.Default.ContinueError, PinUtil.IsTrial, szSheetNames,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing)) {
                                throw new Exception("Macro Error");
                            }
                        } finally {
                            // Close the book that for pin-print.
                            if (xlsPinBook != null) {
                                xlsPinBook.Close(false);
                            }
                        }

                        // Set page break display of source sheets.
                        SetDisplayPageBreaks(xlsSrcSheets, Properties.Settings.Default.DispPageBreaks, Properties.Settings.Default.DispPageBreaks);

                        // Show page breaks of print sheets.
                        SetDisplayPageBreaks(xlsPrnSheets, true, false);

                        // Select the page setting sheet.
                        xlsPrnActiveSheet = xlsPrnSheets[(string)GetSheetName(xlsSrcWindow.ActiveSheet)];
                        SelectSheet(xlsPrnActiveSheet, true);

                        try {
                            // Copying the view can throw for some window types, which is ignored.
                            xlsPrnWindow.View = xlsSrcWindow.View;
                        } catch { }

                        // Select the all page setting sheet.
                        foreach (object oxlsSheet in xlsPrnSheets) {
                            SelectSheet(oxlsSheet, true);
                        }
                        SelectSheet(xlsPrnActiveSheet, true);

                        // Restore display.
                        SelectPrnSheet(xlsSrcWindow, xlsPrnWindow, true);
                        // On version 12 and later, the source window is activated and screen
                        // updating turned on before the print window is activated, so the display
                        // refreshes before the print or preview.
                        if (PinDefine.AddIn.GetExcelVersion() >= ExcelVersion.Excel2007) {
                            // Activate of src window.
                            xlsSrcWindow.Activate();
                            xlsApp.ScreenUpdating = true;

                            // Activate of prn window.
                            xlsPrnWindow.Activate();
                        }
                    } finally {
                        // Alerts and screen updating are restored before any dialog or preview,
                        // whether preparation succeeded or not.
                        xlsApp.DisplayAlerts = true;
                        if (!xlsApp.ScreenUpdating) xlsApp.ScreenUpdating = true;
                    }

                    // Confirm print or preview.
                    if (pinMode.Equals(PinDefine.PIN_PRINT)) {
                        if (Properties.Settings.Default.DispPrintDialog) {
                            xlsDialogs = xlsApp.Dialogs;
                            xlsDialog = xlsDialogs[Excel.XlBuiltInDialog.xlDialogPrint];
                            // Show print dialog.
                            xlsApp.Visible = true;
                            // A false result from the print dialog means the user cancelled. The
                            // print book is still deleted in the finally block.
                            if (xlsDialog.Show(
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing
                            ) == false) {
                                // Canceled.
                                return;
                            }
                        } else {
                            // Print directly the without dialog box.
                            xlsPrnSheets.PrintOut(Type.Missing, // From
                                Type.Missing, // To
                                Type.Missing, // Copies
                                Type.Missing, // Preview
                                Type.Missing, // ActivePrinter
                                Type.Missing, // PrintToFile
                                Type.Missing, // Collate
                                Type.Missing // prToFileName
                            );
                        }
                    } else if (pinMode.Equals(PinDefine.PIN_PREVIEW)) {
                        // Print of preview.
                        xlsApp.Visible = true;
                        // Waitting application is visible.
                        if (PinDefine.AddIn.GetExcelVersion() >= ExcelVersion.Excel2013) {
                            // On version 15 and later, pending window messages are processed ten
                            // times so the application becomes visible before the preview opens.
                            for (int i = 1; i <= 10; i++) System.Windows.Forms.Application.DoEvents();
                        }
                        // Show print preview.
                        xlsPrnBook.PrintPreview(true);

                        // Copy back page setup to the source book.
                        xlsApp.ScreenUpdating = false;
                        xlsApp.DisplayAlerts = false;
                        CopyPageSetupWorkBook(xlsSrcBook, xlsPrnSheets);

                        // On version 11 and earlier, the active sheet is reselected and a view
                        // changed in preview is carried back to the source window.
                        if (PinDefine.AddIn.GetExcelVersion() <= ExcelVersion.Excel2003) {
                            // Select the active sheet.
                            SelectSheet(xlsPrnActiveSheet, true);

                            // Refresh of display.
                            try {
                                if (!xlsPrnWindow.View.Equals(xlsSrcWindow.View)) {
                                    xlsSrcWindow.Activate();
                                    xlsSrcWindow.View = xlsPrnWindow.View;
                                }
                            } catch { }
                        }
                    } else {
                        // Cancel.
                        bDeletePrnWindow = false;
                    }
                } finally {
                    // Delete print book.
                    if (xlsPrnWindow != null && bDeletePrnWindow) {
                        try {
                            // Each step is wrapped separately so a failing COM call does not stop
                            // the copy from being deleted.
                            if (xlsApp.ScreenUpdating) xlsApp.ScreenUpdating = false;
                        } catch { }
                        try {
                            xlsApp.DisplayAlerts = false;
                        } catch { }
                        // The book is taken from the window's Parent because the local book
                        // reference may not be set when preparation failed.
                        DeleteWorkBook((Excel.Workbook)xlsPrnWindow.Parent);
                    }

                    // Clear the status bar.
                    xlsApp.StatusBar = false;
                }
            } catch (Exception err) {
                string file = "";
                if (xlsSrcBook != null) file = xlsSrcBook.FullName;
                PinUtil.WriteLine("{0}\r\n{1}", file, err);
                // The user is offered the error log. The book name in the message is empty if the
                // source book was never reached.
                if (ShowMessageBox(xlsApp, string.Format(PinUtil.GetMessage("Failed_Print_003", Path.GetFileName(file))), MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes) PinUtil.ShowErrorLog();
            } finally {
                if (!xlsApp.ScreenUpdating) xlsApp.ScreenUpdating = true;
                xlsApp.DisplayAlerts = true;

                // Delete a restriction value for pin-print.
                RemoveTrustedFolderPath();

                // Release resource.
                xlsDialogs = null;
                xlsDialog = null;
                xlsPrnActiveSheet = null;
                xlsSrcBook = null;
                xlsSrcWindow = null;
                xlsSrcSheets = null;
                xlsPrnWindow = null;
                xlsPrnBook = null;
                xlsPrnSheets = null;
                xlsPinBook = null;
                xlsApp = null;
                // COM wrappers are released by a forced collection after all references are
                // cleared.
                GC.Collect();
            }
        }

        /// <summary>
        /// Check to pin-print is completed.
        /// The problem by the print setting screen remaining.
        /// </summary>
        /// <param name="xlsApp">Excel application.</param>
        private bool CanPinPrint(Excel.Application xlsApp) {
            // Setting DisplayAlerts throws while the print settings screen is still open, which is
            // how an unfinished print is detected.
            try {
                xlsApp.DisplayAlerts = false;

                // Normal ending.
                return true;
            } catch {
                ShowMessageBox(xlsApp, PinUtil.GetMessage("Failed_Print_001"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            } finally {
                xlsApp = null;
            }
        }

        /// <summary>
        /// Get window of print to a book.
        /// If no window was found, new book are created.
        /// </summary>
        /// <param name="xlsSrcWindow">A window.</param>
        /// <returns>Window of print a book.</returns>
        private Excel.Window GetPrintBookWindow(Excel.Window xlsSrcWindow) {
            Excel.Workbook xlsPrnSrcBook = xlsSrcWindow.Parent;
            Excel.Workbook xlsPrnBook = null;
            Excel.Window xlsPrnWindow = null;
            try {
                try {
                    // Get window of print book.
                    xlsPrnBook = OpenPrnBook(xlsSrcWindow);
                    if (xlsPrnBook == null) return null;

                    // No window was closed because it protects in it. 
                    if (!xlsPrnBook.ProtectWindows) {
                        // Windows are closed from the highest index down to 2, because closing one
                        // shifts the indexes of those after it. Window 1 is kept as the print
                        // window. A book with protected windows keeps them all.
                        for (int i = xlsPrnBook.Windows.Count; i > 1; i--) {
                            xlsPrnBook.Windows[i].Close(false);
                        }
                    }

                    // Get window.
                    xlsPrnWindow = xlsPrnBook.Windows[1];

                    // Activate window.
                    xlsPrnWindow.Activate();

                    // Select sheet equal to source.
                    SelectPrnSheet(xlsSrcWindow, xlsPrnWindow, false);

                    // Set page setting information.
                    if (xlsPrnWindow.ActiveSheet != null) { // Exception of Visual Basic Editor 
                        try {
                            // Normal view is forced before the page-setup text is rewritten.
                            // Setting it can throw for some sheet types, which is ignored.
                            xlsPrnWindow.View = Excel.XlWindowView.xlNormalView;
                        } catch { }

                        // reverse = false expands &Z and &F to the source book's path and name,
                        // because the copy would otherwise print its own temp file path.
                        PinDefine.AddIn.SetPageSetBookInfo(xlsPrnSrcBook, xlsPrnWindow.SelectedSheets, false);
                    }
                } catch (Exception ex) {
                    xlsPrnWindow = null;
                    // The inner window reference is cleared before rethrowing, so the finally
                    // block deletes the print book.
                    throw new Exception("", ex);
                }
                return xlsPrnWindow;
            } finally {
                // On success the return value is already evaluated, so clearing xlsPrnWindow
                // afterwards does not change what the caller receives.
                if (xlsPrnWindow == null) {
                    // Delete print book.
                    DeleteWorkBook(xlsPrnBook);
                }

                // Release resource.
                xlsPrnSrcBook = null;
                xlsSrcWindow = null;
                xlsPrnBook = null;
                xlsPrnWindow = null;
            }
        }

        /// <summary>
        /// Open the book for print.
        /// </summary>
        /// <param name="xlsSrcWindow">Original book window.</param>
        /// <returns>Book for print.</returns>
        private Excel.Workbook OpenPrnBook(Excel.Window xlsSrcWindow) {
            Excel.Workbook xlsTmpBook = null;
            Excel.Workbook xlsPrnBook = null;
            Excel.Application xlsApp = null;
            Excel.Workbook xlsSrcBook = null;
            Excel.Worksheet xlsSrcSheet = null;
            Excel.Worksheet xlsTmpSheet = null;
            object oPassword = "";
            try {
                xlsApp = xlsSrcWindow.Application;

                // Save the source of the book.
                xlsSrcBook = xlsSrcWindow.Parent;
                m_szPrtFilePath = SaveBookToTemp(xlsSrcBook);

                if (xlsSrcBook.HasPassword) {
                    bool bShowMessage = true;
                    // The password cache is checked first, keyed by the temp path, so a password
                    // typed in an earlier run with the same key is reused without asking.
                    oPassword = GetPassword(m_szPrtFilePath);
                    if (oPassword == null) {
                        // Version 12 and later prompt for the password before the first open. A
                        // cancelled prompt returns null and ends the print.
                        if (PinDefine.AddIn.GetExcelVersion() >= ExcelVersion.Excel2007) {
                            oPassword = ShowInputPasswordForm(xlsSrcBook.Application, PinUtil.GetMessage("FilePassword"), PinUtil.GetMessage("DispFileNameFormat", xlsSrcBook.Name));
                            if (oPassword == null) return null;
                        } else {
                            // Older versions try an empty password first, without an error message
                            // on failure. OpenWithPasswordXls then prompts.
                            oPassword = "";
                            bShowMessage = false;
                        }
                    }

                    // Open print book.
                    xlsPrnBook = OpenWithPasswordXls(xlsApp, oPassword, xlsSrcBook.WriteReserved, Path.GetFileName(xlsSrcBook.Name), bShowMessage);
                } else {
                    // Open print book.
                    xlsPrnBook = OpenFile(xlsApp, m_szPrtFilePath, xlsSrcBook.WriteReserved, Type.Missing);
                }
                if (xlsPrnBook == null) return null;

                // Uniformity of a sheet name.
                if (xlsSrcBook.Worksheets.Count == xlsPrnBook.Worksheets.Count) {
                    for (int i = 1; i <= xlsSrcBook.Worksheets.Count; i++) {
                        xlsSrcSheet = xlsSrcBook.Worksheets[i];
                        xlsTmpSheet = xlsPrnBook.Worksheets[i];
                        if (!xlsSrcSheet.Name.Equals(xlsTmpSheet.Name)) {
                            xlsTmpSheet.Name = xlsSrcSheet.Name;
                        }
                    }
                } else {
                    ShowMessageBox(xlsApp, PinUtil.GetMessage("Failed_Print_004", xlsSrcBook.Name), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }

                // Only the source's selected sheets are unprotected in the copy. A false result
                // means the user cancelled, or the book is shared.
                if (!Unprotect(xlsSrcWindow.SelectedSheets, xlsPrnBook)) return null;

                // Presence of user view.
                if (HasCreateView(xlsSrcBook)) {
                    // Display user view.
                    ShowPinCustomView(xlsPrnBook);
                }

                // Set return value.
                xlsTmpBook = xlsPrnBook;
            } finally {
                // xlsTmpBook is set only at the very end, so any early return or exception deletes
                // the half-prepared copy and its file.
                if (xlsTmpBook == null) {
                    // Delete print book.
                    DeleteWorkBook(xlsPrnBook);
                }

                // Release resource.
                xlsPrnBook = null;
                xlsTmpSheet = null;
                xlsSrcSheet = null;
                xlsSrcBook = null;
                xlsSrcWindow = null;
                xlsApp = null;
            }
            // The returned book is the open temp copy. Its file path stays in m_szPrtFilePath
            // until DeleteWorkBook removes it.
            return xlsTmpBook;
        }

        /// <summary>
        /// Save book to folder of temporary.
        /// </summary>
        /// <param name="xlsSrcBook">Saved book</param>
        /// <returns>Book saved file path.</returns>
        private string SaveBookToTemp(Excel.Workbook xlsSrcBook) {
            string szWorkFileFullNm; // File name after change.
            string szWorkFileExtnt; // File extension after change.
            string szWorkDirPath; // Folder of temporary.
            string szWorkFilePath; // File path after change.

            try {
                szWorkFileFullNm = xlsSrcBook.Name;

                // Version 11 and earlier cannot save a copy under a 2007-style extension, so
                // ConvertExtension maps such extensions to .xls.
                if (PinDefine.AddIn.GetExcelVersion() <= ExcelVersion.Excel2003) {
                    szWorkFileExtnt = ConvertExtension(szWorkFileFullNm);
                } else {
                    szWorkFileExtnt = Path.GetExtension(szWorkFileFullNm);
                }

                szWorkDirPath = GetTempFolderPath();
                Directory.CreateDirectory(szWorkDirPath);

                // Book file path after change.
                szWorkFilePath = Path.Combine(szWorkDirPath, PinUtil.GetMessage("File_Suffix", Path.GetFileNameWithoutExtension(szWorkFileFullNm), m_nSrcPageCount) + szWorkFileExtnt);

                // Presence of user view.
                if (HasCreateView(xlsSrcBook)) {

                    // Create user view.
                    AddPinCustomView(xlsSrcBook);
                }

                // Delete file when remaining.
                DeleteWorkBook(null, szWorkFilePath);

                // Save file.
                xlsSrcBook.SaveCopyAs(szWorkFilePath);
            } finally {
                // Delete a user view.
                DeletePinCustomView(xlsSrcBook);

                xlsSrcBook = null;
            }
            // Set return value.
            return szWorkFilePath;
        }

        /// <summary>
        /// Open the book.
        /// </summary>
        /// <param name="xlsApp">Excel application.</param>
        /// <param name="szFilePath">File path.</param>
        /// <param name="bReadOnly">Read only flag.</param>
        /// <param name="pPassword">The password.</param>
        private Excel.Workbook OpenFile(Excel.Application xlsApp, string szFilePath, bool bReadOnly, object pPassword) {
            try {
                // UpdateLinks 0 opens without updating external links. Local true interprets the
                // file with the local language settings.
                return xlsApp.Workbooks.Open(
                        szFilePath, /* FileName */
                        0, /* UpdateLinks */
                        bReadOnly, /* ReadOnly */
                        Type.Missing, /* Format */
                        pPassword, /* Password */
                        Type.Missing, /* WriteResPassword */
                        Type.Missing, /* IgnoreReadOnlyRecommended */
                        Type.Missing, /* Origin */
                        Type.Missing, /* Delimiter */
                        Type.Missing, /* Editable */
                        Type.Missing, /* Notify */
                        Type.Missing, /* Converter */
                        Type.Missing, /* AddToMru */
                        true, /* Local */
                        Type.Missing); /* CorruptLoad */
            } catch (Exception ex) {
                // The file path is attached to the exception, so the log shows which file failed
                // to open.
                throw new Exception(szFilePath, ex);
            } finally {
                xlsApp = null;
            }
        }

        /// <summary>
        /// Open a book with a password.
        /// </summary>
        /// <param name="xlsApp">Excel application.</param>
        /// <param name="pPassword">The password.</param>
        /// <param name="bReadOnly">Read only flag.</param>
        /// <param name="szSrcFileName">Source book file name.</param>
        /// <param name="bShowMessage">Preview flag of message.</param>
        /// <returns>Book.</returns>
        private Excel.Workbook OpenWithPasswordXls(Excel.Application xlsApp, object pPassword, bool bReadOnly, string szSrcFileName, bool bShowMessage) {
            Excel.Workbook xlsPrnBook = null;

            try {
                // Try create of print book.
                xlsPrnBook = OpenFile(xlsApp, m_szPrtFilePath, bReadOnly, pPassword);

                // Creation of print book completed and registers password.
                if (pPassword != null) {
                    RegistPassword(m_szPrtFilePath, pPassword);
                }
            } catch (Exception err) {

                // Delete the password from the cache.
                UnRegistPassword(m_szPrtFilePath);

                // The first failure after the silent empty-password attempt shows no error. Later
                // attempts always pass true.
                if (bShowMessage) {
                    // Output information and message is output of message error.
                    PinUtil.WriteLine(err);
                    ShowMessageBox(xlsApp, PinUtil.GetMessage("PasswordError"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // Try again by asking a password.
                pPassword = ShowInputPasswordForm(xlsApp, PinUtil.GetMessage("FilePassword"), PinUtil.GetMessage("DispFileNameFormat", szSrcFileName));
                if (pPassword != null) {
                    // This recurses until an open succeeds or the user cancels the prompt. Each
                    // failed attempt prompts again, and a cancel returns null.
                    xlsPrnBook = OpenWithPasswordXls(xlsApp, pPassword, bReadOnly, szSrcFileName, true);
                }
            } finally {
                xlsApp = null;
            }

            // Set return value.
            return xlsPrnBook;
        }

        /// <summary>
        /// Delete a protection of sheet.
        /// </summary>
        /// <param name="xlsSrcSheets">Worksheets of original book.</param>
        /// <param name="xlsPrnBook">Book for print.</param>
        private bool Unprotect(Excel.Sheets xlsSrcSheets, Excel.Workbook xlsPrnBook) {

            // Variable.
            Excel.Worksheet xlsPrnSheet = null;
            object pPassword = Type.Missing;

            try {
                // Use the same password for the following sheets.
                bool isPassword = false;
                bool isFirstError = true;
                bool isError = false;

                // Of sheet is.
                foreach (object oWsSrc in xlsSrcSheets) {
                    if (oWsSrc is Excel.Worksheet) {

                        Excel.Worksheet ws = (Excel.Worksheet)oWsSrc;

                        if (ws.ProtectContents) {
                            // Sheet with a lock presence.

                            // Sheet of print is acquired.
                            xlsPrnSheet = xlsPrnBook.Worksheets[ws.Name];

                            // Select sheet.
                            xlsPrnSheet.Select(true);

                            // Sheets in a shared book cannot be unprotected, so the print is
                            // refused and the sheet is named in the message.
                            if (xlsPrnBook.MultiUserEditing) {
                                // Exception if it is sharing book.
                                ShowMessageBox(xlsPrnBook.Application, PinUtil.GetMessage("Failed_Print_006", ws.Name), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return false;
                            }

                            // Cached sheet passwords are keyed by temp path plus "/book/" plus
                            // sheet name, so they are separate from the book password key.
                            string szKey = m_szPrtFilePath + "/book/" + ws.Name;
                            isError = false;

                            // The first time tries by hard code.
                            if (!isPassword) {
                                pPassword = "QuavoVio";
                            }

                            // Try unprotecting a sheet by memory password in registration.
                            object oPassReg = GetPassword(szKey);
                            // A cached password for this sheet overrides both the default and the
                            // last entered one.
                            if (oPassReg != null) {
                                pPassword = oPassReg;
                            }

                            // The loop repeats until Unprotect succeeds or the user cancels, in
                            // which case the method returns false. A successful password is
                            // cached.
                            while (true) {
                                try {
                                    // Delete protection of sheet.
                                    xlsPrnSheet.Unprotect(pPassword);
                                    RegistPassword(szKey, pPassword);
                                    break;
                                } catch {
                                    // Delete a password in the cache.
                                    UnRegistPassword(szKey);

                                    if (isFirstError) {
                                        // An indication of the first time.
                                        isFirstError = false;
                                        isPassword = true;
                                    }

                                    // The first failure on each sheet is silent, because it is the
                                    // automatic default or cached try. Later failures show
                                    // PasswordError.
                                    if (isError) {
                                        // Error message output.
                                        ShowMessageBox(xlsSrcSheets.Application, PinUtil.GetMessage("PasswordError"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    } else {
                                        // I do not show the message because is one of the first.
                                        isError = true;
                                    }

                                    ShowInputPasswordForm(xlsSrcSheets.Application, PinUtil.GetMessage("SheetPassword"), PinUtil.GetMessage("DispSheetNameFormat", xlsPrnSheet.Name), true, out pPassword, ref isPassword);
                                    if (pPassword == null) return false;
                                    // An empty entry falls back to the fixed default password.
                                    if (pPassword.ToString() == "") {
                                        // Hard code will be password when no entry.
                                        pPassword = "QuavoVio";
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            } finally {
                // Release resource.
                xlsPrnSheet = null;
                xlsSrcSheets = null;
                xlsPrnBook = null;
            }
        }

        /// <summary>
        /// Delete a book for print.
        /// </summary>
        /// <param name="xlsBook">Book for print.</param>
        private void DeleteWorkBook(Excel.Workbook xlsBook) {
            DeleteWorkBook(xlsBook, m_szPrtFilePath);
        }

        private void DeleteWorkBook(Excel.Workbook xlsBook, string szDeleteFilePath) {
            // Delete book for print.
            try {
                if (xlsBook != null) {
                    // The book is closed without saving before its file is deleted. Each step logs
                    // its own failure and does not throw.
                    xlsBook.Close(false);
                }
            } catch (Exception ex) {
                PinUtil.WriteLine(ex);
            }

            // Delete print file.
            try {
                // Exit if file has not created.
                if (!string.IsNullOrEmpty(szDeleteFilePath)) {
                    File.Delete(szDeleteFilePath);
                }
            } catch (Exception ex) {
                PinUtil.WriteLine(ex);
            }

            // Release resource.
            xlsBook = null;
        }

        /// <summary>
        /// Set break display of sheet or chart. 
        /// </summary>
        /// <param name="xlsSheets">Sheet collection.</param>
        /// <param name="PageBreaks">True to display page breaks; false to hide page breaks</param>
        /// <param name="AutomaticPageBreaks">True to display page auto breaks; false to hide page auto breaks.</param>
        public void SetDisplayPageBreaks(Excel.Sheets xlsSheets, bool PageBreaks, bool AutomaticPageBreaks) {
            // Set display of book.
            try {
                foreach (object oxlsSheet in xlsSheets) {
                    if (oxlsSheet is Excel.Worksheet) {
                        Excel.Worksheet ws = (Excel.Worksheet)oxlsSheet;
                        // Set break display of sheet. 
                        SetDisplayPageBreaks(ws, PageBreaks);

                        // Only when set to another as a page break.
                        if (PageBreaks != AutomaticPageBreaks) {
                            try {
                                ws.DisplayAutomaticPageBreaks = AutomaticPageBreaks;
                            } catch { }
                        }
                    } else if (oxlsSheet is Excel.DialogSheet) {
                        Excel.DialogSheet ds = (Excel.DialogSheet)oxlsSheet;
                        // Set break display of sheet. 
                        SetDisplayPageBreaks(ds, PageBreaks);
                        if (PageBreaks != AutomaticPageBreaks) {
                            try {
                                ds.DisplayAutomaticPageBreaks = AutomaticPageBreaks;
                            } catch { }
                        }
                    }
                }
            } finally {
                xlsSheets = null;
            }
        }

        /// <summary>
        /// Set page setting information to a book.
        /// </summary>
        /// <param name="xlsSrcBook">Source book.</param>
        /// <param name="xlsPrnSheets">Sheet for print.</param>
        /// <param name="reverse">the flag of reverse setting.</param>
        public static void SetPageSetBookInfo(Excel.Workbook xlsSrcBook, Excel.Sheets xlsPrnSheets, bool reverse) {
            Excel.PageSetup xlsPs = null;
            try {
                string szValue;
                string szSrcBookPath = xlsSrcBook.Path;
                string szSrcBookName = xlsSrcBook.Name;

                string szSheetName;
                foreach (object oxlsSheet in xlsPrnSheets) {
                    // Name of sheet.
                    szSheetName = GetSheetName(oxlsSheet);

                    // It gets the information set to an object by the name of a sheet.
                    xlsPs = GetPageSetup(xlsSrcBook.Sheets[szSheetName]);

                    // Hide page breaks.
                    SetDisplayPageBreaks(oxlsSheet, false);

                    // Get the information set to an object.
                    xlsPs = GetPageSetup(oxlsSheet);

                    // LeftHeader
                    try {
                        szValue = ChangeHeaderFooterValue(szSrcBookPath, szSrcBookName, xlsPs.LeftHeader, reverse);
                        if (!xlsPs.LeftHeader.Equals(szValue)) {
                            xlsPs.LeftHeader = szValue;
                        }
                    } catch { }
                    // CenterHeader
                    try {
                        szValue = ChangeHeaderFooterValue(szSrcBookPath, szSrcBookName, xlsPs.CenterHeader, reverse);
                        if (!xlsPs.CenterHeader.Equals(szValue)) {
                            xlsPs.CenterHeader = szValue;
                        }
                    } catch { }
                    // RightHeader
                    try {
                        szValue = ChangeHeaderFooterValue(szSrcBookPath, szSrcBookName, xlsPs.RightHeader, reverse);
                        if (!xlsPs.RightHeader.Equals(szValue)) {
                            xlsPs.RightHeader = szValue;
                        }
                    } catch { }
                    // LeftFooter
                    try {
                        szValue = ChangeHeaderFooterValue(szSrcBookPath, szSrcBookName, xlsPs.LeftFooter, reverse);
                        if (!xlsPs.LeftFooter.Equals(szValue)) {
                            xlsPs.LeftFooter = szValue;
                        }
                    } catch { }
                    // CenterFooter
                    try {
                        szValue = ChangeHeaderFooterValue(szSrcBookPath, szSrcBookName, xlsPs.CenterFooter, reverse);
                        if (!xlsPs.CenterFooter.Equals(szValue)) {
                            xlsPs.CenterFooter = szValue;
                        }
                    } catch { }
                    // RightFooter
                    try {
                        szValue = ChangeHeaderFooterValue(szSrcBookPath, szSrcBookName, xlsPs.RightFooter, reverse);
                        if (!xlsPs.RightFooter.Equals(szValue)) {
                            xlsPs.RightFooter = szValue;
                        }
                    } catch { }
                }
                // Select the first sheet.
                xlsPrnSheets.Select(true);
            } finally {
                // Release resource.
                xlsPs = null;
                xlsSrcBook = null;
                xlsPrnSheets = null;
            }
        }

        /// <summary>
        /// Destination has been changed in value for correspondence to separation path.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="name">File name.</param>
        /// <param name="value">Value.</param>
        /// <param name="reverse">the flag of reverse setting.</param>
        public static string ChangeHeaderFooterValue(string path, string name, string value, bool reverse) {
            // A trailing backslash is added to a non-empty path, so the &Z replacement yields a
            // folder that the file name can follow directly. For example, with path C:\Docs and
            // name Book1.xlsx, the text "&Z&F" expands to "C:\Docs\Book1.xlsx". An unsaved book
            // has an empty path and stays empty.
            if (!path.Equals("") && !path.EndsWith(@"\")) path += @"\";
            // The reverse direction turns the literal text back into the &Z and &F codes. The path
            // is replaced before the name, so a full path collapses to "&Z&F" rather than leaving
            // the name inside a literal folder. An empty path is skipped, because replacing ""
            // would throw.
            if (reverse) {
                if (!path.Equals("")) {
                    // Include the path from the front.
                    value = value.Replace(path, "&Z");
                }
                // Include a file name.
                value = value.Replace(name, "&F");
            } else {
                // Put a path to a part with the path.
                value = value.Replace("&Z", path);
                // Copy file name to a part of the file name.
                value = value.Replace("&F", name);
            }
            return value;
        }

        /// <summary>
        /// It returns the service owner property to copy source book.
        /// </summary>
        /// <param name="xlsSrcBook">Source book.</param>
        /// <param name="xlsPrnSheets">Sheet for print.</param>
        private void CopyPageSetupWorkBook(Excel.Workbook xlsSrcBook, Excel.Sheets xlsPrnSheets) {

            Excel.PageSetup xlsPsSrc = null;
            Excel.PageSetup xlsPsTmp = null;

            try {
                // Reproduction of print condition.
                PinDefine.AddIn.SetPageSetBookInfo(xlsSrcBook, xlsPrnSheets, true);
                string szSheetName;
                foreach (object oxlsSheet in xlsPrnSheets) {
                    szSheetName = GetSheetName(oxlsSheet);

                    // In the case of Excel 2013 or later, charts are skipped.
                    if (!(oxlsSheet is Excel.Chart) || PinDefine.AddIn.GetExcelVersion() < ExcelVersion.Excel2013) {
                        // This information is taken out by the name of a sheet.
                        xlsPsSrc = GetPageSetup(xlsSrcBook.Sheets[szSheetName]);

                        // Get the information set to an object.
                        xlsPsTmp = GetPageSetup(oxlsSheet);

                        // Copy.
                        PinDefine.AddIn.CopyPageSetup(xlsPsTmp, xlsPsSrc);
                    }
                }
            } finally {
                xlsSrcBook = null;
                xlsPrnSheets = null;
                xlsPsSrc = null;
                xlsPsTmp = null;
            }
        }

        /// <summary>
        /// It returns the service owner property to copy.
        /// </summary>
        /// <param name="xlsFromPs">Copy source.</param>
        /// <param name="xlsToPs">Copy destination.</param>
        public static void CopyPageSetup(Excel.PageSetup xlsFromPs, Excel.PageSetup xlsToPs) {
            // Each property has its own try block, so a property the printer or sheet type rejects
            // does not stop the remaining ones. A value is written only when it differs from the
            // destination.
            try {
                // Orientation.
                try {
                    if (!xlsToPs.Orientation.Equals(xlsFromPs.Orientation)) {
                        xlsToPs.Orientation = xlsFromPs.Orientation;
                    }
                } catch { }
                // Zoom
                try {
                    if (!xlsToPs.Zoom.Equals(xlsFromPs.Zoom)) {
                        xlsToPs.Zoom = xlsFromPs.Zoom;
                    }
                } catch { }
                // FitToPagesTall
                try {
                    if (!xlsToPs.FitToPagesTall.Equals(xlsFromPs.FitToPagesTall)) {
                        xlsToPs.FitToPagesTall = xlsFromPs.FitToPagesTall;
                    }
                } catch { }
                // FitToPagesWide
                try {
                    if (!xlsToPs.FitToPagesWide.Equals(xlsFromPs.FitToPagesWide)) {
                        xlsToPs.FitToPagesWide = xlsFromPs.FitToPagesWide;
                    }
                } catch { }
                // PaperSize
                try {
                    if (!xlsToPs.PaperSize.Equals(xlsFromPs.PaperSize)) {
                        xlsToPs.PaperSize = xlsFromPs.PaperSize;
                    }
                } catch { }
                // PrintQuality
                try {
                    // Index 1 of PrintQuality is the horizontal resolution and index 2 the
                    // vertical one. They are copied separately because the destination may accept
                    // only one of them.
                    if (!xlsToPs.PrintQuality[1].Equals(xlsFromPs.PrintQuality[1])) {
                        xlsToPs.PrintQuality[1] = xlsFromPs.PrintQuality[1];
                    }
                } catch { }
                try {
                    if (!xlsToPs.PrintQuality[2].Equals(xlsFromPs.PrintQuality[2])) {
                        xlsToPs.PrintQuality[2] = xlsFromPs.PrintQuality[2];
                    }
                } catch { }
                // FirstPageNumber
                try {
                    if (!xlsToPs.FirstPageNumber.Equals(xlsFromPs.FirstPageNumber)) {
                        xlsToPs.FirstPageNumber = xlsFromPs.FirstPageNumber;
                    }
                } catch { }
                // TopMargin
                try {
                    if (!xlsToPs.TopMargin.Equals(xlsFromPs.TopMargin)) {
                        xlsToPs.TopMargin = xlsFromPs.TopMargin;
                    }
                } catch { }
                // BottomMargin
                try {
                    if (!xlsToPs.BottomMargin.Equals(xlsFromPs.BottomMargin)) {
                        xlsToPs.BottomMargin = xlsFromPs.BottomMargin;
                    }
                } catch { }
                // LeftMargin
                try {
                    if (!xlsToPs.LeftMargin.Equals(xlsFromPs.LeftMargin)) {
                        xlsToPs.LeftMargin = xlsFromPs.LeftMargin;
                    }
                } catch { }
                // RightMargin
                try {
                    if (!xlsToPs.RightMargin.Equals(xlsFromPs.RightMargin)) {
                        xlsToPs.RightMargin = xlsFromPs.RightMargin;
                    }
                } catch { }
                // HeaderMargin
                try {
                    if (!xlsToPs.HeaderMargin.Equals(xlsFromPs.HeaderMargin)) {
                        xlsToPs.HeaderMargin = xlsFromPs.HeaderMargin;
                    }
                } catch { }
                // FooterMargin
                try {
                    if (!xlsToPs.FooterMargin.Equals(xlsFromPs.FooterMargin)) {
                        xlsToPs.FooterMargin = xlsFromPs.FooterMargin;
                    }
                } catch { }
                // CenterHorizontally
                try {
                    if (!xlsToPs.CenterHorizontally.Equals(xlsFromPs.CenterHorizontally)) {
                        xlsToPs.CenterHorizontally = xlsFromPs.CenterHorizontally;
                    }
                } catch { }
                // CenterVertically
                try {
                    if (!xlsToPs.CenterVertically.Equals(xlsFromPs.CenterVertically)) {
                        xlsToPs.CenterVertically = xlsFromPs.CenterVertically;
                    }
                } catch { }
                // LeftHeader etc
                PinDefine.AddIn.CopyHeaderFooter(xlsFromPs, xlsToPs);

                // PrintGridlines
                try {
                    if (!xlsToPs.PrintGridlines.Equals(xlsFromPs.PrintGridlines)) {
                        xlsToPs.PrintGridlines = xlsFromPs.PrintGridlines;
                    }
                } catch { }
                // PrintHeadings
                try {
                    if (!xlsToPs.PrintHeadings.Equals(xlsFromPs.PrintHeadings)) {
                        xlsToPs.PrintHeadings = xlsFromPs.PrintHeadings;
                    }
                } catch { }
                // BlackAndWhite
                try {
                    if (!xlsToPs.BlackAndWhite.Equals(xlsFromPs.BlackAndWhite)) {
                        xlsToPs.BlackAndWhite = xlsFromPs.BlackAndWhite;
                    }
                } catch { }
                // Draft
                try {
                    if (!xlsToPs.Draft.Equals(xlsFromPs.Draft)) {
                        xlsToPs.Draft = xlsFromPs.Draft;
                    }
                } catch { }
                // PrintErrors
                try {
                    if (!xlsToPs.PrintErrors.Equals(xlsFromPs.PrintErrors)) {
                        xlsToPs.PrintErrors = xlsFromPs.PrintErrors;
                    }
                } catch { }
                // Order
                try {
                    if (!xlsToPs.Order.Equals(xlsFromPs.Order)) {
                        xlsToPs.Order = xlsFromPs.Order;
                    }
                } catch { }
                // ChartSize
                try {
                    if (!xlsToPs.ChartSize.Equals(xlsFromPs.ChartSize)) {
                        xlsToPs.ChartSize = xlsFromPs.ChartSize;
                    }
                } catch { }
            } finally {
                // Release resource.
                xlsFromPs = null;
                xlsToPs = null;
            }
        }

        /// <summary>
        /// It returns the service owner property to copy.
        /// </summary>
        /// <param name="xlsFromPs">Copy source.</param>
        /// <param name="xlsToPs">Copy destination.</param>
        public static void CopyHeaderFooter(Excel.PageSetup xlsFromPs, Excel.PageSetup xlsToPs) {
            // Unlike CopyPageSetup, the six fields share one try without a catch. The first
            // failing assignment throws to the caller and the later fields are not copied.
            try {
                // LeftHeader
                if (!xlsToPs.LeftHeader.Equals(xlsFromPs.LeftHeader)) {
                    xlsToPs.LeftHeader = xlsFromPs.LeftHeader;
                }
                // CenterHeader
                if (!xlsToPs.CenterHeader.Equals(xlsFromPs.CenterHeader)) {
                    xlsToPs.CenterHeader = xlsFromPs.CenterHeader;
                }
                // RightHeader
                if (!xlsToPs.RightHeader.Equals(xlsFromPs.RightHeader)) {
                    xlsToPs.RightHeader = xlsFromPs.RightHeader;
                }
                // LeftFooter
                if (!xlsToPs.LeftFooter.Equals(xlsFromPs.LeftFooter)) {
                    xlsToPs.LeftFooter = xlsFromPs.LeftFooter;
                }
                // CenterFooter
                if (!xlsToPs.CenterFooter.Equals(xlsFromPs.CenterFooter)) {
                    xlsToPs.CenterFooter = xlsFromPs.CenterFooter;
                }
                // RightFooter
                if (!xlsToPs.RightFooter.Equals(xlsFromPs.RightFooter)) {
                    xlsToPs.RightFooter = xlsFromPs.RightFooter;
                }
            } finally {
                // Release resource.
                xlsFromPs = null;
                xlsToPs = null;
            }
        }

        /// <summary>
        /// Get page count from the collection of sheet.
        /// </summary>
        /// <param name="xlsSheets">Collection of sheet.</param>
        private int GetPageCountFromSheets(Excel.Sheets xlsSheets) {
            // Variable.
            int nCount = 0;
            // Counting of result.
            try {
                // Worksheets add their computed page count. Chart and dialog sheets count as one
                // page each. Other sheet types add nothing.
                foreach (object oxlsSheet in xlsSheets) {
                    if (oxlsSheet is Excel.Worksheet) {

                        Excel.Worksheet xlsWorksheet = (Excel.Worksheet)oxlsSheet;
                        nCount += GetPageCountFromSheet(xlsWorksheet);
                    } else if (oxlsSheet is Excel.Chart) {
                        nCount++;
                    } else if (oxlsSheet is Excel.DialogSheet) {
                        nCount++;
                    }
                }
            } finally {
                xlsSheets = null;
            }
            return nCount;
        }

        private int GetPageCountFromSheet(Excel.Worksheet ws) {
            try {
                return PinDefine.AddIn.GetPageCount(ws);
            } finally {
                ws = null;
            }
        }

        /// <summary>
        /// Get version of Excel.
        /// </summary>
        /// <param name="xlsApp">Excel application</param>
        /// <returns>version of Excel.</returns>
        public static ExcelVersion GetExcelVersion(Excel.Application xlsApp) {
            // Variable.
            string szVersion;
            // Take out version of Excel.
            try {
                szVersion = xlsApp.Version;
                // Return value.
                ExcelVersion nRtn = default(ExcelVersion);
                try {
                    // Only the major part of the version string is used, so "14.0" becomes 14. If
                    // the string cannot be parsed, the result stays at the default ExcelVersion
                    // value, and every version comparison then treats the host as the oldest
                    // version.
                    int nVer = int.Parse(szVersion.Split('.')[0]);
                    nRtn = (ExcelVersion)nVer;
                } catch { }
                return nRtn;
            } finally {
                xlsApp = null;
            }
        }

        /// <summary>
        /// Get page count from a work sheet.
        /// </summary>
        /// <param name="ws">About a work sheet.</param>
        /// <returns>Page count.</returns>
        public static int GetPageCount(Excel.Worksheet ws) {
            try {
                // GET.DOCUMENT(50, name) is the Excel 4 macro call that returns the number of
                // pages the named sheet will print. Double quotes inside the sheet name are
                // doubled because the name sits inside a quoted macro string. For example, a sheet
                // named a"b becomes get.document(50,"a""b").
                string szCount = @"get.document(50,""" + ws.Name.Replace("\"", "\"\"") + @""")";

                double dPageCount = ws.Application.ExecuteExcel4Macro(szCount);

                // The macro result comes back as a double, and the cast truncates it to an int. A
                // sheet with nothing to print gives 0, and that 0 adds nothing to the total in
                // GetPageCountFromSheets.
                return (int)dPageCount;
            } finally {
                ws = null;
            }
        }

        /// <summary>
        /// Convert extension of Excel of 2007 to Excel 2003's.
        /// </summary>
        /// <param name="szFilePath">File path.</param>
        private string ConvertExtension(string szFilePath) {
            // File extension of Excel 2003.
            string szExt = Path.GetExtension(szFilePath).ToLower();

            // Get extension of 2003.
            for (int i = 0; i < PinDefine.ExtXls2007.Length; i++) {
                // ExtXls2007 entries are compared with the lower-cased extension, so the entries
                // must be lower case for a match.
                if (PinDefine.ExtXls2007[i].Equals(szExt)) return ".xls";
            }
            return Path.GetExtension(szFilePath);
        }

        /// <summary>
        /// Register a password.
        /// </summary>
        /// <param name="szKey">Key.</param>
        /// <param name="pValue">each data.</param>
        public void RegistPassword(string szKey, object pValue) {
            m_dicPass.Regist(szKey, pValue);
        }

        /// <summary>
        /// Unlimited of password.
        /// </summary>
        /// <param name="szKey">Key.</param>
        public void UnRegistPassword(string szKey) {
            m_dicPass.UnRegist(szKey);
        }

        /// <summary>
        /// Get a password.
        /// </summary>
        /// <param name="szKey"></param>
        /// <returns></returns>
        public object GetPassword(string szKey) {
            return m_dicPass.GetPassword(szKey);
        }

        /// <summary>
        /// Necessary information displays and the screen of the password entry is displayed.
        /// </summary>
        /// <param name="xlsApp">Excel application.</param>
        /// <param name="szMessage">Necessary information.</param>
        public string ShowInputPasswordForm(Excel.Application xlsApp, string szMessage, string szMessage2) {
            // Output variable.
            object pPassword;
            bool bLocal = false;
            // Return value.
            try {
                ShowInputPasswordForm(xlsApp, szMessage, szMessage2, false, out pPassword, ref bLocal);
            } finally {
                xlsApp = null;
            }
            // The result is null when the dialog is cancelled.
            return (string)pPassword;
        }

        /// <summary>
        /// Necessary information displays and the screen of the password entry is displayed.
        /// </summary>
        /// <param name="xlsApp">Excel application.</param>
        /// <param name="szMessage">Necessary information.</param>
        /// <param name="pPassword">A password.</param>
        /// <param name="bVisibleSamePassword">It is a preview of the option of empty password.</param>
        /// <param name="bSamePassword">Empty password is the same thing.</param>
        public void ShowInputPasswordForm(Excel.Application xlsApp, string szMessage, string szMessage2, bool bVisibleSamePassword, out object pPassword, ref bool bSamePassword) {

            pPassword = null;
            // The screen is turned on so the password dialog is drawn. Afterwards it is always
            // turned off, whatever its state was before.
            if (xlsApp != null) xlsApp.ScreenUpdating = true;

            try {
                using (InputPassForm frmPass = new InputPassForm()) {
                    // Initial value.
                    frmPass.VisibleSamePassword = bVisibleSamePassword;
                    frmPass.IsSamePassword = bSamePassword;
                    frmPass.Message = szMessage;
                    frmPass.Message2 = szMessage2;
                    // Password pressing of OK is gotten.
                    if (frmPass.ShowDialog() == DialogResult.OK) {
                        pPassword = frmPass.Password;
                        bSamePassword = frmPass.IsSamePassword;
                    }
                }
            } finally {
                if (xlsApp != null) xlsApp.ScreenUpdating = false;
                xlsApp = null;
            }
        }

        /// <summary>
        /// Select the sheet of the print window.
        /// </summary>
        /// <param name="xlsSrcWindow">Window of source.</param>
        /// <param name="xlsPrnWindow">Window of print.</param>
        /// <param name="bAdd">the flag of add sheet.</param>
        private void SelectPrnSheet(Excel.Window xlsSrcWindow, Excel.Window xlsPrnWindow, bool bAdd) {
            int i = 0;
            Excel.Workbook xlsTmpBook = null;
            string szSheetName = null;

            try {
                // Get print book.
                xlsTmpBook = xlsPrnWindow.Parent;

                // With bAdd false, the first sheet replaces the selection and the rest extend it.
                // With bAdd true, every sheet is added to the existing selection.
                foreach (object oxlsSheet in xlsSrcWindow.SelectedSheets) {

                    // Sheet name.
                    szSheetName = GetSheetName(oxlsSheet);

                    if (bAdd) {

                        // Select the sheet of source.
                        SelectSheet(xlsTmpBook.Sheets[szSheetName], false);
                    } else {
                        // Select sheet of source.
                        SelectSheet(xlsTmpBook.Sheets[szSheetName], i == 0);
                    }
                    i++;
                }
            } finally {
                // Release resource.
                xlsTmpBook = null;
                xlsSrcWindow = null;
                xlsPrnWindow = null;
            }
        }

        /// <summary>
        /// Cancel selecting of the Graph window.
        /// </summary>
        /// <param name="xlsWindow">Window.</param>
        /// <returns>True:Selecting of the Graph window was canceled.False:A dialog sheet is active.</returns>
        private bool UnSelectGraphWindow(Excel.Window xlsWindow) {
            // Variable.
            bool bOrigScreenUpdating = false;
            bool isContinue = false;
            Excel.Application xlsApp = null;
            Excel.Chart xlsChart = null;
            Excel.Workbook xlsBook = null;
            Excel.Worksheet xlsSheet = null;
            Excel.Range xlsRange = null;

            try {
                // A chart in its own window, or an embedded chart being edited, is deselected so
                // the worksheet's sheets are selected instead.
                if (xlsWindow.Type == Excel.XlWindowType.xlChartAsWindow || xlsWindow.Type == Excel.XlWindowType.xlChartInPlace) {
                    isContinue = true;
                } else {
                    xlsChart = xlsWindow.ActiveChart;
                    isContinue = xlsChart != null;
                }

                if (isContinue) {
                    xlsBook = xlsWindow.Parent;
                    // A dialog sheet cannot be deselected this way, so false is returned and the
                    // caller stops.
                    if (xlsBook.ActiveSheet is Excel.DialogSheet) return false;

                    xlsApp = xlsWindow.Application;
                    // Lock in case of displaying.
                    bOrigScreenUpdating = xlsApp.ScreenUpdating;
                    if (bOrigScreenUpdating) xlsApp.ScreenUpdating = false;
                    try {
                        // Unselect the Graph window,if the sheets are selected.
                        if (xlsBook.ActiveSheet is Excel.Worksheet) {
                            xlsSheet = xlsBook.ActiveSheet;
                            // Selecting cell A1 moves the selection off the chart. The original
                            // screen updating state is restored afterwards.
                            xlsRange = xlsSheet.Cells[1, 1];
                            xlsRange.Select();
                        }
                    } finally {
                        // Unlock in case of displaying.
                        xlsApp.ScreenUpdating = bOrigScreenUpdating;
                    }
                }

                // Normal ending.
                return true;
            } finally {
                // Release resource.
                xlsRange = null;
                xlsSheet = null;
                xlsChart = null;
                xlsBook = null;
                xlsWindow = null;
                xlsApp = null;
            }
        }

        /// <summary>
        /// Check to create for user view.
        /// </summary>
        /// <param name="xlsBook"></param>
        /// <returns></returns>
        private bool HasCreateView(Excel.Workbook xlsBook) {
            // True only when not saved and shared.
            return !(xlsBook.Saved || !xlsBook.MultiUserEditing);
        }

        /// <summary>
        /// Get user view of pin-print.
        /// </summary>
        /// <param name="xlsBook"></param>
        /// <returns></returns>
        private Excel.CustomView GetPinCustomView(Excel.Workbook xlsBook) {
            try {
                Excel.CustomViews views = xlsBook.CustomViews;
                Excel.CustomView result = null;
                string szViewName = PinUtil.AssemblyName;
                foreach (Excel.CustomView view in views) {
                    // Find the view.
                    if (szViewName == view.Name) {
                        result = view;
                        break;
                    }
                }
                return result;
            } finally {
                // Release resource.
                xlsBook = null;
            }
        }

        /// <summary>
        /// Create a user view of pin-print.
        /// </summary>
        /// <param name="xlsBook"></param>
        /// <returns></returns>
        private void AddPinCustomView(Excel.Workbook xlsBook) {
            // Variable.
            Excel.CustomViews views = null;
            try {
                // Delete in case of remaining.
                DeletePinCustomView(xlsBook);

                // Save user view. 
                views = xlsBook.CustomViews;
                // The view is saved with print settings and row/column settings, named after the
                // assembly, so GetPinCustomView can find it by that name.
                views.Add(PinUtil.AssemblyName, true, true);
            } finally {
                // Release resource.
                views = null;
                xlsBook = null;
            }
        }

        /// <summary>
        /// Delete a user view of pin-print.
        /// </summary>
        /// <param name="xlsBook"></param>
        /// <returns></returns>
        private void DeletePinCustomView(Excel.Workbook xlsBook) {
            // Variable.
            Excel.CustomView view;
            try {
                view = GetPinCustomView(xlsBook);
                if (view != null) view.Delete();
            } finally {
                // Release resource.
                xlsBook = null;
                view = null;
            }
        }

        /// <summary>
        /// Show view of pin-print.
        /// </summary>
        /// <param name="xlsBook"></param>
        /// <returns></returns>
        private void ShowPinCustomView(Excel.Workbook xlsBook) {
            // Variable.
            Excel.CustomView view;
            try {
                // Get the user view.
                view = GetPinCustomView(xlsBook);

                // Select the active sheet.
                SelectSheet(xlsBook.ActiveSheet, true);

                // Load user view.
                if (view != null) view.Show();
            } finally {
                // Release resource.
                xlsBook = null;
                view = null;
            }
        }

        /// <summary>
        /// Message appears.
        /// Make it temporary to display when screen write lock is there.
        /// </summary>
        /// <param name="xlsApp"></param>
        /// <param name="szMessage"></param>
        /// <returns></returns>
        private DialogResult ShowMessageBox(Excel.Application xlsApp, string szMessage, MessageBoxButtons btn, MessageBoxIcon icon) {
            // Return value.
            DialogResult r = DialogResult.Cancel;

            // Keep write lock of screens so far to the variable.
            bool bScreenUpdating = true;
            if (xlsApp != null) {
                bScreenUpdating = xlsApp.ScreenUpdating;
                // The screen is turned on while the message is shown, then put back to its
                // previous state.
                if (!xlsApp.ScreenUpdating) xlsApp.ScreenUpdating = true;
            }

            // As for processing.
            try {
                // Message appears.
                r = MessageBox.Show(szMessage, PinUtil.AppName, btn, icon);
            } finally {
                // Write lock of origin return a screen.
                if (xlsApp != null && xlsApp.ScreenUpdating != bScreenUpdating) xlsApp.ScreenUpdating = bScreenUpdating;

                // Release resource.
                xlsApp = null;
            }

            return r;
        }

        /// <summary>
        /// Add restriction path of pin-print.
        /// </summary>
        private void AddTrustedFolderPath() {
            // Trusted locations are registered only on version 14 and later. Older versions get no
            // entries, and the list stays empty.
            if (PinDefine.AddIn.GetExcelVersion() >= ExcelVersion.Excel2010) {
                // Clear one held for time being.
                m_lstTrustLocationKey.Clear();

                // Registration of temporary folder. 
                RegistTrustedFolderPath(GetTempFolderPath());

                // Regist the installation directory.
                RegistTrustedFolderPath(PinUtil.InstalledDirPath);
            }
        }

        /// <summary>
        /// Regist restriction path of pin-print.
        /// </summary>
        /// <param name="szValue">Restriction path</param>
        private void RegistTrustedFolderPath(string szValue) {
            int i = 0;
            string szRegistPath = "";
            string szKey = "";
            // This scans the trusted-location subkeys Location0, Location1 and so on until it
            // finds one with no Path value. That first free index is where the new path is
            // written.
            while (true) {
                szKey = string.Format(SECURITY_REGKEY, i);
                szRegistPath = SystemUtil.GetRegistValue(RegistType.Current, szKey, SECURITY_VALNM);
                if (string.IsNullOrEmpty(szRegistPath)) {
                    break;
                }
                // If the path is already registered, nothing is written or recorded. Only keys
                // this instance created are later removed, so an existing entry is never deleted.
                if (szRegistPath.Equals(szValue)) return;
                i++;
            }

            // There wasn't it because the key registered now.
            SystemUtil.SetRegistValue(RegistType.Current, szKey, SECURITY_VALNM, szValue);

            // Delete after end.
            m_lstTrustLocationKey.Add(szKey);
        }

        /// <summary>
        /// Delete restriction path of pin-print.
        /// </summary>
        private void RemoveTrustedFolderPath() {
            if (m_lstTrustLocationKey.Count > 0) {
                foreach (string szKey in m_lstTrustLocationKey) {
                    // The whole LocationN subkey is removed, not just its Path value.
                    SystemUtil.RemoveRegistSubKey(RegistType.Current, szKey);
                }
            }
        }

        /// <summary>
        /// Get full path of a temporary folder.
        /// </summary>
        /// <returns>Path of a temporary folder.</returns>
        public string GetTempFolderPath() {
            string path;
            if (PinDefine.AddIn.GetExcelVersion() >= ExcelVersion.Excel2010) {
                // On version 14 and later, the temp copy goes to a per-assembly folder under the
                // roaming application data folder. This is the same path that AddTrustedFolderPath
                // registers, so the copy and the macro open inside a trusted folder. Older
                // versions use the system temp path.
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"QuavoVio\PinPrint");
                path = Path.Combine(path, PinUtil.AssemblyName);
                path = Path.Combine(path, "Temp");
            } else {
                path = Path.GetTempPath();
            }
            return path;
        }

        /// <summary>
        /// Sheet name is returned to targeted sheet.
        /// </summary>
        /// <param name="oxlsSheet">Target sheet.</param>
        /// <returns>Sheet name.</returns>
        public static string GetSheetName(object oxlsSheet) {
            // Object of sheet.
            Excel.Worksheet oxlsWorksheet = null;
            Excel.Chart oxlsChart = null;
            Excel.DialogSheet oxlsDialogsheet = null;
            try {
                if (oxlsSheet is Excel.Worksheet) {
                    oxlsWorksheet = (Excel.Worksheet)oxlsSheet;
                    return oxlsWorksheet.Name;
                } else if (oxlsSheet is Excel.Chart) {
                    oxlsChart = (Excel.Chart)oxlsSheet;
                    return oxlsChart.Name;
                } else if (oxlsSheet is Excel.DialogSheet) {
                    oxlsDialogsheet = (Excel.DialogSheet)oxlsSheet;
                    return oxlsDialogsheet.Name;
                }
                // Only worksheets, charts and dialog sheets have a name here. Any other object
                // throws.
                throw new Exception("シート名を獲得できません。");
            } finally {
                oxlsSheet = null;
                oxlsWorksheet = null;
                oxlsChart = null;
                oxlsDialogsheet = null;
            }
        }

        /// <summary>
        /// Execute GetPageSetup of Sheets and Chart.
        /// </summary>
        /// <param name="oxlsSheet"></param>
        /// <returns></returns>
        public static Excel.PageSetup GetPageSetup(object oxlsSheet) {
            // Object of sheet.
            Excel.Worksheet oxlsWorksheet = null;
            Excel.Chart oxlsChart = null;
            Excel.DialogSheet oxlsDialogsheet = null;
            try {
                if (oxlsSheet is Excel.Worksheet) {
                    oxlsWorksheet = (Excel.Worksheet)oxlsSheet;
                    return oxlsWorksheet.PageSetup;
                } else if (oxlsSheet is Excel.Chart) {
                    oxlsChart = (Excel.Chart)oxlsSheet;
                    return oxlsChart.PageSetup;
                } else if (oxlsSheet is Excel.DialogSheet) {
                    oxlsDialogsheet = (Excel.DialogSheet)oxlsSheet;
                    return oxlsDialogsheet.PageSetup;
                }
                // Only worksheets, charts and dialog sheets have a page setup here. Any other
                // object throws.
                throw new Exception("ページ設定情報が見つかりません。");
            } finally {
                oxlsSheet = null;
                oxlsWorksheet = null;
                oxlsChart = null;
                oxlsDialogsheet = null;
            }
        }

        /// <summary>
        /// Execute Select of Sheets and Chart.
        /// </summary>
        /// <param name="oxlsSheet"></param>
        /// <param name="Replace"></param>
        public static void SelectSheet(object oxlsSheet, bool Replace) {
            // Object of sheet.
            Excel.Worksheet oxlsWorksheet = null;
            Excel._Chart oxlsChart = null;
            Excel.DialogSheet oxlsDialogsheet = null;
            try {
                // Other object types are silently ignored.
                if (oxlsSheet is Excel.Worksheet) {
                    oxlsWorksheet = (Excel.Worksheet)oxlsSheet;
                    oxlsWorksheet.Select(Replace);
                } else if (oxlsSheet is Excel._Chart) {
                    oxlsChart = (Excel._Chart)oxlsSheet;
                    oxlsChart.Select(Replace);
                } else if (oxlsSheet is Excel.DialogSheet) {
                    oxlsDialogsheet = (Excel.DialogSheet)oxlsSheet;
                    oxlsDialogsheet.Select(Replace);
                }
            } finally {
                oxlsSheet = null;
                oxlsWorksheet = null;
                oxlsChart = null;
                oxlsDialogsheet = null;
            }
        }

        /// <summary>
        /// Execute DisplayPageBreaks of Sheets and Chart.
        /// </summary>
        /// <param name="oxlsSheet"></param>
        /// <param name="PageBreaks"></param>
        public static void SetDisplayPageBreaks(object oxlsSheet, bool PageBreaks) {
            // Object of sheet.
            Excel.Worksheet oxlsWorksheet = null;
            Excel.DialogSheet oxlsDialogsheet = null;
            try {
                // Charts have no page break display, so only worksheets and dialog sheets are
                // changed.
                if (oxlsSheet is Excel.Worksheet) {
                    oxlsWorksheet = (Excel.Worksheet)oxlsSheet;
                    oxlsWorksheet.DisplayPageBreaks = PageBreaks;
                } else if (oxlsSheet is Excel.DialogSheet) {
                    oxlsDialogsheet = (Excel.DialogSheet)oxlsSheet;
                    oxlsDialogsheet.DisplayPageBreaks = PageBreaks;
                }
            } finally {
                oxlsSheet = null;
                oxlsWorksheet = null;
                oxlsDialogsheet = null;
            }
        }
    }
}
