namespace DuplicateRemover
{
    partial class FormDebugDuplicates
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
            this.lvItems = new System.Windows.Forms.ListView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lvItems
            //
            this.lvItems.FullRowSelect = true;
            this.lvItems.Location = new System.Drawing.Point(10, 10);
            this.lvItems.Name = "lvItems";
            this.lvItems.Size = new System.Drawing.Size(563, 312);
            this.lvItems.TabIndex = 0;
            this.lvItems.UseCompatibleStateImageBehavior = false;
            this.lvItems.View = System.Windows.Forms.View.Details;
            //
            // btnCancel
            //
            this.btnCancel.Location = new System.Drawing.Point(-100, -100);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(61, 27);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.TabStop = false;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // FormDebugDuplicates
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(582, 333);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lvItems);
            this.MinimizeBox = false;
            this.Name = "FormDebugDuplicates";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "braveBex Duplicate Remover - Duplicates (DEBUG)";
            this.Load += new System.EventHandler(this.FormDebugDuplicates_Load);
            this.Activated += new System.EventHandler(this.FormDebugDuplicates_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDebugDuplicates_FormClosing);
            this.Resize += new System.EventHandler(this.FormDebugDuplicates_Resize);
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.ListView lvItems;
        private System.Windows.Forms.Button btnCancel;
    }
}
