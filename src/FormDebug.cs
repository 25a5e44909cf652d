/*
 * Provides a debug dialog that edits global options, logging levels, language and wizard settings,
 * opens test copies of other dialogs, and lets a user browse the contact bases of the RDO
 * session's profile. The constructor fetches the contact bases for the session's profile. Load
 * fills every list from Globals.Options and Globals.Lang while m_bFormIsLoading holds back the
 * handlers that would write those values straight back. Several checkbox and combo handlers write
 * to the options as soon as they change, but the log levels, the fetch time limit and the last
 * chosen test form are saved only in FormClosing. The contact-base group keeps five field combos
 * in step: each refresh queries the current base, filtering each field by the other four, and
 * refills both the autocomplete source and the drop-down list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Redemption;

namespace DuplicateRemover
{
    /// <summary>
    /// Debug dialog bound to one RDO session and to the contact bases of that session's profile for
    /// its whole lifetime.
    /// </summary>
    class FormDebug : Form
    {
        #region Components

        private const string dbgMODULENAME = "FromDebug";

        System.ComponentModel.IContainer components = null;
        System.Windows.Forms.CheckBox chkDebugButton;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.ComboBox cboWizardModalMode;
        System.Windows.Forms.Button btnClose;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.ComboBox cboForm;
        System.Windows.Forms.Button btnShowForm;
        System.Windows.Forms.ComboBox cboDumpForm;
        System.Windows.Forms.Label label3;
        System.Windows.Forms.Label label4;
        System.Windows.Forms.ComboBox cboLogLevel;
        System.Windows.Forms.Label label10;
        System.Windows.Forms.ComboBox cboCLExtraLogLevel;
        System.Windows.Forms.Button btnOpenLogFolder;
        System.Windows.Forms.GroupBox grpContactBases;
        System.Windows.Forms.Button btnRestrict;
        System.Windows.Forms.Label lblEmail;
        System.Windows.Forms.ComboBox cboEmail;
        System.Windows.Forms.Label lblCompany;
        System.Windows.Forms.ComboBox cboCompany;
        System.Windows.Forms.Label lblLastName;
        System.Windows.Forms.ComboBox cboLastName;
        System.Windows.Forms.Label lblFirstName;
        System.Windows.Forms.ComboBox cboFirstName;
        System.Windows.Forms.Button btnSyncBase;
        System.Windows.Forms.Button btnSaveBase;
        System.Windows.Forms.Button btnLoadBase;
        System.Windows.Forms.Button btnResetBase;
        System.Windows.Forms.ComboBox cboBases;
        System.Windows.Forms.Label lblPhone;
        System.Windows.Forms.ComboBox cboPhone;
        System.Windows.Forms.Button btnSyncBaseForce;
        System.Windows.Forms.Label lblContactCount;
        System.Windows.Forms.TextBox txtFetchMaxSeconds;
        System.Windows.Forms.Label lblFetchMaxSeconds;
        System.Windows.Forms.Button btnFind;
        System.Windows.Forms.Button btnClear;
        System.Windows.Forms.Button btnTest;
        System.Windows.Forms.Button btnGCCollect;
        System.Windows.Forms.Button btnPackLogs;
        System.Windows.Forms.ComboBox cboLang;
        System.Windows.Forms.Label label5;
        System.Windows.Forms.Button btnRestoreFB;
        System.Windows.Forms.CheckBox chkPostEvents2GoogleAnalytics;
        System.Windows.Forms.CheckBox chkLangDebugTexts;
        System.Windows.Forms.ComboBox cboWizardsSwitching;
        System.Windows.Forms.Label label6;
        System.Windows.Forms.Button btnShowDPI;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // Standard designer disposal: the component container is released only on an explicit
            // Dispose, never from the finalizer path.
            if( ( disposing ) && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout that builds the controls and hooks every event handler used below.
        /// btnClose returns DialogResult.Cancel and is also the form's CancelButton, so Escape
        /// closes the dialog the same way. SuspendLayout and ResumeLayout group the many property
        /// changes into one layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.chkDebugButton = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cboWizardModalMode = new System.Windows.Forms.ComboBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.cboForm = new System.Windows.Forms.ComboBox();
            this.btnShowForm = new System.Windows.Forms.Button();
            this.cboDumpForm = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cboLogLevel = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.cboCLExtraLogLevel = new System.Windows.Forms.ComboBox();
            this.btnOpenLogFolder = new System.Windows.Forms.Button();
            this.grpContactBases = new System.Windows.Forms.GroupBox();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnFind = new System.Windows.Forms.Button();
            this.txtFetchMaxSeconds = new System.Windows.Forms.TextBox();
            this.lblFetchMaxSeconds = new System.Windows.Forms.Label();
            this.lblContactCount = new System.Windows.Forms.Label();
            this.lblPhone = new System.Windows.Forms.Label();
            this.cboPhone = new System.Windows.Forms.ComboBox();
            this.btnSyncBaseForce = new System.Windows.Forms.Button();
            this.cboBases = new System.Windows.Forms.ComboBox();
            this.btnResetBase = new System.Windows.Forms.Button();
            this.btnRestrict = new System.Windows.Forms.Button();
            this.lblEmail = new System.Windows.Forms.Label();
            this.cboEmail = new System.Windows.Forms.ComboBox();
            this.lblCompany = new System.Windows.Forms.Label();
            this.cboCompany = new System.Windows.Forms.ComboBox();
            this.lblLastName = new System.Windows.Forms.Label();
            this.cboLastName = new System.Windows.Forms.ComboBox();
            this.lblFirstName = new System.Windows.Forms.Label();
            this.cboFirstName = new System.Windows.Forms.ComboBox();
            this.btnSyncBase = new System.Windows.Forms.Button();
            this.btnSaveBase = new System.Windows.Forms.Button();
            this.btnLoadBase = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnGCCollect = new System.Windows.Forms.Button();
            this.btnPackLogs = new System.Windows.Forms.Button();
            this.cboLang = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btnRestoreFB = new System.Windows.Forms.Button();
            this.chkPostEvents2GoogleAnalytics = new System.Windows.Forms.CheckBox();
            this.chkLangDebugTexts = new System.Windows.Forms.CheckBox();
            this.cboWizardsSwitching = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnShowDPI = new System.Windows.Forms.Button();
            this.grpContactBases.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkDebugButton
            // 
            this.chkDebugButton.AutoSize = true;
            this.chkDebugButton.Location = new System.Drawing.Point(12, 12);
            this.chkDebugButton.Name = "chkDebugButton";
            this.chkDebugButton.Size = new System.Drawing.Size(196, 17);
            this.chkDebugButton.TabIndex = 0;
            this.chkDebugButton.Text = "Show \"DEBUG\" button in DK Menu";
            this.chkDebugButton.UseVisualStyleBackColor = true;
            this.chkDebugButton.CheckedChanged += new System.EventHandler(this.chkDebugButton_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 119);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(105, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Wizard Modal Mode:";
            // 
            // cboWizardModalMode
            // 
            this.cboWizardModalMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboWizardModalMode.FormattingEnabled = true;
            this.cboWizardModalMode.Location = new System.Drawing.Point(123, 116);
            this.cboWizardModalMode.Name = "cboWizardModalMode";
            this.cboWizardModalMode.Size = new System.Drawing.Size(228, 21);
            this.cboWizardModalMode.TabIndex = 2;
            this.cboWizardModalMode.SelectedIndexChanged += new System.EventHandler(this.cboWizardModalMode_SelectedIndexChanged);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(180, 548);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(82, 29);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 200);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Forms:";
            // 
            // cboForm
            // 
            this.cboForm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboForm.FormattingEnabled = true;
            this.cboForm.Location = new System.Drawing.Point(123, 197);
            this.cboForm.MaxDropDownItems = 16;
            this.cboForm.Name = "cboForm";
            this.cboForm.Size = new System.Drawing.Size(228, 21);
            this.cboForm.TabIndex = 5;
            // 
            // btnShowForm
            // 
            this.btnShowForm.Location = new System.Drawing.Point(358, 193);
            this.btnShowForm.Name = "btnShowForm";
            this.btnShowForm.Size = new System.Drawing.Size(71, 27);
            this.btnShowForm.TabIndex = 6;
            this.btnShowForm.Text = "Show Form";
            this.btnShowForm.UseVisualStyleBackColor = true;
            this.btnShowForm.Click += new System.EventHandler(this.btnShowForm_Click);
            // 
            // cboDumpForm
            // 
            this.cboDumpForm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDumpForm.FormattingEnabled = true;
            this.cboDumpForm.Location = new System.Drawing.Point(123, 224);
            this.cboDumpForm.Name = "cboDumpForm";
            this.cboDumpForm.Size = new System.Drawing.Size(228, 21);
            this.cboDumpForm.TabIndex = 8;
            this.cboDumpForm.SelectedIndexChanged += new System.EventHandler(this.cboDumpForm_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 227);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(94, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Dump Form Mode:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 65);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(54, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "LogLevel:";
            // 
            // cboLogLevel
            // 
            this.cboLogLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLogLevel.FormattingEnabled = true;
            this.cboLogLevel.Location = new System.Drawing.Point(123, 62);
            this.cboLogLevel.Name = "cboLogLevel";
            this.cboLogLevel.Size = new System.Drawing.Size(229, 21);
            this.cboLogLevel.TabIndex = 10;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(12, 92);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(97, 13);
            this.label10.TabIndex = 13;
            this.label10.Text = "CL_ExtraLogLevel:";
            // 
            // cboCLExtraLogLevel
            // 
            this.cboCLExtraLogLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCLExtraLogLevel.FormattingEnabled = true;
            this.cboCLExtraLogLevel.Location = new System.Drawing.Point(123, 89);
            this.cboCLExtraLogLevel.Name = "cboCLExtraLogLevel";
            this.cboCLExtraLogLevel.Size = new System.Drawing.Size(228, 21);
            this.cboCLExtraLogLevel.TabIndex = 12;
            // 
            // btnOpenLogFolder
            // 
            this.btnOpenLogFolder.Location = new System.Drawing.Point(358, 62);
            this.btnOpenLogFolder.Name = "btnOpenLogFolder";
            this.btnOpenLogFolder.Size = new System.Drawing.Size(71, 48);
            this.btnOpenLogFolder.TabIndex = 14;
            this.btnOpenLogFolder.Text = "Open Log Folder";
            this.btnOpenLogFolder.UseVisualStyleBackColor = true;
            this.btnOpenLogFolder.Click += new System.EventHandler(this.btnOpenLogFolder_Click);
            // 
            // grpContactBases
            // 
            this.grpContactBases.Controls.Add(this.btnClear);
            this.grpContactBases.Controls.Add(this.btnFind);
            this.grpContactBases.Controls.Add(this.txtFetchMaxSeconds);
            this.grpContactBases.Controls.Add(this.lblFetchMaxSeconds);
            this.grpContactBases.Controls.Add(this.lblContactCount);
            this.grpContactBases.Controls.Add(this.lblPhone);
            this.grpContactBases.Controls.Add(this.cboPhone);
            this.grpContactBases.Controls.Add(this.btnSyncBaseForce);
            this.grpContactBases.Controls.Add(this.cboBases);
            this.grpContactBases.Controls.Add(this.btnResetBase);
            this.grpContactBases.Controls.Add(this.btnRestrict);
            this.grpContactBases.Controls.Add(this.lblEmail);
            this.grpContactBases.Controls.Add(this.cboEmail);
            this.grpContactBases.Controls.Add(this.lblCompany);
            this.grpContactBases.Controls.Add(this.cboCompany);
            this.grpContactBases.Controls.Add(this.lblLastName);
            this.grpContactBases.Controls.Add(this.cboLastName);
            this.grpContactBases.Controls.Add(this.lblFirstName);
            this.grpContactBases.Controls.Add(this.cboFirstName);
            this.grpContactBases.Controls.Add(this.btnSyncBase);
            this.grpContactBases.Controls.Add(this.btnSaveBase);
            this.grpContactBases.Controls.Add(this.btnLoadBase);
            this.grpContactBases.Location = new System.Drawing.Point(12, 252);
            this.grpContactBases.Name = "grpContactBases";
            this.grpContactBases.Size = new System.Drawing.Size(420, 252);
            this.grpContactBases.TabIndex = 19;
            this.grpContactBases.TabStop = false;
            this.grpContactBases.Text = "Contact Bases";
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(322, 210);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(79, 28);
            this.btnClear.TabIndex = 24;
            this.btnClear.Text = "Clear";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnFind
            // 
            this.btnFind.Location = new System.Drawing.Point(237, 210);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(79, 28);
            this.btnFind.TabIndex = 23;
            this.btnFind.Text = "Find";
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // txtFetchMaxSeconds
            // 
            this.txtFetchMaxSeconds.Location = new System.Drawing.Point(237, 32);
            this.txtFetchMaxSeconds.Name = "txtFetchMaxSeconds";
            this.txtFetchMaxSeconds.Size = new System.Drawing.Size(150, 20);
            this.txtFetchMaxSeconds.TabIndex = 22;
            // 
            // lblFetchMaxSeconds
            // 
            this.lblFetchMaxSeconds.AutoSize = true;
            this.lblFetchMaxSeconds.Location = new System.Drawing.Point(234, 16);
            this.lblFetchMaxSeconds.Name = "lblFetchMaxSeconds";
            this.lblFetchMaxSeconds.Size = new System.Drawing.Size(105, 13);
            this.lblFetchMaxSeconds.TabIndex = 21;
            this.lblFetchMaxSeconds.Text = "Fetch_MaxSeconds:";
            // 
            // lblContactCount
            // 
            this.lblContactCount.AutoSize = true;
            this.lblContactCount.Location = new System.Drawing.Point(319, 101);
            this.lblContactCount.Name = "lblContactCount";
            this.lblContactCount.Size = new System.Drawing.Size(10, 13);
            this.lblContactCount.TabIndex = 20;
            this.lblContactCount.Text = " ";
            // 
            // lblPhone
            // 
            this.lblPhone.AutoSize = true;
            this.lblPhone.Location = new System.Drawing.Point(8, 199);
            this.lblPhone.Name = "lblPhone";
            this.lblPhone.Size = new System.Drawing.Size(38, 13);
            this.lblPhone.TabIndex = 19;
            this.lblPhone.Text = "Phone";
            // 
            // cboPhone
            // 
            this.cboPhone.FormattingEnabled = true;
            this.cboPhone.Location = new System.Drawing.Point(11, 215);
            this.cboPhone.Name = "cboPhone";
            this.cboPhone.Size = new System.Drawing.Size(126, 21);
            this.cboPhone.TabIndex = 18;
            // 
            // btnSyncBaseForce
            // 
            this.btnSyncBaseForce.Location = new System.Drawing.Point(287, 67);
            this.btnSyncBaseForce.Name = "btnSyncBaseForce";
            this.btnSyncBaseForce.Size = new System.Drawing.Size(69, 21);
            this.btnSyncBaseForce.TabIndex = 17;
            this.btnSyncBaseForce.Text = "Sync(force)";
            this.btnSyncBaseForce.UseVisualStyleBackColor = true;
            this.btnSyncBaseForce.Click += new System.EventHandler(this.btnSyncBaseForce_Click);
            // 
            // cboBases
            // 
            this.cboBases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBases.FormattingEnabled = true;
            this.cboBases.Location = new System.Drawing.Point(11, 67);
            this.cboBases.Name = "cboBases";
            this.cboBases.Size = new System.Drawing.Size(222, 21);
            this.cboBases.TabIndex = 16;
            this.cboBases.SelectedIndexChanged += new System.EventHandler(this.cboBases_SelectedIndexChanged);
            // 
            // btnResetBase
            // 
            this.btnResetBase.Location = new System.Drawing.Point(362, 67);
            this.btnResetBase.Name = "btnResetBase";
            this.btnResetBase.Size = new System.Drawing.Size(44, 21);
            this.btnResetBase.TabIndex = 15;
            this.btnResetBase.Text = "Reset";
            this.btnResetBase.UseVisualStyleBackColor = true;
            this.btnResetBase.Click += new System.EventHandler(this.btnResetBase_Click);
            // 
            // btnRestrict
            // 
            this.btnRestrict.Location = new System.Drawing.Point(154, 210);
            this.btnRestrict.Name = "btnRestrict";
            this.btnRestrict.Size = new System.Drawing.Size(79, 28);
            this.btnRestrict.TabIndex = 11;
            this.btnRestrict.Text = "Restrict";
            this.btnRestrict.UseVisualStyleBackColor = true;
            this.btnRestrict.Click += new System.EventHandler(this.btnRestrict_Click);
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(151, 150);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(32, 13);
            this.lblEmail.TabIndex = 10;
            this.lblEmail.Text = "Email";
            // 
            // cboEmail
            // 
            this.cboEmail.FormattingEnabled = true;
            this.cboEmail.Location = new System.Drawing.Point(154, 166);
            this.cboEmail.Name = "cboEmail";
            this.cboEmail.Size = new System.Drawing.Size(202, 21);
            this.cboEmail.TabIndex = 9;
            // 
            // lblCompany
            // 
            this.lblCompany.AutoSize = true;
            this.lblCompany.Location = new System.Drawing.Point(8, 150);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Size = new System.Drawing.Size(51, 13);
            this.lblCompany.TabIndex = 8;
            this.lblCompany.Text = "Company";
            // 
            // cboCompany
            // 
            this.cboCompany.FormattingEnabled = true;
            this.cboCompany.Location = new System.Drawing.Point(11, 166);
            this.cboCompany.Name = "cboCompany";
            this.cboCompany.Size = new System.Drawing.Size(126, 21);
            this.cboCompany.TabIndex = 7;
            // 
            // lblLastName
            // 
            this.lblLastName.AutoSize = true;
            this.lblLastName.Location = new System.Drawing.Point(151, 101);
            this.lblLastName.Name = "lblLastName";
            this.lblLastName.Size = new System.Drawing.Size(58, 13);
            this.lblLastName.TabIndex = 6;
            this.lblLastName.Text = "Last Name";
            // 
            // cboLastName
            // 
            this.cboLastName.FormattingEnabled = true;
            this.cboLastName.Location = new System.Drawing.Point(154, 117);
            this.cboLastName.Name = "cboLastName";
            this.cboLastName.Size = new System.Drawing.Size(126, 21);
            this.cboLastName.TabIndex = 5;
            // 
            // lblFirstName
            // 
            this.lblFirstName.AutoSize = true;
            this.lblFirstName.Location = new System.Drawing.Point(8, 101);
            this.lblFirstName.Name = "lblFirstName";
            this.lblFirstName.Size = new System.Drawing.Size(54, 13);
            this.lblFirstName.TabIndex = 4;
            this.lblFirstName.Text = "FirstName";
            // 
            // cboFirstName
            // 
            this.cboFirstName.FormattingEnabled = true;
            this.cboFirstName.Location = new System.Drawing.Point(11, 117);
            this.cboFirstName.Name = "cboFirstName";
            this.cboFirstName.Size = new System.Drawing.Size(126, 21);
            this.cboFirstName.TabIndex = 3;
            // 
            // btnSyncBase
            // 
            this.btnSyncBase.Location = new System.Drawing.Point(239, 67);
            this.btnSyncBase.Name = "btnSyncBase";
            this.btnSyncBase.Size = new System.Drawing.Size(42, 21);
            this.btnSyncBase.TabIndex = 2;
            this.btnSyncBase.Text = "Sync";
            this.btnSyncBase.UseVisualStyleBackColor = true;
            this.btnSyncBase.Click += new System.EventHandler(this.btnSyncBase_Click);
            // 
            // btnSaveBase
            // 
            this.btnSaveBase.Location = new System.Drawing.Point(112, 19);
            this.btnSaveBase.Name = "btnSaveBase";
            this.btnSaveBase.Size = new System.Drawing.Size(94, 30);
            this.btnSaveBase.TabIndex = 1;
            this.btnSaveBase.Text = "Save Bases";
            this.btnSaveBase.UseVisualStyleBackColor = true;
            this.btnSaveBase.Click += new System.EventHandler(this.btnSaveBase_Click);
            // 
            // btnLoadBase
            // 
            this.btnLoadBase.Location = new System.Drawing.Point(11, 19);
            this.btnLoadBase.Name = "btnLoadBase";
            this.btnLoadBase.Size = new System.Drawing.Size(95, 30);
            this.btnLoadBase.TabIndex = 0;
            this.btnLoadBase.Text = "Load Bases";
            this.btnLoadBase.UseVisualStyleBackColor = true;
            this.btnLoadBase.Click += new System.EventHandler(this.btnLoadBase_Click);
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(12, 510);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(162, 29);
            this.btnTest.TabIndex = 20;
            this.btnTest.Text = "ActiveExplorer.ReferenceCount";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnActiveExplorerReferenceCount_Click);
            // 
            // btnGCCollect
            // 
            this.btnGCCollect.Location = new System.Drawing.Point(180, 510);
            this.btnGCCollect.Name = "btnGCCollect";
            this.btnGCCollect.Size = new System.Drawing.Size(82, 29);
            this.btnGCCollect.TabIndex = 21;
            this.btnGCCollect.Text = "GC.Collect";
            this.btnGCCollect.UseVisualStyleBackColor = true;
            this.btnGCCollect.Click += new System.EventHandler(this.btnGCCollect_Click);
            // 
            // btnPackLogs
            // 
            this.btnPackLogs.Location = new System.Drawing.Point(358, 113);
            this.btnPackLogs.Name = "btnPackLogs";
            this.btnPackLogs.Size = new System.Drawing.Size(72, 19);
            this.btnPackLogs.TabIndex = 22;
            this.btnPackLogs.Text = "PackLogs";
            this.btnPackLogs.UseVisualStyleBackColor = true;
            this.btnPackLogs.Click += new System.EventHandler(this.btnPackLogs_Click);
            // 
            // cboLang
            // 
            this.cboLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLang.FormattingEnabled = true;
            this.cboLang.Location = new System.Drawing.Point(123, 170);
            this.cboLang.Name = "cboLang";
            this.cboLang.Size = new System.Drawing.Size(178, 21);
            this.cboLang.TabIndex = 24;
            this.cboLang.SelectedIndexChanged += new System.EventHandler(this.cboLang_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 173);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(34, 13);
            this.label5.TabIndex = 23;
            this.label5.Text = "Lang:";
            // 
            // btnRestoreFB
            // 
            this.btnRestoreFB.Location = new System.Drawing.Point(339, 510);
            this.btnRestoreFB.Name = "btnRestoreFB";
            this.btnRestoreFB.Size = new System.Drawing.Size(74, 29);
            this.btnRestoreFB.TabIndex = 25;
            this.btnRestoreFB.Text = "FB.Restore";
            this.btnRestoreFB.UseVisualStyleBackColor = true;
            this.btnRestoreFB.Click += new System.EventHandler(this.btnRestoreFB_Click);
            // 
            // chkPostEvents2GoogleAnalytics
            // 
            this.chkPostEvents2GoogleAnalytics.AutoSize = true;
            this.chkPostEvents2GoogleAnalytics.Location = new System.Drawing.Point(12, 35);
            this.chkPostEvents2GoogleAnalytics.Name = "chkPostEvents2GoogleAnalytics";
            this.chkPostEvents2GoogleAnalytics.Size = new System.Drawing.Size(176, 17);
            this.chkPostEvents2GoogleAnalytics.TabIndex = 26;
            this.chkPostEvents2GoogleAnalytics.Text = "Post events to Google Analytics";
            this.chkPostEvents2GoogleAnalytics.UseVisualStyleBackColor = true;
            this.chkPostEvents2GoogleAnalytics.CheckedChanged += new System.EventHandler(this.chkPostEvents2GoogleAnalytics_CheckedChanged);
            // 
            // chkLangDebugTexts
            // 
            this.chkLangDebugTexts.AutoSize = true;
            this.chkLangDebugTexts.Location = new System.Drawing.Point(307, 172);
            this.chkLangDebugTexts.Name = "chkLangDebugTexts";
            this.chkLangDebugTexts.Size = new System.Drawing.Size(125, 17);
            this.chkLangDebugTexts.TabIndex = 27;
            this.chkLangDebugTexts.Text = "Mark localized !texts!";
            this.chkLangDebugTexts.UseVisualStyleBackColor = true;
            this.chkLangDebugTexts.CheckedChanged += new System.EventHandler(this.chkLangDebugTexts_CheckedChanged);
            // 
            // cboWizardsSwitching
            // 
            this.cboWizardsSwitching.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboWizardsSwitching.FormattingEnabled = true;
            this.cboWizardsSwitching.Location = new System.Drawing.Point(123, 143);
            this.cboWizardsSwitching.Name = "cboWizardsSwitching";
            this.cboWizardsSwitching.Size = new System.Drawing.Size(228, 21);
            this.cboWizardsSwitching.TabIndex = 29;
            this.cboWizardsSwitching.SelectedIndexChanged += new System.EventHandler(this.cboWizardsSwitching_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 146);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(92, 13);
            this.label6.TabIndex = 28;
            this.label6.Text = "Wizard Switching:";
            // 
            // btnShowDPI
            // 
            this.btnShowDPI.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnShowDPI.Location = new System.Drawing.Point(357, 224);
            this.btnShowDPI.Name = "btnShowDPI";
            this.btnShowDPI.Size = new System.Drawing.Size(72, 27);
            this.btnShowDPI.TabIndex = 30;
            this.btnShowDPI.Text = "Show DPI";
            this.btnShowDPI.UseVisualStyleBackColor = true;
            this.btnShowDPI.Click += new System.EventHandler(this.btnShowDPI_Click);
            // 
            // FormDebug
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(448, 596);
            this.Controls.Add(this.btnShowDPI);
            this.Controls.Add(this.cboWizardsSwitching);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.chkLangDebugTexts);
            this.Controls.Add(this.chkPostEvents2GoogleAnalytics);
            this.Controls.Add(this.btnRestoreFB);
            this.Controls.Add(this.cboLang);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.btnPackLogs);
            this.Controls.Add(this.btnGCCollect);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.grpContactBases);
            this.Controls.Add(this.btnOpenLogFolder);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.cboCLExtraLogLevel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cboLogLevel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cboDumpForm);
            this.Controls.Add(this.btnShowForm);
            this.Controls.Add(this.cboForm);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.cboWizardModalMode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkDebugButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDebug";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "braveBex Duplicate Remover - DEBUG";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDebug_FormClosing);
            this.Load += new System.EventHandler(this.FormDebug_Load);
            this.grpContactBases.ResumeLayout(false);
            this.grpContactBases.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// True only while FormDebug_Load fills the controls; guarded handlers return early while
        /// it is set, so loading the current values does not write them back to the options.
        /// </summary>
        private bool m_bFormIsLoading = false;
        /// <summary>
        /// Session passed in by the caller; it is handed on to the wizard, the folder picker and
        /// the shared wizard state when test forms are shown.
        /// </summary>
        private RDOSession m_rdoSession;
        /// <summary>
        /// Contact bases of the session's profile; cboBases lists them in the same order, so a
        /// combo index is also an index into this collection.
        /// </summary>
        private ContactBases m_Bases;

        public FormDebug(RDOSession rdoSession)
        {
            m_rdoSession = rdoSession;
            // The bases are fetched before InitializeComponent, so m_Bases is ready before any
            // handler that uses it can run.
            m_Bases = Globals.Sessions.GetBases(rdoSession.ProfileName, true);

            InitializeComponent();

            // The FB.Restore button is created by the designer but is hidden here.
            btnRestoreFB.Visible = false;

            // Replaces the designer's fixed caption with the localized product name plus " -
            // DEBUG".
            Text = Globals.Lang["LID_PRODUCT_NAME"]+" - DEBUG";
        }

        private void FormDebug_Load(object sender, EventArgs e)
        {
            // Set first so that the Checked and SelectedIndex assignments below do not trigger
            // writes through the guarded handlers.
            m_bFormIsLoading = true;

            chkDebugButton.Checked = Globals.Options.DebugButton;
            chkPostEvents2GoogleAnalytics.Checked = Globals.Options.PostEvents2GoogleAnalytics;
            chkLangDebugTexts.Checked = Globals.Lang.DebugTexts;

            // The order of these items must match the numeric values of JaldaRel.IO.Log.ELevel.
            // FormClosing casts SelectedIndex straight back to that enum.
            cboLogLevel.Items.Add("None");
            cboLogLevel.Items.Add("Min");
            cboLogLevel.Items.Add("Average");
            cboLogLevel.Items.Add("Full");
            // Index 0 is set first as the fallback. If the stored level is outside 0 to 3, for
            // example 7, the second assignment throws ArgumentOutOfRangeException, the empty catch
            // swallows it, and "None" stays selected.
            cboLogLevel.SelectedIndex = 0;
            try { cboLogLevel.SelectedIndex = (int)Globals.Options.LogLevel; } catch { }

            cboCLExtraLogLevel.Items.Add("None");
            cboCLExtraLogLevel.Items.Add("1");
            cboCLExtraLogLevel.Items.Add("2");
            cboCLExtraLogLevel.SelectedIndex = 0;
            // Same fallback pattern: a stored extra level of 0, 1 or 2 selects "None", "1" or "2";
            // any other value leaves index 0.
            try { cboCLExtraLogLevel.SelectedIndex = Globals.Options.CL_ExtraLogLevel; }catch { }

            cboWizardModalMode.Items.Add("Modeless");
            cboWizardModalMode.Items.Add("Modal");
            cboWizardModalMode.Items.Add("ModalExceptFinish");
            // The cast relies on the enum values of EWizardModalMode lining up with the three
            // items, in the order Modeless, Modal, ModalExceptFinish.
            cboWizardModalMode.SelectedIndex = (int)Globals.Options.WizardModalMode;

            // These items carry their enum value separately from their position, so the selection
            // is found by value rather than by index.
            cboWizardsSwitching.Items.Add(new CboItem("Disabled", (int)EWizardsSwitching.Disabled));
            cboWizardsSwitching.Items.Add(new CboItem("OnPickFolder", (int)EWizardsSwitching.OnPickFolder));
            cboWizardsSwitching.Items.Add(new CboItem("OnNext", (int)EWizardsSwitching.OnNext));
            // If the stored value matches none of the three items, FindByValue returns its default
            // of 0 and "Disabled" is selected.
            cboWizardsSwitching.SelectedIndex = CboItem.FindByValue(cboWizardsSwitching.Items, (int)Globals.Options.WizardsSwitching);

            List<CLang.TLang> availableLangs = CLang.GetAvailableLangs(Globals.AppPath);
            foreach( CLang.TLang lang in availableLangs )
            {
                // The displayed text is the language file name, which cboLang_SelectedIndexChanged
                // later joins to AppPath to build the file path.
                int i = cboLang.Items.Add(lang.sNameExt);
                // Selecting the current language fires cboLang_SelectedIndexChanged even while
                // loading, because that handler is not guarded; it returns early when the built
                // path equals the current file name.
                if( lang.sLangID == Globals.Lang.LangID )
                    cboLang.SelectedIndex = i;
            }

            // Each string here must match a case label in btnShowForm_Click exactly; a text with
            // no matching case reaches the default branch and raises an assert.
            cboForm.Items.Add("FormWizard");
            cboForm.Items.Add("Lib4Team.ShowLimits(LID_FREE_LIMITS)");
            cboForm.Items.Add("FormMergeWarning");
            cboForm.Items.Add("FormContactBase");
            cboForm.Items.Add("FormEditJunks (Editable, Wizard1)");
            cboForm.Items.Add("FormEditJunks (ReadOnly, Wizard1)");
            cboForm.Items.Add("FormCustomProgress(SearchSimilars)");
            cboForm.Items.Add("FormCustomProgress(MergeSimilars)");
            cboForm.Items.Add("FormCustomProgress(SaveDirtyJunks)");
            cboForm.Items.Add("FormMsgbox(SkippedSimilarsQuestion)");
            cboForm.Items.Add("FormMsgbox(SkippedEmptiesQuestion)");
            cboForm.Items.Add("FormMsgbox(EditedJunksNote)");
            cboForm.Items.Add("FormMsgbox(SuggestedStageQuestion)");
            cboForm.Items.Add("FormPickFolder");
            cboForm.Items.Add("Lib4Team.About");
            cboForm.Items.Add("FormDeleteJunkWarning");
            cboForm.SelectedIndex = 0;
            try
            {
                // FindStringExact returns -1 when the saved name is not in the list, and a
                // SelectedIndex of -1 clears the selection, so cboForm.Text is then empty.
                cboForm.SelectedIndex = cboForm.FindStringExact(Globals.Options.DebugFromName, 0);
            }
            catch { }

            cboDumpForm.Items.Add("off");
            cboDumpForm.Items.Add("all props");
            cboDumpForm.Items.Add("only texts");
            cboDumpForm.Items.Add("only not empty texts");
            cboDumpForm.SelectedIndex = 0;
            // The index follows the EDumpForm values of the current dump mode; an out-of-range
            // value is caught and leaves "off" selected.
            try { cboDumpForm.SelectedIndex = (int)Globals.Lang.DumpFormMode; } catch { }

            // Shown as plain text; it is parsed back only on Sync and on closing, where anything
            // other than a non-negative integer is ignored.
            txtFetchMaxSeconds.Text = Globals.Options.Fetch_MaxSeconds.ToString();

            // The five field combos are switched to custom-source autocomplete before the bases
            // loop, because selecting the default base below can already run UpdateCBOs and
            // btnRestrict_Click on them.
            cboFirstName.AutoCompleteCustomSource = new AutoCompleteStringCollection();
            cboFirstName.AutoCompleteSource = AutoCompleteSource.CustomSource;
            cboFirstName.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            
            cboLastName.AutoCompleteCustomSource = new AutoCompleteStringCollection();
            cboLastName.AutoCompleteSource = AutoCompleteSource.CustomSource;
            cboLastName.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            
            cboEmail.AutoCompleteCustomSource = new AutoCompleteStringCollection();
            cboEmail.AutoCompleteSource = AutoCompleteSource.CustomSource;
            cboEmail.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            
            cboCompany.AutoCompleteCustomSource = new AutoCompleteStringCollection();
            cboCompany.AutoCompleteSource = AutoCompleteSource.CustomSource;
            cboCompany.AutoCompleteMode = AutoCompleteMode.SuggestAppend;

            cboPhone.AutoCompleteCustomSource = new AutoCompleteStringCollection();
            cboPhone.AutoCompleteSource = AutoCompleteSource.CustomSource;
            cboPhone.AutoCompleteMode = AutoCompleteMode.SuggestAppend;

            // EnsureAllDB is called before the list is built, so every base has a database that
            // GetStoreDisplayName, IsDefaultStore and later db calls can use.
            m_Bases.EnsureAllDB();
            for( int i = 0; i < m_Bases.Count; i++ )
            {
                cboBases.Items.Add(m_Bases.Item(i).GetStoreDisplayName());
                // Selecting the default store fires cboBases_SelectedIndexChanged, which is not
                // guarded, so the current database is switched and the combos are refreshed here
                // already.
                if( m_Bases.Item(i).IsDefaultStore() )
                    cboBases.SelectedIndex = i;
            }

            // Runs the refresh again for whichever base is now current, which also covers the case
            // where no store was marked as default.
            UpdateCBOs();
            EnableDisable();
            // Cleared only after every control holds its loaded value; from here on every change
            // the user makes is written through.
            m_bFormIsLoading = false;

            btnTest.Enabled = false;
        }

        private void cboWizardModalMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each guarded handler writes its single value straight into the global options while
            // the dialog stays open.
            if( m_bFormIsLoading ) return;
            Globals.Options.WizardModalMode = (EWizardModalMode)cboWizardModalMode.SelectedIndex;
        }
        private void cboWizardsSwitching_SelectedIndexChanged(object sender, EventArgs e)
        {
            if( m_bFormIsLoading ) return;
            // SelectedItem is always a CboItem here, because Load fills this combo only with
            // CboItem objects; its Value holds the enum number.
            Globals.Options.WizardsSwitching = (EWizardsSwitching)((CboItem)cboWizardsSwitching.SelectedItem).Value;
        }

        private void chkDebugButton_CheckedChanged(object sender, EventArgs e)
        {
            if( m_bFormIsLoading ) return;
            Globals.Options.DebugButton = chkDebugButton.Checked;
        }

        private void chkPostEvents2GoogleAnalytics_CheckedChanged(object sender, EventArgs e)
        {
            if( m_bFormIsLoading ) return;
            Globals.Options.PostEvents2GoogleAnalytics = chkPostEvents2GoogleAnalytics.Checked;
        }

        private void chkLangDebugTexts_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bFormIsLoading) return;
            Globals.Lang.DebugTexts = chkLangDebugTexts.Checked;
        }

        /// <summary>
        /// Closing runs FormDebug_FormClosing, which saves the deferred settings.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens a test instance of the dialog chosen in cboForm, matched by its exact display
        /// string.
        /// </summary>
        private void btnShowForm_Click(object sender, EventArgs e)
        {
            switch( (string)cboForm.SelectedItem )
            {
                case "FormWizard":
                    Wizard.RunWizardEx(m_rdoSession, EWizardMode.Normal, EWizard.FormWizard, null, null, rdoDefaultFolders.olFolderInbox, null, null, null, null, false, null);
                    break;
                case "Lib4Team.ShowLimits(LID_FREE_LIMITS)":
                    CForms.ShowBuyFullVersion(true);
                    break;
                case "FormMergeWarning":
                    {
                        FormMergeWarning frmMergeWarning = new FormMergeWarning();
                        frmMergeWarning.ShowDialog(this);
                    }
                    break;
                case "FormContactBase":
                    {
                        FormContactBase frm = new FormContactBase(m_Bases.db, 30, null);
                        frm.m_bDebugShowForm = true;
                        frm.ShowDialog(this);
                    }
                    break;
                case "FormEditJunks (ReadOnly, Wizard1)":
                    {
                        // FormEditJunks reads the wizard kind, session and bases from the shared
                        // Wizard.fp state, so they are set before the dialog opens and the session
                        // and bases are cleared after it closes.
                        Wizard.fp.eWizard = EWizard.FormWizard;
                        Wizard.fp.RdoSession = m_rdoSession;
                        Wizard.fp.Bases = m_Bases;
                        FormEditJunks frm = new FormEditJunks(JunkContact.Debug_GetDemoList(true), true);
                        frm.ShowDialog(this);
                        Wizard.fp.RdoSession = null;
                        Wizard.fp.Bases = null;
                    }
                    break;
                case "FormEditJunks (Editable, Wizard1)":
                    {
                        Wizard.fp.eWizard = EWizard.FormWizard;
                        Wizard.fp.RdoSession = m_rdoSession;
                        Wizard.fp.Bases = m_Bases;
                        FormEditJunks frm = new FormEditJunks(JunkContact.Debug_GetDemoList(false), false);
                        frm.ShowDialog(this);
                        Wizard.fp.RdoSession = null;
                        Wizard.fp.Bases = null;
                    }
                    break;
                case "FormCustomProgress(SearchSimilars)":
                    {
                        // The progress dialog reads the wizard mode and progress mode from the
                        // shared Wizard.fp; FormCustomProgress_OnRun then drives it with fake
                        // work.
                        Wizard.fp.nMode = EWizardMode.SimilarContacts;
                        Wizard.fp.Progress_nMode = EProgressMode.epmSearching;
                        FormCustomProgress frm = new FormCustomProgress(this, 1);
                        frm.Run += FormCustomProgress_OnRun;
                        frm.ShowDialog(this);
                    }
                    break;
                case "FormCustomProgress(MergeSimilars)":
                    {
                        Wizard.fp.nMode = EWizardMode.SimilarContacts;
                        Wizard.fp.Progress_nMode = EProgressMode.epmProcessing;
                        FormCustomProgress frm = new FormCustomProgress(this, 1);
                        frm.Run += FormCustomProgress_OnRun;
                        frm.ShowDialog(this);
                    }
                    break;
                case "FormCustomProgress(SaveDirtyJunks)":
                    {
                        Wizard.fp.nMode = EWizardMode.JunkContacts;
                        Wizard.fp.Progress_nMode = EProgressMode.epmProcessing;
                        FormCustomProgress frm = new FormCustomProgress(this, 1);
                        frm.Run += FormCustomProgress_OnRun;
                        frm.ShowDialog(this);
                    }
                    break;
                case "FormMsgbox(SkippedSimilarsQuestion)":
                    FormMsgbox.ShowSkippedSimilarsQuestion(true);
                    break;
                case "FormMsgbox(SkippedEmptiesQuestion)":
                    FormMsgbox.ShowEmptyContactsQuestion(true);
                    break;
                case "FormMsgbox(EditedJunksNote)":
                    FormMsgbox.ShowEditedJunksNote(true);
                    break;
                case "FormMsgbox(SuggestedStageQuestion)":
                    FormMsgbox.ShowSuggestedStageQuestion(null, true);
                    break;
                case "FormPickFolder":
                    {
                        // Allows every listed folder kind and also sets every matching restrict
                        // flag.
                        PickFolder4Team.EPickFolderFlags PickFolderFlags =
                            PickFolder4Team.EPickFolderFlags.pffAllowMails |
                            PickFolder4Team.EPickFolderFlags.pffAllowAppointments |
                            PickFolder4Team.EPickFolderFlags.pffAllowContacts |
                            PickFolder4Team.EPickFolderFlags.pffAllowTasks |
                            PickFolder4Team.EPickFolderFlags.pffAllowJournals |
                            PickFolder4Team.EPickFolderFlags.pffAllowNotes |
                            PickFolder4Team.EPickFolderFlags.pffAllowPosts |
                            PickFolder4Team.EPickFolderFlags.pffAllowDistLists |
                            PickFolder4Team.EPickFolderFlags.pffRestrictMails |
                            PickFolder4Team.EPickFolderFlags.pffRestrictAppointments |
                            PickFolder4Team.EPickFolderFlags.pffRestrictContacts |
                            PickFolder4Team.EPickFolderFlags.pffRestrictTasks |
                            PickFolder4Team.EPickFolderFlags.pffRestrictJournals |
                            PickFolder4Team.EPickFolderFlags.pffRestrictNotes |
                            PickFolder4Team.EPickFolderFlags.pffRestrictPosts |
                            PickFolder4Team.EPickFolderFlags.pffRestrictDistLists;

                        RDOFolder rdoFolder = null;
                        RDOFolder rdoFolderResult = null;
                        try
                        {
                            // The default Contacts folder is passed as the folder the picker
                            // starts from.
                            rdoFolder = m_rdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderContacts);
                            rdoFolderResult = Globals.PickFolder(m_rdoSession, rdoFolder, this.Handle, PickFolderFlags);
                            // A null result means nothing was picked, and then no message is
                            // shown.
                            if (rdoFolderResult != null)
                                MessageBox.Show(Globals.GetFolderPath(rdoFolderResult, false));
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString(), "Error");
                        }
                        // These releases sit after the try and catch, so both COM folder objects
                        // are released whether the pick worked, was cancelled or threw.
                        Globals.ReleaseCOM(rdoFolder, true);
                        Globals.ReleaseCOM(rdoFolderResult, true);
                    }
                    break;
                case "Lib4Team.About":
                    Globals.Lib.ShowAbout();
                    break;
                case "FormDeleteJunkWarning":
                    CForms.ShowDeleteJunkWarning(true);                    
                    break;
                default:
                    // Reached when the selected text matches no case, for example when the
                    // selection was cleared in Load and SelectedItem is null.
                    Globals.Log.Assert(false, "FormDebug.btnShowForm_Click", (string)cboForm.SelectedItem);
                    break;
            };
        }

        /// <summary>
        /// Simulated work for the progress dialog, started through its Run event; sender is the
        /// dialog itself, used through IWizardProgress.
        /// </summary>
        private void FormCustomProgress_OnRun(object sender, EventArgs e)
        {
            IWizardProgress pIWizardProgress = (IWizardProgress)sender;

            // Both the search and the process counters are driven from 0 to 5000, so the bar moves
            // whichever progress mode was chosen before the dialog opened.
            Wizard.fp.Progress_SearchCur = 0;
            Wizard.fp.Progress_SearchMax = 5000;
            Wizard.fp.Progress_ProcessCur = 0;
            Wizard.fp.Progress_ProcessMax = 5000;
            Wizard.fp.Progress_bCancelling = false;

            pIWizardProgress.Progress_Init();
            // 5000 steps with a sleep of at least 1 ms each, so an uncancelled run takes about
            // five seconds or more.
            for( int i = 1; i <= 5000; i++ )
            {
                System.Threading.Thread.Sleep(1); // some work :)
                Wizard.fp.Progress_SearchCur = i;
                Wizard.fp.Progress_ProcessCur = i;
                pIWizardProgress.Progress_OnChange();

                // Lets the dialog process its messages, which is how a cancel click can set
                // Progress_bCancelling; the flag is checked after every step.
                pIWizardProgress.Progress_DoEvents(0);
                if( Wizard.fp.Progress_bCancelling ) return;
            }
        }

        private void cboDumpForm_SelectedIndexChanged(object sender, EventArgs e)
        {
            if( m_bFormIsLoading ) return;
            // The previous mode is read before it is overwritten, so the note appears only on the
            // first switch away from dumpNull. For example, going from dumpNull to "all props"
            // shows the folder, while a later change to "only texts" shows nothing.
            bool bWasNull = Globals.Lang.DumpFormMode == CLang.EDumpForm.dumpNull;
            // The cast relies on the item order off, all props, only texts, only not empty texts
            // matching EDumpForm values.
            Globals.Lang.DumpFormMode = (CLang.EDumpForm)cboDumpForm.SelectedIndex;
            if( bWasNull && Globals.Lang.DumpFormMode!=CLang.EDumpForm.dumpOff )
                MessageBox.Show("The forms will be dumped when they will appear.\nTo folder = " + Globals.LogFolder, "Debug");
        }

        private void btnOpenLogFolder_Click(object sender, EventArgs e)
        {
            // Hands the log folder path, with a trailing backslash, to the shell to open.
            Globals.ShellExecute(Globals.LogFolder + @"\");
        }

        /// <summary>
        /// Saves the settings that are not written on change: both log levels, the fetch time limit
        /// and the chosen test form.
        /// </summary>
        private void FormDebug_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Relies on the item order set in Load matching the numeric values of the log
                // level enum.
                JaldaRel.IO.Log.ELevel nLogLevel = (JaldaRel.IO.Log.ELevel)cboLogLevel.SelectedIndex;
                int nCLExtraLogLevel = cboCLExtraLogLevel.SelectedIndex;
                
                bool bChanged = false;
                if( nLogLevel != Globals.Options.LogLevel )
                {
                    Globals.Options.LogLevel = nLogLevel;
                    bChanged = true;
                }
                if( nCLExtraLogLevel != Globals.Options.CL_ExtraLogLevel )
                {
                    Globals.Options.CL_ExtraLogLevel = nCLExtraLogLevel;
                    bChanged = true;
                }
                // The compare library and the log are reconfigured only when at least one of the
                // two levels actually changed.
                if( bChanged )
                {
                    Globals.CompareLib.ConfigLogEx((int)nLogLevel, nCLExtraLogLevel);
                    Globals.Log.Level_Reload();
                }

                int nTemp = 0;
                // Text such as "abc" or "-5" fails this check and keeps the previous
                // Fetch_MaxSeconds; "30" stores 30.
                if( int.TryParse(txtFetchMaxSeconds.Text, out nTemp) && nTemp >= 0 )
                    Globals.Options.Fetch_MaxSeconds = nTemp;

                // Saves the text of the selected item so Load can select it again next time; the
                // text is empty when nothing is selected.
                if( Globals.Options.DebugFromName != cboForm.Text )
                    Globals.Options.DebugFromName = cboForm.Text;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, and e.Cancel is left as it is, so the dialog
                // still closes.
                Globals.Log.Error("FormDebug_FormClosing", ex);
            }
        }

        #region Contact Bases

        /// <summary>
        /// Reloads the bases from their file, logs how long the load took, and rebuilds the base
        /// list from the reloaded data.
        /// </summary>
        private void btnLoadBase_Click(object sender, EventArgs e)
        {
            btnLoadBase.Enabled = false;
            Globals.Log.TimingStart();
            m_Bases.Load();
            Globals.Log.TimingEnd("", "ContactBases.Load");
            btnLoadBase.Enabled = true;

            m_Bases.EnsureAllDB();
            // The list is cleared and rebuilt in collection order, so combo indexes and
            // m_Bases.Item indexes stay in step.
            cboBases.Items.Clear();
            for( int i = 0; i < m_Bases.Count; i++ )
            {
                cboBases.Items.Add(m_Bases.Item(i).GetStoreDisplayName());
                if( m_Bases.Item(i).IsDefaultStore() )
                    cboBases.SelectedIndex = i;
            }

            UpdateCBOs();
            EnableDisable();
        }

        /// <summary>
        /// The fetch time limit is written to the options before the sync, with the same
        /// non-negative integer check as on closing.
        /// </summary>
        private void btnSyncBase_Click(object sender, EventArgs e)
        {
            int nTemp = 0;
            if( int.TryParse(txtFetchMaxSeconds.Text, out nTemp) && nTemp >= 0 )
                Globals.Options.Fetch_MaxSeconds = nTemp;

            // The button is disabled only for the length of this synchronous call.
            btnSyncBase.Enabled = false;
            m_Bases.db.Sync(null, false, -1);
            btnSyncBase.Enabled = true;
            UpdateCBOs();
            EnableDisable();
        }
        
        private void btnSyncBaseForce_Click(object sender, EventArgs e)
        {
            btnSyncBaseForce.Enabled = false;
            // Forced variant of the sync, with different flag and number arguments from
            // btnSyncBase_Click.
            m_Bases.db.Sync(null, true, 0);
            btnSyncBaseForce.Enabled = true;
            UpdateCBOs();
            EnableDisable();
        }

        private void btnSaveBase_Click(object sender, EventArgs e)
        {
            btnSaveBase.Enabled = false;
            // Saves every base, not only the current one; the buttons are then re-enabled
            // according to the new state.
            m_Bases.Save();
            btnSaveBase.Enabled = true;
            EnableDisable();
        }

        /// <summary>
        /// Shows the contact count of the current base, clears four of the filter fields and
        /// rebuilds all five lists; the phone text is kept, so the rebuild is still filtered by it.
        /// </summary>
        private void UpdateCBOs()
        {
            lblContactCount.Text = "Contacts: " + m_Bases.db.ContactCount().ToString();
            cboFirstName.Text = "";
            cboLastName.Text = "";
            cboEmail.Text = "";
            cboCompany.Text = "";
            btnRestrict_Click(this, new EventArgs());
        }

        private void EnableDisable()
        {
            // Load needs an existing file, Save needs a non-empty collection, and Reset needs a
            // non-empty current database.
            btnLoadBase.Enabled = File.Exists(m_Bases.Filename);
            btnSaveBase.Enabled = !m_Bases.IsEmpty();
            btnResetBase.Enabled = !m_Bases.db.IsEmpty();
        }

        /// <summary>
        /// Copies the combo's autocomplete strings into its drop-down list, replacing any earlier
        /// items, so the list and the suggestions show the same values.
        /// </summary>
        private void cbo_FillListFromCustomSource(ComboBox cbo)
        {
            AutoCompleteStringCollection source = cbo.AutoCompleteCustomSource;
            cbo.Items.Clear();
            foreach (string s in source)
                cbo.Items.Add(s);
        }

        /// <summary>
        /// Rebuilds each field's suggestions from the current base, filtered by the other four
        /// fields. For example, first names are limited by the entered last name, email, company
        /// and phone.
        /// </summary>
        private void btnRestrict_Click(object sender, EventArgs e)
        {
            // All five texts are captured before any source or list is replaced, so every query
            // below uses the same filter values.
            string sFirstName = cboFirstName.Text;
            string sLastName = cboLastName.Text;
            string sEmail = cboEmail.Text;
            string sCompany = cboCompany.Text;
            string sPhone = cboPhone.Text;

            // Processes pending UI messages before the button is disabled for the queries.
            Application.DoEvents();
            btnRestrict.Enabled = false;

            cboFirstName.AutoCompleteCustomSource = m_Bases.db.FirstNames(sLastName, sEmail, sCompany, sPhone);
            // The label shows how many values match, for example "First Name (12)".
            lblFirstName.Text = "First Name (" + cboFirstName.AutoCompleteCustomSource.Count.ToString() + ")";

            cboLastName.AutoCompleteCustomSource = m_Bases.db.LastNames(sFirstName, sEmail, sCompany, sPhone);
            lblLastName.Text = "Last Name (" + cboLastName.AutoCompleteCustomSource.Count.ToString() + ")";

            cboEmail.AutoCompleteCustomSource = m_Bases.db.Emails(sFirstName, sLastName, sCompany, sPhone);
            lblEmail.Text = "Email (" + cboEmail.AutoCompleteCustomSource.Count.ToString() + ")";

            cboCompany.AutoCompleteCustomSource = m_Bases.db.Companies(sFirstName, sLastName, sEmail, sPhone);
            lblCompany.Text = "Company (" + cboCompany.AutoCompleteCustomSource.Count.ToString() + ")";

            cboPhone.AutoCompleteCustomSource = m_Bases.db.Phones(sFirstName, sLastName, sEmail, sCompany);
            lblPhone.Text = "Phone (" + cboPhone.AutoCompleteCustomSource.Count.ToString() + ")";

            // The drop-down lists are refilled only after all five sources have been replaced.
            cbo_FillListFromCustomSource(cboFirstName);
            cbo_FillListFromCustomSource(cboLastName);
            cbo_FillListFromCustomSource(cboEmail);
            cbo_FillListFromCustomSource(cboCompany);
            cbo_FillListFromCustomSource(cboPhone);

            btnRestrict.Enabled = true;
        }

        /// <summary>
        /// Asks the current base for a contact that matches the entered fields; Find can return
        /// values through the ref strings and uses the out flags to mark which fields it filled.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            string sFirstName = cboFirstName.Text;
            string sLastName = cboLastName.Text;
            string sEmail = cboEmail.Text;
            string sCompany = cboCompany.Text;
            string sPhone = cboPhone.Text;

            bool bFirstName, bLastName, bEmail, bCompany, bPhone;
            int result = m_Bases.db.Find(ref sFirstName, ref sLastName, ref sEmail, ref sCompany, ref sPhone, out bFirstName, out bLastName, out bEmail, out bCompany, out bPhone);
            // A result of 0 leaves all five fields as the user typed them.
            if (result == 0)
            {
                MessageBox.Show("No contacts found");
                return;
            }
            // Only fields flagged by Find are overwritten; the others keep the user's text.
            if (bFirstName)
                cboFirstName.Text = sFirstName;
            if (bLastName)
                cboLastName.Text = sLastName;
            if (bEmail)
                cboEmail.Text = sEmail;
            if (bCompany)
                cboCompany.Text = sCompany;
            if (bPhone)
                cboPhone.Text = sPhone;
        }

        /// <summary>
        /// Unlike UpdateCBOs, this also clears the phone, so the rebuild is unfiltered.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            cboFirstName.Text = "";
            cboLastName.Text = "";
            cboEmail.Text = "";
            cboCompany.Text = "";
            cboPhone.Text = "";
            btnRestrict_Click(sender, e);
        }

        /// <summary>
        /// Clears only the current database, not the whole collection, then refreshes the count,
        /// lists and buttons.
        /// </summary>
        private void btnResetBase_Click(object sender, EventArgs e)
        {
            m_Bases.db.Clear();
            UpdateCBOs();
            EnableDisable();
        }

        private void cboBases_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo index is used as a collection index, which holds because both lists are
            // built in the same order.
            m_Bases.SetCurrentDB(m_Bases.Item(cboBases.SelectedIndex).StoreID);
            UpdateCBOs();
            EnableDisable();
        }


        private void btnActiveExplorerReferenceCount_Click(object sender, EventArgs e)
        {
        }

        private void btnGCCollect_Click(object sender, EventArgs e)
        {
            // Forces an immediate collection of all generations.
            GC.Collect();
        }

        private void btnPackLogs_Click(object sender, EventArgs e)
        {
            string sZipFullName = "";
            // Starts at -1, so a run that throws never shows a success message.
            int filesCompressed = -1;
            try{
                filesCompressed = Globals.Lib.CompressLogs(ref sZipFullName, true);
            }
            catch(Exception ex){
                MessageBox.Show(ex.ToString(), "ERROR");
                return;
            }
            // 0 means nothing was packed, any negative value means failure, and a positive count
            // such as 3 shows "Packed 3 logs".
            if( filesCompressed == 0 )
            {
                MessageBox.Show("No files compressed");
                return;
            }
            if( filesCompressed < 0 )
            {
                MessageBox.Show("Failed!");
                return;
            }
            MessageBox.Show("Packed " + filesCompressed.ToString() + " logs");
        }

        #endregion

        /// <summary>
        /// Switches the global language to the file named by the selected item, which lies in
        /// AppPath.
        /// </summary>
        private void cboLang_SelectedIndexChanged(object sender, EventArgs e)
        {
            string sOldName = Globals.Lang.Filename;
            string sNewName = Globals.AppPath + @"\" + cboLang.SelectedItem;
            CLang oNewLang = null;

            // The paths are compared without regard to case, so reselecting the current file, as
            // happens during Load, does nothing.
            if (String.Compare(sOldName, sNewName, true) == 0)
                return;

            oNewLang = new CLang();
            // On a failed Init the message is shown and the current language stays active.
            if (!oNewLang.Init(sNewName, "DuplicateRemover", true))
            {
                MessageBox.Show("Bad lang file \"" + sNewName + "\"");
                return;
            }

            Globals.Lang = oNewLang;
            // The new language object starts with its own setting, so the checkbox state is copied
            // over to keep the marking of localized texts.
            Globals.Lang.DebugTexts = chkLangDebugTexts.Checked;
            Globals.Options.LangID = oNewLang.LangID;
            // Only the file name is stored, without its folder, since the file is always looked up
            // in AppPath.
            Globals.Options.LangFilename = Path.GetFileName(oNewLang.Filename);
        }

        private void btnRestoreFB_Click(object sender, EventArgs ea)
        {
            Close();
        }

        private void btnShowDPI_Click(object sender, EventArgs e)
        {
            // Shows the value of WinApi.PrimaryDPI as plain text.
            MessageBox.Show(WinApi.PrimaryDPI.ToString(), "PrimaryScreen.DPI");
        }

        /// <summary>
        /// Combo item that shows Text and carries a separate integer Value, so a selection can be
        /// mapped to an enum value however the items are ordered.
        /// </summary>
        private class CboItem
        {
            public string Text { get; private set; }
            public int Value { get; private set; }
            public override string ToString()
            {
                // The ComboBox uses ToString for display, so a null Text shows as an empty entry.
                return Text ?? string.Empty;
            }

            public CboItem(string Text, int Value) {
                this.Text = Text;
                this.Value = Value;
            }

            // static methods

            public static int FindByValue(ComboBox.ObjectCollection colItems, int Value, int nDefIndex=0)
            {
                // Linear scan that returns the index of the first item with that Value; every item
                // is cast, so the collection must hold only CboItem objects.
                for (int i = 0; i < colItems.Count; i++)
                {
                    CboItem item = (CboItem)colItems[i];
                    if (item.Value == Value)
                        return i;
                }
                // Returned when nothing matches, 0 unless the caller passes another default.
                return nDefIndex;
            }
        }
    }
}
