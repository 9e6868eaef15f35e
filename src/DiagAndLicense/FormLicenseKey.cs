/*
 * Dialog that collects a user name and a license key and installs them through the native library.
 * Accept stays disabled until both boxes hold text. When InstallKey returns nonzero, the user name
 * is also stored in user string slot 0.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Security;
using AppText;

namespace DiagAndLicense
{
    public class FormLicenseKey : Form
    {
        private IContainer components = null;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblKey;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.TextBox txtKey;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnAccept;

        public FormLicenseKey()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnAccept_Click(object sender, EventArgs e)
        {
            // Nonzero means the key was installed, and only then is slot 0 written; the form
            // closes whichever message is shown.
            if (LicenseRegistry.InstallKey(txtUserName.Text, txtKey.Text) != 0)
            {
                LicenseRegistry.SetUserString(0, txtUserName.Text);
                MessageBox.Show(StringTable.GetString41());
            }
            else
                MessageBox.Show(StringTable.GetString42());

            this.Close();
        }

        private void txtUserName_TextChanged(object sender, EventArgs e)
        {
            this.DoEnableAcceptButton();
        }

        private void txtKey_TextChanged(object sender, EventArgs e)
        {
            this.DoEnableAcceptButton();
        }

        private void DoEnableAcceptButton()
        {
            // Both TextChanged handlers call this, so the button follows the latest text of either
            // box; whitespace counts as text.
            btnAccept.Enabled = (txtUserName.Text.Length > 0 && txtKey.Text.Length > 0);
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
            this.lblUserName = new System.Windows.Forms.Label();
            this.lblKey = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnAccept = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(24, 13);
            this.lblUserName.Name = StringTable.GetString43();
            this.lblUserName.Size = new System.Drawing.Size(35, 13);
            this.lblUserName.TabIndex = 0;
            this.lblUserName.Text = StringTable.GetString44();
            // 
            // lblKey
            // 
            this.lblKey.AutoSize = true;
            this.lblKey.Location = new System.Drawing.Point(27, 42);
            this.lblKey.Name = StringTable.GetString45();
            this.lblKey.Size = new System.Drawing.Size(25, 13);
            this.lblKey.TabIndex = 1;
            this.lblKey.Text = StringTable.GetString46();
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(86, 13);
            this.txtUserName.Name = StringTable.GetString47();
            this.txtUserName.Size = new System.Drawing.Size(200, 20);
            this.txtUserName.TabIndex = 2;
            this.txtUserName.TextChanged += new EventHandler(this.txtUserName_TextChanged);
            // 
            // txtKey
            // 
            this.txtKey.Location = new System.Drawing.Point(86, 39);
            this.txtKey.Name = StringTable.GetString48();
            this.txtKey.Size = new System.Drawing.Size(410, 20);
            this.txtKey.TabIndex = 3;
            this.txtKey.TextChanged += new EventHandler(this.txtKey_TextChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(421, 65);
            this.btnCancel.Name = StringTable.GetString49();
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = StringTable.GetString50();
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnAccept
            // 
            this.btnAccept.Enabled = false;
            this.btnAccept.Location = new System.Drawing.Point(340, 65);
            this.btnAccept.Name = StringTable.GetString51();
            this.btnAccept.Size = new System.Drawing.Size(75, 23);
            this.btnAccept.TabIndex = 5;
            this.btnAccept.Text = StringTable.GetString52();
            this.btnAccept.UseVisualStyleBackColor = true;
            this.btnAccept.Click += new EventHandler(this.btnAccept_Click);
            // 
            // FormLicenseKey
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 98);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtKey);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblKey);
            this.Controls.Add(this.lblUserName);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.GetString53();
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.GetString54();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
