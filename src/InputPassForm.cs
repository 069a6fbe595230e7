/*
 * A modal password prompt. The caller sets the two message labels through Message and Message2,
 * shows the form, and then reads the typed text back through Password. The OK and Cancel buttons
 * set the DialogResult, and Enter and Escape are routed to them. The layout and text of each
 * control come from the form's resources.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace PinPrintCom

{
	public class InputPassForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblMessage2;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button CancelBtn;
		public InputPassForm()
		{
			InitializeComponent();
		}
		public string Message
		{
			get
			{
				return lblMessage.Text;
			}
			set
			{
				lblMessage.Text = value;
			}
		}
		public string Message2
		{
			get
			{
				return lblMessage2.Text;
			}
			set
			{
				lblMessage2.Text = value;
			}
		}
		// ‰æ–Ê‚ÌŒÅ—L•”•ª‚Ì•\¦
		// “Á‚ÉŠÖ—^•”•ª‚Í‚È‚µ
		public bool VisibleSamePassword
		{
			// This is fixed at false, and the setter discards whatever value it is given.
			get
			{
				return false;
			}
			set
			{
			}
		}
		// ³ŒIƒpƒXƒ[ƒh‚Æˆä‘°ƒpƒXƒ[ƒh‚ª“¯‚¶‚©‚Ç‚¤‚©
		// “Á‚ÉŠÖ—^•”•ª‚Í‚È‚µ
		// TRUE : “¯‚¶ƒpƒXƒ[ƒh
		public bool IsSamePassword
		{
			// This always reports true, whatever has been typed, and assignments to it are
			// ignored.
			get
			{
				// Žå‚É“ü•Ûˆ—‚Ì‚Æ‚«ŒÄ‚Ño‚³‚ê‚é‚ÆŽv‚í‚ê‚é
				return true;
			}

			set
			{
			}
		}
		// ƒpƒXƒ[ƒhƒvƒƒpƒeƒB
		public string Password
		{
			get
			{
				return txtPassword.Text;
			}
			set
			{
				txtPassword.Text = value;
			}
		}
		protected override void Dispose(bool disposing)
		{
			// The components container is released only on an explicit dispose, not when
			// finalizing.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputPassForm));
			lblMessage2 = new System.Windows.Forms.Label();
			lblMessage = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			txtPassword = new System.Windows.Forms.TextBox();
			OKBtn = new System.Windows.Forms.Button();
			CancelBtn = new System.Windows.Forms.Button();
			SuspendLayout();
			//lblMessage2
			lblMessage2.AccessibleDescription = null;
			lblMessage2.AccessibleName = null;
			resources.ApplyResources(lblMessage2, "lblMessage2");
			lblMessage2.AutoEllipsis = true;
			lblMessage2.Font = null;
			lblMessage2.Name = "lblMessage2";
			//lblMessage
			lblMessage.AccessibleDescription = null;
			lblMessage.AccessibleName = null;
			resources.ApplyResources(lblMessage, "lblMessage");
			lblMessage.Font = null;
			lblMessage.Name = "lblMessage";
			//label1
			label1.AccessibleDescription = null;
			label1.AccessibleName = null;
			resources.ApplyResources(label1, "label1");
			label1.Font = null;
			label1.Name = "label1";
			//txtPassword
			txtPassword.AccessibleDescription = null;
			txtPassword.AccessibleName = null;
			resources.ApplyResources(txtPassword, "txtPassword");
			txtPassword.BackgroundImage = null;
			txtPassword.Font = null;
			txtPassword.Name = "txtPassword";
			//OKBtn
			OKBtn.AccessibleDescription = null;
			OKBtn.AccessibleName = null;
			resources.ApplyResources(OKBtn, "OKBtn");
			OKBtn.BackgroundImage = null;
			OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			OKBtn.Font = null;
			OKBtn.Name = "OKBtn";
			OKBtn.UseVisualStyleBackColor = true;
			//CancelBtn
			CancelBtn.AccessibleDescription = null;
			CancelBtn.AccessibleName = null;
			resources.ApplyResources(CancelBtn, "CancelBtn");
			CancelBtn.BackgroundImage = null;
			CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			CancelBtn.Font = null;
			CancelBtn.Name = "CancelBtn";
			CancelBtn.UseVisualStyleBackColor = true;
			//InputPassForm
			AcceptButton = OKBtn;
			AccessibleDescription = null;
			AccessibleName = null;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			BackgroundImage = null;
			CancelButton = CancelBtn;
			Controls.Add(OKBtn);
			Controls.Add(CancelBtn);
			Controls.Add(lblMessage2);
			Controls.Add(lblMessage);
			Controls.Add(label1);
			Controls.Add(txtPassword);
			Font = null;
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "InputPassForm";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
