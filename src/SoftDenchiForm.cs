/*
 * Hosts an ActiveX control on a hidden-size form and wraps it in a SoftDenchiManager, which other
 * forms reach through the static Instance property. The constructor must run InitializeComponent
 * first so that axUCX exists before the manager is built around it. Instance builds a new form
 * whenever none exists or the previous one was disposed, so the manager is rebuilt at the same
 * time.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SoftDenchi;

namespace PinPrintCom
{
	public class SoftDenchiForm : System.Windows.Forms.Form
	{
		static SoftDenchiForm			FInstance = null;
		private SoftDenchiManager		m_SoftDenchiMan = null;

		private System.ComponentModel.IContainer components;
		private AxUCXLib.AxUCX axUCX;

		public SoftDenchiManager SoftDenchiMan
		{
			get { return m_SoftDenchiMan; }
		}

		public SoftDenchiForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// axUCX is only assigned inside InitializeComponent, so this must follow that call or
			// the manager would receive null.
			m_SoftDenchiMan = new SoftDenchiManager(axUCX);
			m_SoftDenchiMan.AppName = PinUtil.DenchiName;
			m_SoftDenchiMan.WebUrl = "http://www.vendor.example/products/index.php?id=3";
			m_SoftDenchiMan.SubKey = 0;
		}

		// シングルトン
		public static SoftDenchiForm Instance
		{
			get
			{
				// A disposed form's control cannot serve the manager any more, so a fresh form and
				// a fresh manager replace it.
				if((FInstance == null) || (FInstance.IsDisposed))
				{
					FInstance = new SoftDenchiForm();
				}
				return FInstance;
			}
		}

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

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoftDenchiForm));
			this.axUCX = new AxUCXLib.AxUCX();
			((System.ComponentModel.ISupportInitialize)(this.axUCX)).BeginInit();
			this.SuspendLayout();
			// 
			// axUCX
			// 
			this.axUCX.Enabled = true;
			this.axUCX.Location = new System.Drawing.Point(0, 13);
			this.axUCX.Name = "axUCX";
			this.axUCX.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axUCX.OcxState")));
			this.axUCX.Size = new System.Drawing.Size(24, 24);
			this.axUCX.TabIndex = 0;
			// 
			// SoftDenchiForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.axUCX);
			this.Name = "SoftDenchiForm";
			this.Text = "SoftDenchiForm";
			((System.ComponentModel.ISupportInitialize)(this.axUCX)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
