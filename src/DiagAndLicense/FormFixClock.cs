/*
 * Dialog that passes the typed text to the native FixClock call and reports the result. OK stays
 * disabled until the box holds text, and Cancel closes the form through CancelButton.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Security;
using AppText;

namespace DiagAndLicense
{
    public class FormFixClock : Form
    {
        private IContainer components = null;
        private System.Windows.Forms.Label lblDate;
        private System.Windows.Forms.TextBox txtString;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;

        public FormFixClock()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A nonzero return shows the first message and zero shows the second; the form closes
            // either way.
            if (LicenseRegistry.FixClock(txtString.Text) != 0)
                MessageBox.Show(StringTable.GetString55());
            else
                MessageBox.Show(StringTable.GetString56());
            this.Close();
        }

        private void txtString_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = txtString.Text.Length > 0;
        }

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
            this.lblDate = new System.Windows.Forms.Label();
            this.txtString = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblDate
            // 
            this.lblDate.AutoSize = true;
            this.lblDate.Location = new System.Drawing.Point(23, 28);
            this.lblDate.Name = StringTable.GetString43();
            this.lblDate.Size = new System.Drawing.Size(25, 13);
            this.lblDate.TabIndex = 0;
            this.lblDate.Text = StringTable.GetString46();
            // 
            // txtString
            // 
            this.txtString.Location = new System.Drawing.Point(65, 25);
            this.txtString.Name = StringTable.GetString48();
            this.txtString.Size = new System.Drawing.Size(195, 20);
            this.txtString.TabIndex = 1;
            this.txtString.TextChanged += new EventHandler(this.txtString_TextChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(185, 51);
            this.btnCancel.Name = StringTable.GetString49();
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = StringTable.GetString50();
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(105, 51);
            this.btnOK.Name = StringTable.GetString51();
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = StringTable.GetString52();
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // FormFixClock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(272, 97);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtString);
            this.Controls.Add(this.lblDate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = StringTable.GetString57();
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.GetString58();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
