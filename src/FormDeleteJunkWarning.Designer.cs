namespace DuplicateRemover
{
	partial class FormDeleteJunkWarning
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.chkDontShowAgain = new System.Windows.Forms.CheckBox();
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(22, 23);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(523, 21);
			this.label1.TabIndex = 0;
			this.label1.Text = "Do you want to check this contact for removal? Edited changes will be lost.";
			// 
			// chkDontShowAgain
			// 
			this.chkDontShowAgain.AutoSize = true;
			this.chkDontShowAgain.Location = new System.Drawing.Point(186, 69);
			this.chkDontShowAgain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.chkDontShowAgain.Name = "chkDontShowAgain";
			this.chkDontShowAgain.Size = new System.Drawing.Size(249, 25);
			this.chkDontShowAgain.TabIndex = 1;
			this.chkDontShowAgain.Text = "Do not show this warning again";
			this.chkDontShowAgain.UseVisualStyleBackColor = true;
			// 
			// btnYes
			// 
			this.btnYes.Location = new System.Drawing.Point(245, 116);
			this.btnYes.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new System.Drawing.Size(100, 34);
			this.btnYes.TabIndex = 2;
			this.btnYes.Text = "Yes";
			this.btnYes.UseVisualStyleBackColor = true;
			this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
			// 
			// btnNo
			// 
			this.btnNo.Location = new System.Drawing.Point(353, 116);
			this.btnNo.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new System.Drawing.Size(100, 34);
			this.btnNo.TabIndex = 3;
			this.btnNo.Text = "No";
			this.btnNo.UseVisualStyleBackColor = true;
			this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
			// 
			// FormDeleteJunkWarning
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(698, 180);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.chkDontShowAgain);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormDeleteJunkWarning";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "braveBex Duplicate Remover";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDeleteJunkWarning_FormClosing);
			this.Load += new System.EventHandler(this.FormDeleteJunkWarning_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox chkDontShowAgain;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.Button btnNo;
	}
}
