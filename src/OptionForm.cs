/*
 * Maps seven user settings onto two rate drop-downs and five check boxes. The Load handler copies
 * the saved values into the controls, and the OK handler copies them back and saves them. The rate
 * lists are filled in the constructor from PinDefine.CustomRate, so a saved index names a position
 * in that list. A label also shows the version of the font database assigned to FontDB before the
 * form loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PinPrintCom.Properties;

namespace PinPrintCom
{
	/// <summary>
	/// オプション設定画面。OK で７つのユーザー設定を保存し、キャンセルでは何も変えません。
	/// </summary>
	public class OptionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblStdRate;
		private System.Windows.Forms.ComboBox cmbStdRate;
		private System.Windows.Forms.Label lblBoldRate;
		private System.Windows.Forms.ComboBox cmbBoldRate;
		private System.Windows.Forms.CheckBox chkContinueError;
		private System.Windows.Forms.CheckBox chkDispPrint;
		private System.Windows.Forms.CheckBox chkDispLabel;
		private System.Windows.Forms.CheckBox chkDispPrintDialog;
		private System.Windows.Forms.CheckBox chkDispPageBreaks;
		private System.Windows.Forms.Label lblFontDB;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button CancelBtn;

		/// <summary>
		/// バージョンを表示するフォントデータベース
		/// </summary>
		public PinFontDB FontDB { get; set; }

		public OptionForm()
		{
			InitializeComponent();
			// Both combo boxes get the same items in the same order, so StdRateIndex and
			// BoldRateIndex are positions in PinDefine.CustomRate; P0 shows each rate as a whole
			// percentage, for example 1.25 as 125%.
			foreach (double rRate in PinDefine.CustomRate)
			{
				cmbStdRate.Items.Add(rRate.ToString("P0"));
				cmbBoldRate.Items.Add(rRate.ToString("P0"));
			}
		}

		private void OptionForm_Load(object sender, EventArgs e)
		{
			Text = PinUtil.AppName + " " + PinUtil.GetMessage("Option");
			// A saved index past the end of the list makes the SelectedIndex setter throw, while
			// -1 leaves nothing selected.
			cmbStdRate.SelectedIndex = Settings.Default.StdRateIndex;
			cmbBoldRate.SelectedIndex = Settings.Default.BoldRateIndex;
			chkContinueError.Checked = Settings.Default.ContinueError;
			chkDispPrint.Checked = Settings.Default.DispPrint;
			chkDispLabel.Checked = Settings.Default.DispLabel;
			chkDispPrintDialog.Checked = Settings.Default.DispPrintDialog;
			chkDispPageBreaks.Checked = Settings.Default.DispPageBreaks;
			// Without a FontDB, the label ends with an empty version after the colon.
			lblFontDB.Text = PinUtil.GetMessage("FontDB") + " " + PinUtil.GetMessage("Version") + ": " + ((FontDB == null) ? "" : FontDB.Version);
		}

		private void OKBtn_Click(object sender, EventArgs e)
		{
			// Settings are written only here; because OKBtn also carries DialogResult.OK, a modal
			// dialog closes after this handler returns.
			Settings.Default.StdRateIndex = cmbStdRate.SelectedIndex;
			Settings.Default.BoldRateIndex = cmbBoldRate.SelectedIndex;
			Settings.Default.ContinueError = chkContinueError.Checked;
			Settings.Default.DispPrint = chkDispPrint.Checked;
			Settings.Default.DispLabel = chkDispLabel.Checked;
			Settings.Default.DispPrintDialog = chkDispPrintDialog.Checked;
			Settings.Default.DispPageBreaks = chkDispPageBreaks.Checked;
			Settings.Default.Save();
		}

		/// <summary>
		/// Places the controls at fixed pixel positions. AcceptButton and CancelButton make Enter
		/// and Esc act as OK and Cancel, and the Load handler is hooked up here, so OptionForm_Load
		/// runs only through this wiring.
		/// </summary>
		private void InitializeComponent()
		{
			lblStdRate = new System.Windows.Forms.Label();
			cmbStdRate = new System.Windows.Forms.ComboBox();
			lblBoldRate = new System.Windows.Forms.Label();
			cmbBoldRate = new System.Windows.Forms.ComboBox();
			chkContinueError = new System.Windows.Forms.CheckBox();
			chkDispPrint = new System.Windows.Forms.CheckBox();
			chkDispLabel = new System.Windows.Forms.CheckBox();
			chkDispPrintDialog = new System.Windows.Forms.CheckBox();
			chkDispPageBreaks = new System.Windows.Forms.CheckBox();
			lblFontDB = new System.Windows.Forms.Label();
			OKBtn = new System.Windows.Forms.Button();
			CancelBtn = new System.Windows.Forms.Button();
			SuspendLayout();
			//lblStdRate
			lblStdRate.Location = new System.Drawing.Point(12, 15);
			lblStdRate.Size = new System.Drawing.Size(150, 20);
			lblStdRate.Name = "lblStdRate";
			lblStdRate.Text = "標準の倍率";
			//cmbStdRate
			cmbStdRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbStdRate.Location = new System.Drawing.Point(170, 12);
			cmbStdRate.Size = new System.Drawing.Size(100, 20);
			cmbStdRate.Name = "cmbStdRate";
			//lblBoldRate
			lblBoldRate.Location = new System.Drawing.Point(12, 45);
			lblBoldRate.Size = new System.Drawing.Size(150, 20);
			lblBoldRate.Name = "lblBoldRate";
			lblBoldRate.Text = "太字・斜体の倍率";
			//cmbBoldRate
			cmbBoldRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbBoldRate.Location = new System.Drawing.Point(170, 42);
			cmbBoldRate.Size = new System.Drawing.Size(100, 20);
			cmbBoldRate.Name = "cmbBoldRate";
			//chkContinueError
			chkContinueError.Location = new System.Drawing.Point(12, 75);
			chkContinueError.Size = new System.Drawing.Size(300, 22);
			chkContinueError.Name = "chkContinueError";
			chkContinueError.Text = "エラー時に続行を確認する";
			//chkDispPrint
			chkDispPrint.Location = new System.Drawing.Point(12, 100);
			chkDispPrint.Size = new System.Drawing.Size(300, 22);
			chkDispPrint.Name = "chkDispPrint";
			chkDispPrint.Text = "印刷の選択部分を表示する";
			//chkDispLabel
			chkDispLabel.Location = new System.Drawing.Point(12, 125);
			chkDispLabel.Size = new System.Drawing.Size(300, 22);
			chkDispLabel.Name = "chkDispLabel";
			chkDispLabel.Text = "ラベル印刷の選択部分を表示する";
			//chkDispPrintDialog
			chkDispPrintDialog.Location = new System.Drawing.Point(12, 150);
			chkDispPrintDialog.Size = new System.Drawing.Size(300, 22);
			chkDispPrintDialog.Name = "chkDispPrintDialog";
			chkDispPrintDialog.Text = "印刷ダイアログを表示する";
			//chkDispPageBreaks
			chkDispPageBreaks.Location = new System.Drawing.Point(12, 175);
			chkDispPageBreaks.Size = new System.Drawing.Size(300, 22);
			chkDispPageBreaks.Name = "chkDispPageBreaks";
			chkDispPageBreaks.Text = "改ページを表示する";
			//lblFontDB
			lblFontDB.Location = new System.Drawing.Point(12, 205);
			lblFontDB.Size = new System.Drawing.Size(300, 20);
			lblFontDB.Name = "lblFontDB";
			//OKBtn
			OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			OKBtn.Location = new System.Drawing.Point(144, 235);
			OKBtn.Size = new System.Drawing.Size(80, 25);
			OKBtn.Name = "OKBtn";
			OKBtn.Text = "OK";
			OKBtn.Click += new System.EventHandler(OKBtn_Click);
			//CancelBtn
			CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			CancelBtn.Location = new System.Drawing.Point(232, 235);
			CancelBtn.Size = new System.Drawing.Size(80, 25);
			CancelBtn.Name = "CancelBtn";
			CancelBtn.Text = "キャンセル";
			//OptionForm
			AcceptButton = OKBtn;
			CancelButton = CancelBtn;
			ClientSize = new System.Drawing.Size(324, 272);
			Controls.AddRange(new System.Windows.Forms.Control[] { lblStdRate, cmbStdRate, lblBoldRate, cmbBoldRate, chkContinueError,
				chkDispPrint, chkDispLabel, chkDispPrintDialog, chkDispPageBreaks, lblFontDB, OKBtn, CancelBtn });
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Name = "OptionForm";
			Load += new System.EventHandler(OptionForm_Load);
			ResumeLayout(false);
		}
	}
}
