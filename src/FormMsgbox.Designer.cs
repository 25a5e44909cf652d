namespace DuplicateRemover
{
    partial class FormMsgbox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMsgbox));
            this.lbl = new System.Windows.Forms.Label();
            this.btnNo = new System.Windows.Forms.Button();
            this.btnYes = new System.Windows.Forms.Button();
            this.picQuestion = new System.Windows.Forms.PictureBox();
            this.chkDontAsk = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.picInfo = new System.Windows.Forms.PictureBox();
            this.lang = new DuplicateRemover.CLangControl();
            ((System.ComponentModel.ISupportInitialize)(this.picQuestion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // lbl
            // 
            this.lbl.Location = new System.Drawing.Point(76, 21);
            this.lbl.Margin = new System.Windows.Forms.Padding(0);
            this.lbl.Name = "lbl";
            this.lbl.Size = new System.Drawing.Size(246, 52);
            this.lbl.TabIndex = 1;
            this.lbl.Text = "Hello.\nWorldl?";
            // 
            // btnNo
            // 
            this.btnNo.Location = new System.Drawing.Point(188, 124);
            this.btnNo.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(100, 34);
            this.btnNo.TabIndex = 6;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // btnYes
            // 
            this.btnYes.Location = new System.Drawing.Point(80, 124);
            this.btnYes.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(100, 34);
            this.btnYes.TabIndex = 5;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // picQuestion
            // 
            this.picQuestion.Image = global::DuplicateRemover.Properties.Resources.Question48x48;
            this.picQuestion.Location = new System.Drawing.Point(18, 21);
            this.picQuestion.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.picQuestion.Name = "picQuestion";
            this.picQuestion.Size = new System.Drawing.Size(48, 48);
            this.picQuestion.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picQuestion.TabIndex = 7;
            this.picQuestion.TabStop = false;
            this.picQuestion.Visible = false;
            // 
            // chkDontAsk
            // 
            this.chkDontAsk.AutoSize = true;
            this.chkDontAsk.Location = new System.Drawing.Point(81, 82);
            this.chkDontAsk.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chkDontAsk.Name = "chkDontAsk";
            this.chkDontAsk.Size = new System.Drawing.Size(145, 25);
            this.chkDontAsk.TabIndex = 8;
            this.chkDontAsk.Text = "Do not ask again";
            this.chkDontAsk.UseVisualStyleBackColor = true;
            this.chkDontAsk.CheckedChanged += new System.EventHandler(this.chkDontAsk_CheckedChanged);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(147, 124);
            this.btnOK.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 34);
            this.btnOK.TabIndex = 9;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Visible = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // picInfo
            // 
            this.picInfo.Image = global::DuplicateRemover.Properties.Resources.Info48x48;
            this.picInfo.Location = new System.Drawing.Point(18, 21);
            this.picInfo.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.picInfo.Name = "picInfo";
            this.picInfo.Size = new System.Drawing.Size(48, 48);
            this.picInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picInfo.TabIndex = 10;
            this.picInfo.TabStop = false;
            this.picInfo.Visible = false;
            // 
            // lang
            // 
            this.lang.BackColor = System.Drawing.Color.White;
            this.lang.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lang.Location = new System.Drawing.Point(276, -2);
            this.lang.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lang.Name = "lang";
            this.lang.Size = new System.Drawing.Size(810, 160);
            this.lang.TabIndex = 0;
            this.lang.TextOffset = new System.Drawing.Point(0, 0);
            this.lang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("lang.UnparsedTexts")));
            this.lang.Visible = false;
            // 
            // FormMsgbox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(341, 181);
            this.Controls.Add(this.lang);
            this.Controls.Add(this.chkDontAsk);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lbl);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.picQuestion);
            this.Controls.Add(this.picInfo);
            this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMsgbox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "<Title>";
            this.Load += new System.EventHandler(this.FormMsgbox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picQuestion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CLangControl lang;
        private System.Windows.Forms.Label lbl;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.PictureBox picQuestion;
        private System.Windows.Forms.CheckBox chkDontAsk;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.PictureBox picInfo;
    }
}
