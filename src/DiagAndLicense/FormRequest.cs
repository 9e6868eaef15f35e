/*
 * FormRequest shows the XML of Program.Support in a multiline text box and lets the user save it
 * to a file or close the dialog. It reads Support in its constructor, so FormMain's LoadReport, or
 * Main, must have set it first.
 */
using System;
using AppText;

namespace DiagAndLicense
{
	public class FormRequest : System.Windows.Forms.Form
	{

		#region "windows form designer generated code"

		public FormRequest() : base()
		{

			//This call is required by the Windows Form Designer.
			InitializeComponent();

			//Add any initialization after the InitializeComponent() call
			DiagRequestTextBox.Text = global::App.Security.Program.Support.GetXML();
			// Clearing the selection leaves the text unselected, with the caret at the start.
			DiagRequestTextBox.SelectionStart = 0;
			DiagRequestTextBox.SelectionLength = 0;

		}

		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if ((disposing & components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// The suggested name uses the same table string as Main's request branch, and the dialog
		/// opens in ReportDirectory. Only the chosen path goes to SaveXmlTo, not the text box
		/// contents. On success a confirmation is shown and the dialog closes; on an error the full
		/// exception is shown and the dialog stays open.
		/// </summary>
		private void DiagSave(Object eventSender, System.EventArgs eventArgs) {
			System.Windows.Forms.SaveFileDialog s = new System.Windows.Forms.SaveFileDialog();
			s.AddExtension = true;
			s.DefaultExt = StringTable.GetString151();
			s.InitialDirectory = global::App.Security.Program.ReportDirectory;
			s.FileName = global::App.Security.LicenseFile.BuildFileName(StringTable.GetString152());
			s.Filter = StringTable.GetString153();
			s.Title = StringTable.GetString154();
			if (s.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				try {
					global::App.Security.LicenseFile.SaveXmlTo(s.FileName);
					System.Windows.Forms.MessageBox.Show(StringTable.GetString155());
					Close();
				} catch (System.Exception ex ) {
					System.Windows.Forms.MessageBox.Show(ex.ToString());
				}
			}
		}

		private void DiagClose(Object eventSender, System.EventArgs eventArgs) {
			Close();
		}
	//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

	//NOTE: The following procedure is required by the Windows Form Designer
	//It can be modified using the Windows Form Designer.	
	//Do not modify it using the code editor.
		private System.Windows.Forms.TextBox DiagRequestTextBox;
		private System.Windows.Forms.Button DiagSaveButton;
		private System.Windows.Forms.Button DiagCloseButton;

		/// <summary>
		/// The text box is anchored on all sides and the buttons bottom-right, so resizing
		/// stretches the text and keeps the buttons in the corner.
		/// </summary>
		private void InitializeComponent() {
			this.DiagRequestTextBox = new System.Windows.Forms.TextBox();
			this.DiagSaveButton = new System.Windows.Forms.Button();
			this.DiagCloseButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//DiagRequestTextBox
			//
			this.DiagRequestTextBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.DiagRequestTextBox.Location = new System.Drawing.Point(5, 3);
			this.DiagRequestTextBox.Multiline = true;
			this.DiagRequestTextBox.Name = StringTable.GetString61();
			this.DiagRequestTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.DiagRequestTextBox.Size = new System.Drawing.Size(781, 321);
			this.DiagRequestTextBox.TabIndex = 0;
			//
			//DiagSaveButton
			//
			this.DiagSaveButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.DiagSaveButton.Location = new System.Drawing.Point(630, 332);
			this.DiagSaveButton.Name = StringTable.GetString156();
			this.DiagSaveButton.Size = new System.Drawing.Size(75, 23);
			this.DiagSaveButton.TabIndex = 1;
			this.DiagSaveButton.Text = StringTable.GetString157();
			this.DiagSaveButton.UseVisualStyleBackColor = true;
			this.DiagSaveButton.Click += new System.EventHandler(this.DiagSave);
			//
			//DiagCloseButton
			//
			this.DiagCloseButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.DiagCloseButton.Location = new System.Drawing.Point(711, 332);
			this.DiagCloseButton.Name = StringTable.GetString49();
			this.DiagCloseButton.Size = new System.Drawing.Size(75, 23);
			this.DiagCloseButton.TabIndex = 2;
			this.DiagCloseButton.Text = StringTable.GetString50();
			this.DiagCloseButton.UseVisualStyleBackColor = true;
			this.DiagCloseButton.Click += new System.EventHandler(this.DiagClose);
			//
			//FormRequest
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(792, 364);
			this.Controls.Add(this.DiagCloseButton);
			this.Controls.Add(this.DiagSaveButton);
			this.Controls.Add(this.DiagRequestTextBox);
			this.MinimumSize = new System.Drawing.Size(600, 400);
			this.Name = StringTable.GetString158();
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = StringTable.GetString159();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
