namespace DuplicateRemover
{
	partial class FormWizard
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWizard));
			this.SuspendLayout();
			// 
			// panContent
			// 
			this.panContent.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			// 
			// FormWizard
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(794, 571);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "FormWizard";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "FormWizard";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormWizard_FormClosed);
			this.Load += new System.EventHandler(this.FormWizard_Load);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
