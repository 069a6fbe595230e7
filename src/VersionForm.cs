/*
 * Shows the application name and version plus licence details from the NotifyUseage model. The
 * caller must assign that model before the form loads, because the constructor leaves it null. On
 * load, and again after the charge dialog call returns, UpdateDenchiInfo picks one of two layouts.
 * One is a battery state text with an optional charge button; the other shows the user, company
 * and product IDs shortened for display. The shared SoftDenchiForm.Instance supplies the battery
 * state and the charge dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace PinPrintCom
{
	public class VersionForm : System.Windows.Forms.Form
	{
		#region フィールド定義

		// デンチ使用ノーティファイする際に使わる情報
		private NotifyUseageModel		m_NotifyUseage = null;

		#endregion
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblApp;
		private System.Windows.Forms.Label lblDenchiInfo;
		private System.Windows.Forms.Button btnCharge;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Label lblUserID;
		private System.Windows.Forms.Label lblCompany;
		private System.Windows.Forms.Label lblRegUserID;
		private System.Windows.Forms.Label lblRegCompany;
		private System.Windows.Forms.Label lblRegProductID;
		private System.Windows.Forms.Label lblProductID;
		#region プロパティ

		public NotifyUseageModel NotifyUseage
		{
			get	{	return m_NotifyUseage;	}
			set	{	m_NotifyUseage = value; }
		}

		#endregion

		/// <summary>
		/// フォームクラス
		/// </summary>
		public VersionForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// UpdateDenchiInfo dereferences this model, so it must be set before the form loads.
			m_NotifyUseage = null;
		}

		#region イベント定義

		private void VersionInfoForm_Load(object sender, System.EventArgs e)
		{
			lblApp.Text = PinUtil.AppName + " " + PinUtil.AppVersion;
			
			UpdateDenchiInfo();
		}

		/// <summary>
		/// Refreshing afterwards lets the text and the button reflect any charge made in the
		/// dialog.
		/// </summary>
		private void btnCharge_Click(object sender, System.EventArgs e)
		{
			// 課金画面を表示する
			SoftDenchiForm.Instance.SoftDenchiMan.ShowInputDenchiNoDialog();
			
			// 再表示する
			UpdateDenchiInfo();
		}

		#endregion

		#region メソッド定義

		private void UpdateDenchiInfo()
		{
			// A positive CheckLicense result selects the battery layout; zero or negative shows
			// the registered IDs instead.
			if(m_NotifyUseage.CheckLicense() > 0)	// ソフト電池
			{
				lblDenchiInfo.Text = SoftDenchiForm.Instance.SoftDenchiMan.GetSoftDenchiStateString();

				lblUserID.Visible = false;
				lblRegUserID.Visible = false;

				lblCompany.Visible = false;
				lblRegCompany.Visible = false;

				lblProductID.Visible = false;
				lblRegProductID.Visible = false;

				lblDenchiInfo.Visible = true;
				// The charge button is shown only while the battery is not yet charged.
				btnCharge.Visible = !SoftDenchiForm.Instance.SoftDenchiMan.IsChargedSoftDenchi();
			}
			else	// 通常ノーティファイ
			{
				lblRegUserID.Text = GetDisplayGuid(m_NotifyUseage.UserID);
				lblRegCompany.Text = m_NotifyUseage.CompanyName;
				lblRegProductID.Text = GetDisplayGuid(m_NotifyUseage.ProductID);

				lblUserID.Visible = true;
				lblRegUserID.Visible = true;

				lblCompany.Visible = true;
				lblRegCompany.Visible = true;

				lblProductID.Visible = true;
				lblRegProductID.Visible = true;

				btnCharge.Visible = false;
				lblDenchiInfo.Visible = false;
			}
		}

		private void m_btnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Strips dashes, keeps the first 20 characters and regroups them into four blocks of five.
		/// For example, a 36-character GUID leaves 32 hex digits, and digits 1 to 20 become
		/// XXXXX-XXXXX-XXXXX-XXXXX. Fewer than 20 characters after dash removal makes Remove throw.
		/// </summary>
		string GetDisplayGuid(string szGuid)
		{
			string szCode = szGuid.Replace("-", "");
			szCode = szCode.Remove(20);
			szCode = string.Format("{0}-{1}-{2}-{3}", szCode.Substring(0,5), szCode.Substring(5,5), szCode.Substring(10,5), szCode.Substring(15,5));
			return szCode;
		}

		#endregion

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VersionForm));
			this.lblApp = new System.Windows.Forms.Label();
			this.lblDenchiInfo = new System.Windows.Forms.Label();
			this.btnCharge = new System.Windows.Forms.Button();
			this.OKBtn = new System.Windows.Forms.Button();
			this.lblUserID = new System.Windows.Forms.Label();
			this.lblCompany = new System.Windows.Forms.Label();
			this.lblRegUserID = new System.Windows.Forms.Label();
			this.lblRegCompany = new System.Windows.Forms.Label();
			this.lblRegProductID = new System.Windows.Forms.Label();
			this.lblProductID = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblApp
			// 
			resources.ApplyResources(this.lblApp, "lblApp");
			this.lblApp.BackColor = System.Drawing.Color.Transparent;
			this.lblApp.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.lblApp.Name = "lblApp";
			// 
			// lblDenchiInfo
			// 
			resources.ApplyResources(this.lblDenchiInfo, "lblDenchiInfo");
			this.lblDenchiInfo.BackColor = System.Drawing.Color.Transparent;
			this.lblDenchiInfo.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.lblDenchiInfo.Name = "lblDenchiInfo";
			// 
			// btnCharge
			// 
			resources.ApplyResources(this.btnCharge, "btnCharge");
			this.btnCharge.Name = "btnCharge";
			this.btnCharge.UseVisualStyleBackColor = true;
			this.btnCharge.Click += new System.EventHandler(this.btnCharge_Click);
			// 
			// OKBtn
			// 
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.OKBtn, "OKBtn");
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.UseVisualStyleBackColor = true;
			// 
			// lblUserID
			// 
			resources.ApplyResources(this.lblUserID, "lblUserID");
			this.lblUserID.BackColor = System.Drawing.Color.Transparent;
			this.lblUserID.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.lblUserID.Name = "lblUserID";
			// 
			// lblCompany
			// 
			resources.ApplyResources(this.lblCompany, "lblCompany");
			this.lblCompany.BackColor = System.Drawing.Color.Transparent;
			this.lblCompany.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.lblCompany.Name = "lblCompany";
			// 
			// lblRegUserID
			// 
			resources.ApplyResources(this.lblRegUserID, "lblRegUserID");
			this.lblRegUserID.BackColor = System.Drawing.Color.Transparent;
			this.lblRegUserID.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.lblRegUserID.Name = "lblRegUserID";
			// 
			// lblRegCompany
			// 
			this.lblRegCompany.AutoEllipsis = true;
			this.lblRegCompany.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblRegCompany, "lblRegCompany");
			this.lblRegCompany.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.lblRegCompany.Name = "lblRegCompany";
			// 
			// lblRegProductID
			// 
			this.lblRegProductID.BackColor = System.Drawing.Color.Transparent;
			this.lblRegProductID.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			resources.ApplyResources(this.lblRegProductID, "lblRegProductID");
			this.lblRegProductID.Name = "lblRegProductID";
			// 
			// lblProductID
			// 
			this.lblProductID.BackColor = System.Drawing.Color.Transparent;
			this.lblProductID.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			resources.ApplyResources(this.lblProductID, "lblProductID");
			this.lblProductID.Name = "lblProductID";
			// 
			// VersionForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.OKBtn;
			this.Controls.Add(this.lblRegProductID);
			this.Controls.Add(this.lblProductID);
			this.Controls.Add(this.lblRegCompany);
			this.Controls.Add(this.lblRegUserID);
			this.Controls.Add(this.lblCompany);
			this.Controls.Add(this.lblUserID);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.btnCharge);
			this.Controls.Add(this.lblDenchiInfo);
			this.Controls.Add(this.lblApp);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VersionForm";
			this.Load += new System.EventHandler(this.VersionInfoForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
