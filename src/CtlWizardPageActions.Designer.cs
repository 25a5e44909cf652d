namespace DuplicateRemover
{
	partial class CtlWizardPageActions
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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlWizardPageActions));
			this.lblConflicts = new System.Windows.Forms.Label();
			this.btnMergeConflicts = new System.Windows.Forms.Button();
			this.btnProcessJunkContacts = new System.Windows.Forms.Button();
			this.lblJunkContacts = new System.Windows.Forms.Label();
			this.lang = new CLangControl();
			this.btnSimilarContacts = new System.Windows.Forms.Button();
			this.lblSimilarContacts = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblConflicts
			// 
			this.lblConflicts.AutoSize = true;
			this.lblConflicts.Location = new System.Drawing.Point(26, 59);
			this.lblConflicts.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblConflicts.Name = "lblConflicts";
			this.lblConflicts.Size = new System.Drawing.Size(450, 21);
			this.lblConflicts.TabIndex = 0;
			this.lblConflicts.Text = "Some duplicate items were not merged due to conflicting fields.";
			// 
			// btnMergeConflicts
			// 
			this.btnMergeConflicts.BackColor = System.Drawing.SystemColors.Control;
			this.btnMergeConflicts.Location = new System.Drawing.Point(366, 97);
			this.btnMergeConflicts.Margin = new System.Windows.Forms.Padding(4);
			this.btnMergeConflicts.Name = "btnMergeConflicts";
			this.btnMergeConflicts.Size = new System.Drawing.Size(237, 37);
			this.btnMergeConflicts.TabIndex = 1;
			this.btnMergeConflicts.Text = "Merge Conflicting Items...";
			this.btnMergeConflicts.UseVisualStyleBackColor = false;
			this.btnMergeConflicts.Click += new System.EventHandler(this.btnMergeConflicts_Click);
			// 
			// btnProcessJunkContacts
			// 
			this.btnProcessJunkContacts.BackColor = System.Drawing.SystemColors.Control;
			this.btnProcessJunkContacts.Location = new System.Drawing.Point(366, 232);
			this.btnProcessJunkContacts.Margin = new System.Windows.Forms.Padding(4);
			this.btnProcessJunkContacts.Name = "btnProcessJunkContacts";
			this.btnProcessJunkContacts.Size = new System.Drawing.Size(237, 37);
			this.btnProcessJunkContacts.TabIndex = 3;
			this.btnProcessJunkContacts.Text = "Cleanup Junk Contacts...";
			this.btnProcessJunkContacts.UseVisualStyleBackColor = false;
			this.btnProcessJunkContacts.Click += new System.EventHandler(this.btnProcessJunkContacts_Click);
			// 
			// lblJunkContacts
			// 
			this.lblJunkContacts.AutoSize = true;
			this.lblJunkContacts.Location = new System.Drawing.Point(26, 194);
			this.lblJunkContacts.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblJunkContacts.Name = "lblJunkContacts";
			this.lblJunkContacts.Size = new System.Drawing.Size(395, 21);
			this.lblJunkContacts.TabIndex = 2;
			this.lblJunkContacts.Text = "To remove junk contacts click \"Cleanup Junk Contacts...\"";
			// 
			// lang
			// 
			this.lang.BackColor = System.Drawing.Color.White;
			this.lang.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lang.Location = new System.Drawing.Point(244, 4);
			this.lang.Margin = new System.Windows.Forms.Padding(4);
			this.lang.Name = "lang";
			this.lang.Size = new System.Drawing.Size(432, 34);
			this.lang.TabIndex = 4;
			this.lang.TextOffset = new System.Drawing.Point(0, 0);
			this.lang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("lang.UnparsedTexts")));
			this.lang.Visible = false;
			// 
			// btnSimilarContacts
			// 
			this.btnSimilarContacts.BackColor = System.Drawing.SystemColors.Control;
			this.btnSimilarContacts.Location = new System.Drawing.Point(366, 348);
			this.btnSimilarContacts.Margin = new System.Windows.Forms.Padding(4);
			this.btnSimilarContacts.Name = "btnSimilarContacts";
			this.btnSimilarContacts.Size = new System.Drawing.Size(237, 37);
			this.btnSimilarContacts.TabIndex = 6;
			this.btnSimilarContacts.Text = "Merge Similar Contacts...";
			this.btnSimilarContacts.UseVisualStyleBackColor = false;
			this.btnSimilarContacts.Click += new System.EventHandler(this.btnSimilarContacts_Click);
			// 
			// lblSimilarContacts
			// 
			this.lblSimilarContacts.AutoSize = true;
			this.lblSimilarContacts.Location = new System.Drawing.Point(26, 310);
			this.lblSimilarContacts.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblSimilarContacts.Name = "lblSimilarContacts";
			this.lblSimilarContacts.Size = new System.Drawing.Size(470, 21);
			this.lblSimilarContacts.TabIndex = 5;
			this.lblSimilarContacts.Text = "To find and merge similar contacts click “Merge Similar Contacts...”";
			// 
			// CtlWizardPageActions
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.btnSimilarContacts);
			this.Controls.Add(this.lblSimilarContacts);
			this.Controls.Add(this.btnProcessJunkContacts);
			this.Controls.Add(this.lblJunkContacts);
			this.Controls.Add(this.btnMergeConflicts);
			this.Controls.Add(this.lblConflicts);
			this.Controls.Add(this.lang);
			this.Font = new System.Drawing.Font("Segoe UI", 12F);
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.Name = "CtlWizardPageActions";
			this.Size = new System.Drawing.Size(784, 472);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private CLangControl lang;
		private System.Windows.Forms.Label lblConflicts;
		private System.Windows.Forms.Button btnMergeConflicts;
		private System.Windows.Forms.Button btnProcessJunkContacts;
		private System.Windows.Forms.Label lblJunkContacts;
		private System.Windows.Forms.Button btnSimilarContacts;
		private System.Windows.Forms.Label lblSimilarContacts;
	}
}
