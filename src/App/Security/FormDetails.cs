/*
 * Shows a confirmation dialog for license revocation and carries the revocation out through the
 * native license library. The OK handler asks a second Yes/No question and then calls
 * LicenseFile.WriteRevocation. That method opens a time-stamped output file, uninstalls or expires
 * the key natively, stores the revocation code in Program.Support and writes Program.Support's XML
 * to the file. The AccessLevel it returns sets the message icon and decides whether the
 * application exits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.ComponentModel;
using System.IO;
using AppText;

namespace App.Security
{
    /// <summary>
    /// Dialog that asks before revoking the installed license.
    /// </summary>
    internal class FormDetails : System.Windows.Forms.Form
    {
        const string Title = "License key revocation";
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;

        internal FormDetails()
        {
            InitializeComponent();
        }


        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // The license is touched only when the user answers Yes.
            if (MessageBox.Show(StringTable.GetString59(), StringTable.GetString60(),
                MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
            {
                string msg;
                // WriteRevocation assigns msg on every path, including the exception path, so it
                // can always be shown; only AccessLevel.Default means success.
                AccessLevel status = LicenseFile.WriteRevocation(out msg);
                MessageBox.Show(msg, StringTable.GetString60(), MessageBoxButtons.OK, 
                    status == AccessLevel.Default? MessageBoxIcon.Information : MessageBoxIcon.Error);
                // Only a successful revocation ends the application; Restricted and Full both
                // leave it running after an error icon.
                if (status == AccessLevel.Default)
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null here and the null
            // check keeps Dispose from throwing.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            //
            // btnOK
            //
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(223, 81);
            this.btnOK.Name = StringTable.GetString51();
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = StringTable.GetString52();
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(304, 81);
            this.btnCancel.Name = StringTable.GetString49();
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = StringTable.GetString50();
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(13, 13);
            this.textBox1.Multiline = true;
            this.textBox1.Name = StringTable.GetString61();
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(366, 37);
            this.textBox1.TabIndex = 2;
            this.textBox1.Text = StringTable.GetString62();
            // 
            // textBox2
            // 
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox2.Location = new System.Drawing.Point(12, 56);
            this.textBox2.Multiline = true;
            this.textBox2.Name = StringTable.GetString63();
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(366, 13);
            this.textBox2.TabIndex = 3;
            this.textBox2.Text = StringTable.GetString64();
            // 
            // FormDetails
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(391, 116);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = StringTable.GetString65();
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringTable.GetString66();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

    internal static class LicenseFile
    {
        /// <summary>
        /// Revokes the installed license and writes the revocation file.
        /// </summary>
        internal static AccessLevel WriteRevocation(out string RevokeAskResult)
        {
            // The writer is declared outside the try so finally can close it if a later step
            // throws; after each explicit Close it is set to null so finally does not close it
            // again.
            StreamWriter sw1 = null;
            // The file is created before any native call, so it exists even when revocation fails,
            // and its name appears in both the success and the exception message.
            string CreatedFileToDelete = BuildFileName(StringTable.GetString67());

            try
            {
                sw1 = new StreamWriter(CreatedFileToDelete);
                // A positive result means the key was uninstalled; zero or a negative value falls
                // through to the expiry path.
                int errNum = LicenseRegistry.UnInstallKey();

                if (errNum > 0)
                {
                    StringBuilder sb = new StringBuilder(100);
                    // GetVar writes the named variable's value into the 100-character buffer,
                    // matching the capacity the builder was created with.
                    LicenseRegistry.GetVar(StringTable.GetString68(), sb, 100);
                    Program.Support.REVOCATIONKEY = sb.ToString();
                    sw1.Write(Program.Support.GetXML());
                    sw1.Close();
                    sw1 = null;
                }
                else
                {
                    // Expiry is tried only when a user key is recorded; with none, errNum keeps
                    // the uninstall result and the Restricted message follows.
                    if (!string.IsNullOrEmpty(Program.Support.USERKEY))
                    {
                        errNum = LicenseRegistry.ExpireCurrentKey();

                        StringBuilder sbtemp = new StringBuilder(100);
                        LicenseRegistry.GetVar(StringTable.GetString69(), sbtemp, 100);
                        Program.Support.REVOCATIONKEY = sbtemp.ToString();
                        LicenseRegistry.GetVar(StringTable.GetString70(), sbtemp, 100);
                        // The revocation code is two library variables joined by a fixed separator
                        // string, with sbtemp reused for the second read.
                        Program.Support.REVOCATIONKEY += StringTable.GetString71() + sbtemp.ToString();
                        sw1.Write(Program.Support.GetXML());
                        sw1.Close();
                        sw1 = null;
                        // Setting errNum to 1 makes this path report success whatever
                        // ExpireCurrentKey returned.
                        errNum = 1;
                    }
                }

                // A positive errNum gives Default with the file name, anything else gives
                // Restricted with the number, and an exception gives Full. Example: UnInstallKey
                // returns 0 and USERKEY is empty, so the result is Restricted and the message
                // contains 0.
                if (errNum > 0)
                {
                    RevokeAskResult = StringTable.GetString72() + 
                        CreatedFileToDelete + StringTable.GetString73();
                    return AccessLevel.Default;
                }
                else
                {
                    RevokeAskResult = StringTable.GetString74() + 
                        errNum + StringTable.GetString75();
                    return AccessLevel.Restricted;
                }
            }
            catch (Exception ex)
            {
                RevokeAskResult = StringTable.GetString76() + CreatedFileToDelete +
                                    System.Environment.NewLine + ex.ToString();
                return AccessLevel.Full;
            }
            finally
            {
                // This closes the writer only when it is still open, which happens when a step
                // after its creation threw or no XML was written.
                if (sw1 != null)
                    sw1.Close();
            }

        } /* WriteRevocation */

        /// <summary>
        /// Writes the same XML as WriteRevocation, but under Program.ReportDirectory and without
        /// catching exceptions.
        /// </summary>
        internal static void SaveXmlTo(string filename)
        {
            string FinalText = Program.Support.GetXML();
            StreamWriter sw = new StreamWriter(Path.Combine(Program.ReportDirectory, filename));
            sw.Write(FinalText);
            sw.Close();
        }

        /// <summary>
        /// Builds the name from fixed strings, two formatted readings of the current time and the
        /// prefix; DateTime.Now is read twice, so the two parts can come from different instants.
        /// </summary>
        internal static string BuildFileName(string pre)
        {
            return StringTable.GetString77() + System.DateTime.Now.ToString(StringTable.GetString78()) + StringTable.GetString79() +
                     System.DateTime.Now.ToString(StringTable.GetString80()) + StringTable.GetString81() + pre + StringTable.GetString82();
        }

    }
} /* namespace App.Security */
