/*
 * Shows one CProfile's settings for inspection in a fixed-size dialog. The constructor builds the
 * controls, and the caller must then call Init with a profile, which fills the text boxes, combo
 * boxes and checked lists from it. Init returns true only if every step finishes; any exception is
 * logged and false is returned, possibly leaving some controls filled. Nothing here writes control
 * values back into the profile, and the Cancel button only closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DuplicateRemover
{

    /// <summary>
    /// Debug form for profile configuration (read-only)
    /// </summary>
    internal class FormDebugConfigProfile : Form
    {
        /// <summary>
        /// Used as both the form's Name and its caption in InitializeComponent.
        /// </summary>
        private const string dbgMODULENAME = "FormDebugConfigProfile";

        private IContainer components;
        private Button btnCancel;
        private Label label2;
        private CheckedListBox lstExceptions;
        private Label label3;
        private TextBox txtProfileName;
        private TextBox txtItemType;
        private Label label4;
        private GroupBox fraSearch1;
        private Label label1;
        private ComboBox cboItemsFilter1;
        private CheckedListBox lstProps;
        private Label lblProps;
        private GroupBox fraSearch2;
        private CheckedListBox lstProps2;
        private Label label5;
        private ComboBox cboItemsFilter2;
        private Label label6;
        private Label label7;
        private ComboBox cboOD;
        private ComboBox cboCompareAlgorithm;
        private Label label8;
        private TextBox txtDayRange;
        private Label label9;
        private CheckBox chkSearchDL;
        /// <summary>
        /// Set by Init; every later read in Init goes through this field.
        /// </summary>
        private CProfile m_profile;

        
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit Dispose (disposing true), not
            // during finalization.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Creates and positions every control, nesting the two search lists and filters inside
        /// their group boxes. SuspendLayout and ResumeLayout are paired so layout is computed once
        /// at the end. It sets CancelButton to btnCancel, so Escape acts like clicking Cancel, and
        /// it hooks the Click, Load and FormClosed handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lstExceptions = new System.Windows.Forms.CheckedListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtProfileName = new System.Windows.Forms.TextBox();
            this.txtItemType = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.fraSearch1 = new System.Windows.Forms.GroupBox();
            this.lstProps = new System.Windows.Forms.CheckedListBox();
            this.lblProps = new System.Windows.Forms.Label();
            this.cboItemsFilter1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.fraSearch2 = new System.Windows.Forms.GroupBox();
            this.lstProps2 = new System.Windows.Forms.CheckedListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cboItemsFilter2 = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.cboOD = new System.Windows.Forms.ComboBox();
            this.cboCompareAlgorithm = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtDayRange = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.chkSearchDL = new System.Windows.Forms.CheckBox();
            this.fraSearch1.SuspendLayout();
            this.fraSearch2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(505, 562);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(86, 27);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 479);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Exceptions:";
            // 
            // lstExceptions
            // 
            this.lstExceptions.FormattingEnabled = true;
            this.lstExceptions.Location = new System.Drawing.Point(12, 495);
            this.lstExceptions.Name = "lstExceptions";
            this.lstExceptions.Size = new System.Drawing.Size(206, 94);
            this.lstExceptions.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Profile Name:";
            // 
            // txtProfileName
            // 
            this.txtProfileName.Location = new System.Drawing.Point(88, 24);
            this.txtProfileName.Name = "txtProfileName";
            this.txtProfileName.ReadOnly = true;
            this.txtProfileName.Size = new System.Drawing.Size(206, 20);
            this.txtProfileName.TabIndex = 7;
            this.txtProfileName.Text = "<Profile Name>";
            // 
            // txtItemType
            // 
            this.txtItemType.Location = new System.Drawing.Point(88, 52);
            this.txtItemType.Name = "txtItemType";
            this.txtItemType.ReadOnly = true;
            this.txtItemType.Size = new System.Drawing.Size(206, 20);
            this.txtItemType.TabIndex = 9;
            this.txtItemType.Text = "<Item Type>";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 55);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(57, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Item Type:";
            // 
            // fraSearch1
            // 
            this.fraSearch1.Controls.Add(this.lstProps);
            this.fraSearch1.Controls.Add(this.lblProps);
            this.fraSearch1.Controls.Add(this.cboItemsFilter1);
            this.fraSearch1.Controls.Add(this.label1);
            this.fraSearch1.Location = new System.Drawing.Point(12, 178);
            this.fraSearch1.Name = "fraSearch1";
            this.fraSearch1.Size = new System.Drawing.Size(282, 289);
            this.fraSearch1.TabIndex = 10;
            this.fraSearch1.TabStop = false;
            this.fraSearch1.Text = "Search Step I";
            // 
            // lstProps
            // 
            this.lstProps.FormattingEnabled = true;
            this.lstProps.Location = new System.Drawing.Point(12, 102);
            this.lstProps.Name = "lstProps";
            this.lstProps.Size = new System.Drawing.Size(245, 169);
            this.lstProps.TabIndex = 13;
            // 
            // lblProps
            // 
            this.lblProps.AutoSize = true;
            this.lblProps.Location = new System.Drawing.Point(9, 84);
            this.lblProps.Name = "lblProps";
            this.lblProps.Size = new System.Drawing.Size(57, 13);
            this.lblProps.TabIndex = 12;
            this.lblProps.Text = "Properties:";
            // 
            // cboItemsFilter1
            // 
            this.cboItemsFilter1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboItemsFilter1.FormattingEnabled = true;
            this.cboItemsFilter1.Location = new System.Drawing.Point(72, 29);
            this.cboItemsFilter1.Name = "cboItemsFilter1";
            this.cboItemsFilter1.Size = new System.Drawing.Size(185, 21);
            this.cboItemsFilter1.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Items Filter:";
            // 
            // fraSearch2
            // 
            this.fraSearch2.Controls.Add(this.lstProps2);
            this.fraSearch2.Controls.Add(this.label5);
            this.fraSearch2.Controls.Add(this.cboItemsFilter2);
            this.fraSearch2.Controls.Add(this.label6);
            this.fraSearch2.Location = new System.Drawing.Point(309, 178);
            this.fraSearch2.Name = "fraSearch2";
            this.fraSearch2.Size = new System.Drawing.Size(282, 289);
            this.fraSearch2.TabIndex = 11;
            this.fraSearch2.TabStop = false;
            this.fraSearch2.Text = "Search Step II";
            // 
            // lstProps2
            // 
            this.lstProps2.FormattingEnabled = true;
            this.lstProps2.Location = new System.Drawing.Point(12, 102);
            this.lstProps2.Name = "lstProps2";
            this.lstProps2.Size = new System.Drawing.Size(245, 169);
            this.lstProps2.TabIndex = 13;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(9, 84);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(57, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Properties:";
            // 
            // cboItemsFilter2
            // 
            this.cboItemsFilter2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboItemsFilter2.FormattingEnabled = true;
            this.cboItemsFilter2.Location = new System.Drawing.Point(72, 29);
            this.cboItemsFilter2.Name = "cboItemsFilter2";
            this.cboItemsFilter2.Size = new System.Drawing.Size(185, 21);
            this.cboItemsFilter2.TabIndex = 11;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 32);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(60, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Items Filter:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 84);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(26, 13);
            this.label7.TabIndex = 12;
            this.label7.Text = "OD:";
            // 
            // cboOD
            // 
            this.cboOD.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOD.FormattingEnabled = true;
            this.cboOD.Location = new System.Drawing.Point(88, 81);
            this.cboOD.Name = "cboOD";
            this.cboOD.Size = new System.Drawing.Size(206, 21);
            this.cboOD.TabIndex = 13;
            // 
            // cboCompareAlgorithm
            // 
            this.cboCompareAlgorithm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCompareAlgorithm.FormattingEnabled = true;
            this.cboCompareAlgorithm.Location = new System.Drawing.Point(88, 108);
            this.cboCompareAlgorithm.Name = "cboCompareAlgorithm";
            this.cboCompareAlgorithm.Size = new System.Drawing.Size(206, 21);
            this.cboCompareAlgorithm.TabIndex = 15;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(12, 111);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(49, 13);
            this.label8.TabIndex = 14;
            this.label8.Text = "Cmp Alg:";
            // 
            // txtDayRange
            // 
            this.txtDayRange.Location = new System.Drawing.Point(88, 135);
            this.txtDayRange.Name = "txtDayRange";
            this.txtDayRange.ReadOnly = true;
            this.txtDayRange.Size = new System.Drawing.Size(206, 20);
            this.txtDayRange.TabIndex = 17;
            this.txtDayRange.Text = "<Day range>";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 138);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(64, 13);
            this.label9.TabIndex = 16;
            this.label9.Text = "Day Range:";
            // 
            // chkSearchDL
            // 
            this.chkSearchDL.AutoSize = true;
            this.chkSearchDL.Location = new System.Drawing.Point(300, 55);
            this.chkSearchDL.Name = "chkSearchDL";
            this.chkSearchDL.Size = new System.Drawing.Size(138, 17);
            this.chkSearchDL.TabIndex = 18;
            this.chkSearchDL.Text = "Search dups inside DLs";
            this.chkSearchDL.UseVisualStyleBackColor = true;
            // 
            // FormDebugConfigProfile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(614, 604);
            this.Controls.Add(this.chkSearchDL);
            this.Controls.Add(this.txtDayRange);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.cboCompareAlgorithm);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.cboOD);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.fraSearch2);
            this.Controls.Add(this.fraSearch1);
            this.Controls.Add(this.txtItemType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtProfileName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lstExceptions);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = FormDebugConfigProfile.dbgMODULENAME;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = FormDebugConfigProfile.dbgMODULENAME;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormDebugConfigProfile_FormClosed);
            this.Load += new System.EventHandler(this.FormDebugConfigProfile_Load);
            this.fraSearch1.ResumeLayout(false);
            this.fraSearch1.PerformLayout();
            this.fraSearch2.ResumeLayout(false);
            this.fraSearch2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        public FormDebugConfigProfile()
        {
            // Controls exist only after this call, so Init must not run before the constructor
            // finishes.
            InitializeComponent();
        }


        private void FormDebugConfigProfile_Load(object sender, EventArgs e)
        {
        }


        private void FormDebugConfigProfile_FormClosed(object sender, FormClosedEventArgs e)
        {
        }


        public bool Init(CProfile profile)
        {
            bool fRet = false;
            try
            {
                m_profile = profile;

                txtProfileName.Text = m_profile.Name;
                // Shows the item type as the key string returned by Props.ItemType2Key, not the
                // raw enum value.
                txtItemType.Text = Props.ItemType2Key(m_profile.ItemType);

                // Original definition
                EProfileOriginalDefinition eOD = EProfileOriginalDefinition.MostFilled;
                // Each of the eight OD values is added in a fixed order. The one equal to the
                // profile's value is selected through the index of the item just added. Oldest,
                // the second item added, gives index 1. If no value matches, nothing is selected.
                cboOD.Items.Add(CProfile.EOD2Str(eOD));
                if (eOD == m_profile.OriginalDefinition)
                {
                    cboOD.SelectedIndex = cboOD.Items.Count - 1;
                }
                eOD = EProfileOriginalDefinition.Oldest;
                cboOD.Items.Add(CProfile.EOD2Str(eOD));
                if (eOD == m_profile.OriginalDefinition)
                {
                    cboOD.SelectedIndex = cboOD.Items.Count - 1;
                }
                eOD = EProfileOriginalDefinition.LongerValues;
                cboOD.Items.Add(CProfile.EOD2Str(eOD));
                if (eOD == m_profile.OriginalDefinition)
                {
                    cboOD.SelectedIndex = cboOD.Items.Count - 1;
                }
                eOD = EProfileOriginalDefinition.LastModified;
                cboOD.Items.Add(CProfile.EOD2Str(eOD));
                if (eOD == m_profile.OriginalDefinition)
                {
                    cboOD.SelectedIndex = cboOD.Items.Count - 1;
                }
                eOD = EProfileOriginalDefinition.Largest;
                cboOD.Items.Add(CProfile.EOD2Str(eOD));
                if (eOD == m_profile.OriginalDefinition)
                {
                    cboOD.SelectedIndex = cboOD.Items.Count - 1;
                }
                eOD = EProfileOriginalDefinition.FieldValue;
                cboOD.Items.Add(CProfile.EOD2Str(eOD));
                if (eOD == m_profile.OriginalDefinition)
                {
                    cboOD.SelectedIndex = cboOD.Items.Count - 1;
                }
                eOD = EProfileOriginalDefinition.AppointmentsDR;
                cboOD.Items.Add(CProfile.EOD2Str(eOD));
                if (eOD == m_profile.OriginalDefinition)
                {
                    cboOD.SelectedIndex = cboOD.Items.Count - 1;
                }
                eOD = EProfileOriginalDefinition.CRM;
                cboOD.Items.Add(CProfile.EOD2Str(eOD));
                if (eOD == m_profile.OriginalDefinition)
                {
                    cboOD.SelectedIndex = cboOD.Items.Count - 1;
                }

                // Compare algorithm
                cboCompareAlgorithm.Items.Add(CProfile.ECompareAlgorithm2Str(ECompareAlgorithm.Similar));
                cboCompareAlgorithm.Items.Add(CProfile.ECompareAlgorithm2Str(ECompareAlgorithm.Identical));
                // Any algorithm other than Similar maps to index 1, the Identical entry.
                cboCompareAlgorithm.SelectedIndex = (m_profile.CompareAlgorithm == ECompareAlgorithm.Similar) ? 0 : 1;

                // Day range
                if (!m_profile.DayRange.HasValue)
                {
                    txtDayRange.Text = "Any Time";
                }
                else if (m_profile.DayRange.Value == 0)
                {
                    txtDayRange.Text = "From Today"; // Today onwards
                }
                else if (m_profile.DayRange.Value == 1)
                {
                    txtDayRange.Text = "From Yesterday";
                }
                else
                {
                    txtDayRange.Text = string.Format("Today - {0}days", m_profile.DayRange.Value);
                }

                // Search dups inside DLs
                chkSearchDL.Checked = m_profile.SearchDL;
                // The checkbox still shows the profile's SearchDL value but can only be toggled
                // for contact items.
                chkSearchDL.Enabled = (m_profile.ItemType == Redemption.rdoItemType.olContactItem);

                // Search 1
                CProfileSearch search = m_profile.Searches[0];
                CCompareProperties props = search.GetSelectedProps(profile.ItemType);
                // Items filter
                cboItemsFilter1.Items.Add(CProfile.EItemsFilter2Str(search.ItemsFilter));
                // The combo holds only this search's filter, so index 0 is that filter.
                cboItemsFilter1.SelectedIndex = 0;
                // Properties
                for (int i = 1; i <= props.Count; i++)
                {
                    CCompareProperty prop = props[i];
                    // When IsCmpGroups(false) is true, the key gets a one-based group prefix.
                    // CmpGroup 0 with key "Subject" becomes "G1: Subject"; otherwise only the key
                    // is shown.
                    string key = (props.IsCmpGroups(false) ? ("G" + (prop.CmpGroup + 1).ToString() + ": ") : "") + prop.KeyNoPrefix;
                    // Every property returned by GetSelectedProps is listed as checked.
                    bool fChecked = true;
                    lstProps.Items.Add(key, fChecked);
                }

                // Search 2
                if (m_profile.Searches.Count < 2)
                {
                    fraSearch2.Enabled = false;
                }
                else
                {
                    search = m_profile.Searches[1];
                    props = search.GetSelectedProps(profile.ItemType);
                    // Items filter
                    cboItemsFilter2.Items.Add(CProfile.EItemsFilter2Str(search.ItemsFilter));
                    cboItemsFilter2.SelectedIndex = 0;
                    // Properties
                    for (int i = 1; i <= props.Count; i++)
                    {
                        CCompareProperty prop = props[i];
                        string key = (props.IsCmpGroups(false) ? ("G" + (prop.CmpGroup + 1).ToString() + ": ") : "") + prop.KeyNoPrefix;
                        bool fChecked = true;
                        lstProps2.Items.Add(key, fChecked);
                    }
                }

                // Exceptions
                List<ECompareLibException> exceptions = PropsDR.GetExceptions(m_profile.ItemType);
                // Lists every exception available for this item type. Each is checked only if it
                // also appears in the profile's own Exceptions, found by a linear scan that stops
                // at the first match.
                for (int i = 0; i < exceptions.Count; i++)
                {
                    ECompareLibException exception = exceptions[i];
                    string key = CCompareLib.CompareLibException2Str(exception, true);
                    bool fChecked = false;
                    foreach (ECompareLibException exceptionSel in m_profile.Exceptions)
                    {
                        if (exception == exceptionSel)
                        {
                            fChecked = true;
                            break;
                        }
                    }
                    lstExceptions.Items.Add(key, fChecked);
                }
                // Reached only when every step above finished without throwing.
                fRet = true;
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so callers must check the returned flag.
                Globals.Log.Error("FormDebugConfigProfile.Init", ex);
            }


            return fRet;
        }


        private void btnCancel_Click(object sender, EventArgs e)
        {
            // btnCancel's DialogResult is Cancel, so a ShowDialog caller sees Cancel after this
            // close.
            this.Close();
        }

        private void btnOK_Click(object sender, EventArgs ea)
        {
        }
    }
}
