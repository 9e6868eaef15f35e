/*
 * FormMain shows a read-only text report built from a fresh SupportRequest and enables its File
 * menu items from what that report found. Each menu action that can change licensing state opens a
 * dialog and then rebuilds the report. Because LoadReport replaces Program.Support every time,
 * dialogs opened later, such as FormRequest, read the latest instance. A hidden Debug item and a
 * launcher for an external tool are wired up in InitializeComponent as well.
 */
using System;
using System.Text;
using AppText;

namespace DiagAndLicense
{
	public class FormMain : System.Windows.Forms.Form
	{

		#region "windows form designer generated code"

		public FormMain() : base()
		{

			//This call is required by the Windows Form Designer.
			InitializeComponent();


			//Add any initialization after the InitializeComponent() call
			LoadReport();
			// PlatformSuffix is set by Main, so the form must not be constructed before Main has
			// filled it.
			this.Text = this.Text + StringTable.GetString83() + global::App.Security.Program.PlatformSuffix + StringTable.GetString75();
			// These lines run after LoadReport, so for the Free edition both items start disabled
			// whatever LoadReport chose. Later calls set them from the fingerprint alone.
			menuRefresh.Enabled = global::App.Security.Program.Support.DnhEdition != Edition.Free;
			menuFix.Enabled = global::App.Security.Program.Support.DnhEdition != Edition.Free;
		}

		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if ((disposing & components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
		/// <summary>
		/// Builds the report in a StringBuilder whose initial capacity of 1000 grows as needed. An
		/// exception is written into the report as its own section instead of propagating, and the
		/// finally block always sets the text and menu state, even after a failure. Support is
		/// replaced before the try, so every later reader sees this instance.
		/// </summary>
		private void LoadReport() {
			global::App.Security.Program.Support = new SupportRequest();
			StringBuilder report = new StringBuilder(1000);
			try {
				System.Collections.Specialized.StringCollection issues = global::App.Security.Program.Support.GetFoundIssues();

				if (issues.Count > 0) {
					report.AppendLine(StringTable.GetString84());
					// With several issues each line is numbered from 1, e.g. three issues give
					// prefixes 1, 2 and 3; a single issue is printed without a number.
					if (issues.Count > 1) {
						for (int i = 0; i < issues.Count; i++) {
							report.AppendLine(StringTable.GetString85() + (i+1) + StringTable.GetString86() + issues[i]);
						}
					} else {
						report.AppendLine(StringTable.GetString85() + issues[0]);
					}
					report.AppendLine();
				}

				report.AppendLine(StringTable.GetString87());
				report.AppendLine(StringTable.GetString85() + global::App.Security.Program.BaseDirectory);
				report.AppendLine();
				report.AppendLine(StringTable.GetString88());
				report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.ABTYPE);
				report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.ABVER);
				report.AppendLine();
				report.AppendLine(StringTable.GetString89());
				report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.DNHTYPE);
				report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.DNHVER);
				report.AppendLine();
				report.AppendLine(StringTable.GetString90());
				report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.PLHVER);
				report.AppendLine();
				report.AppendLine(StringTable.GetString91());
				report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.UTILVER);
				report.AppendLine();
				report.AppendLine(StringTable.GetString92());
				report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.NETFX);
				report.AppendLine();
				report.AppendLine(StringTable.GetString93());
				report.Append(StringTable.GetString94());
				report.AppendLine(global::App.Security.Program.Support.RUNTIMEVERSION);
				report.Append(StringTable.GetString95());
				report.AppendLine(global::App.Security.Program.Support.PLHBINDING);
				report.Append(StringTable.GetString96());
				report.AppendLine(global::App.Security.Program.Support.UTILSBINDING);
				report.AppendLine();
				report.AppendLine(StringTable.GetString97());
				report.AppendLine(StringTable.GetString98() + global::App.Security.Program.Support.DOTNETFORAB_HOME);
				report.AppendLine(StringTable.GetString99() + global::App.Security.Program.Support.DOTNETFORAB_FORMULAS);
				report.AppendLine(StringTable.GetString100() + global::App.Security.Program.Support.DOTNETFORAB_REFERENCE);
				report.AppendLine(StringTable.GetString101() + global::App.Security.Program.Support.DOTNETFORAB_SHARED);
				report.AppendLine();

				// Without an enhanced fingerprint, all license details are skipped and only two
				// fixed lines are printed.
				if (string.IsNullOrEmpty(global::App.Security.Program.Support.ENHFINGERPRINT)) {
					report.AppendLine(StringTable.GetString102());
					report.AppendLine(StringTable.GetString103());
				} else {
					report.AppendLine(StringTable.GetString104());
					report.AppendLine(StringTable.GetString105() + global::App.Security.Program.Support.ENHFINGERPRINT);
					report.AppendLine(StringTable.GetString106() + global::App.Security.Program.Support.FINGERPRINT);
					report.AppendLine();
					report.AppendLine(StringTable.GetString107());
					// For the username matching this table value, the name line is replaced by the
					// same line printed when no fingerprint exists.
					if (global::App.Security.Program.Support.USERNAME == StringTable.GetString108()) {
						report.AppendLine(StringTable.GetString103());
					} else {
						report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.USERNAME);
					}
					report.AppendLine();
					report.AppendLine(StringTable.GetString102());
					// An empty key prints a fixed line, and the Standard edition gets a different
					// one.
					if (global::App.Security.Program.Support.USERKEY.Length == 0) {
						report.AppendLine((global::App.Security.Program.Support.DnhEdition == Edition.Standard) ? StringTable.GetString109() : StringTable.GetString103());
					} else {
						report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.USERKEY);
					}
					report.AppendLine();
					report.AppendLine(StringTable.GetString110());
					// The default text is used unless, for that username, the edition is Developer
					// or Standard; then it is 30 minus DAYSINSTALLED, floored at 0, e.g. 12 gives
					// 18 and 45 gives 0. A non-empty DAYSLEFT overrides both.
					String license = StringTable.GetString111();
					if (global::App.Security.Program.Support.USERNAME == StringTable.GetString108()) {
						if (global::App.Security.Program.Support.DnhEdition == Edition.Developer || global::App.Security.Program.Support.DnhEdition == Edition.Standard) {
							int days = 30 - int.Parse(global::App.Security.Program.Support.DAYSINSTALLED);
							if (days < 0) {
								days = 0;
							}
							license = StringTable.GetString85() + days;
						}
					}
					if (global::App.Security.Program.Support.DAYSLEFT.Length > 0) {
						license = StringTable.GetString85() + global::App.Security.Program.Support.DAYSLEFT;
					}
					report.AppendLine(license);

					report.AppendLine();
					report.AppendLine(StringTable.GetString112());
					int purchase = 0;
					// PURCHASE is read as a yyyymmdd integer, e.g. 20150317 gives 17 March 2015
					// and an end date two years later. Non-numeric values, or values not above
					// 20100000, print the alternative line.
					if (int.TryParse(global::App.Security.Program.Support.PURCHASE, out purchase) && purchase > 20100000)
					{
						DateTime date = new DateTime(purchase / 10000, (purchase / 100) % 100, purchase % 100);
						DateTime before = date.AddYears(2);
						report.AppendLine(StringTable.GetString85() + date.ToLongDateString() + StringTable.GetString113() + before.ToLongDateString() + StringTable.GetString75());
					}
					else {
						report.AppendLine(StringTable.GetString114());
					}
					report.AppendLine();

					// The copy counts appear only when COPIESALLOWED is non-empty; the running
					// count comes live from LicenseRegistry.CopiesRunning.
					if (!String.IsNullOrEmpty(global::App.Security.Program.Support.COPIESALLOWED)) {

						report.AppendLine(StringTable.GetString115());
						report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.COPIESALLOWED);
						report.AppendLine();
						report.AppendLine(StringTable.GetString116());
						report.AppendLine(StringTable.GetString85() + global::App.Security.LicenseRegistry.CopiesRunning().ToString());
					}
				}
				report.AppendLine();

				if (!String.IsNullOrEmpty(global::App.Security.Program.Support.COMMENT)) {
					report.AppendLine(StringTable.GetString117());
					report.AppendLine(StringTable.GetString85() + global::App.Security.Program.Support.COMMENT);
					report.AppendLine();
				}
			} catch (Exception ex) {
				report.AppendLine(StringTable.GetString118());
				report.AppendLine(StringTable.GetString85() + ex);
				report.AppendLine();
			} finally {
				AmiDiagAndActivation.Text = report.ToString();
				// Menu state comes from Support alone. menuLic needs a fingerprint, a username and
				// a key, and also needs COPIESALLOWED to be empty or not positive; e.g. "3"
				// disables it, while "0" leaves it to the other tests.
				bool hasFingerprint = !String.IsNullOrEmpty(global::App.Security.Program.Support.ENHFINGERPRINT);
				bool hasUserkey = !String.IsNullOrEmpty(global::App.Security.Program.Support.USERNAME) && !String.IsNullOrEmpty(global::App.Security.Program.Support.USERKEY);
				bool nonFreezeLicense = !String.IsNullOrEmpty(global::App.Security.Program.Support.COPIESALLOWED) && int.Parse(global::App.Security.Program.Support.COPIESALLOWED) > 0;
				menuRequest.Enabled = hasFingerprint;
				menuFix.Enabled = hasFingerprint;
				menuRefresh.Enabled = hasFingerprint;
				menuLic.Enabled = hasFingerprint && hasUserkey && !nonFreezeLicense;
			}
		}
		/// <summary>
		/// FormRequest reads Program.Support when it is built, so it shows the instance from the
		/// latest LoadReport; unlike the other actions, no reload follows it.
		/// </summary>
		private void AmiDiagRequest(Object eventSender, System.EventArgs eventArgs) {
			using (FormRequest f = new FormRequest())
				f.ShowDialog();
		}

		private void AmiDiagRefresh(Object eventSender, System.EventArgs eventArgs) {
			// The key dialog gets this window's handle as owner, and the report is rebuilt
			// afterwards to show any newly entered key.
			global::App.Security.LicenseRegistry.ShowEnterKeyDialog(this.Handle);
			LoadReport();
		}

		private void AmiFixClock(Object eventSender, System.EventArgs eventArgs) {
			using (FormFixClock f = new FormFixClock())
				f.ShowDialog();
			LoadReport();
		}

		private void AmiLicenseProblem(Object eventSender, System.EventArgs eventArgs) {
			using (global::App.Security.FormDetails f = new global::App.Security.FormDetails())
				f.ShowDialog();
			LoadReport();
		}

		private void AmiDiagExit(Object eventSender, System.EventArgs eventArgs) {
			Close();
		}

		/// <summary>
		/// Reachable only through the hidden Debug item, this reads one variable into a buffer and
		/// reports whether the result is shorter than 20 characters.
		/// </summary>
		private void AmiEncodeTest(Object eventSender, System.EventArgs eventArgs) {
			System.Text.StringBuilder s = new System.Text.StringBuilder(500);
			global::App.Security.LicenseRegistry.GetVar(StringTable.GetString119(), s, s.MaxCapacity);
			System.Windows.Forms.MessageBox.Show(StringTable.GetString120() + (s.Length < 20).ToString());
		}

		/// <summary>
		/// Starts the first executable path if it exists, otherwise the second, with the working
		/// directory under the application base directory. The argument is the matching file that
		/// compares greatest with the culture-sensitive string.Compare, so "b.x" beats "a.x" and
		/// "v10" sorts below "v2". An unreadable directory shows a message and returns.
		/// </summary>
		private void AmiLoadDnhFlow(Object eventSender, System.EventArgs eventArgs) {
			System.Diagnostics.ProcessStartInfo info = null;
			try {
				if (System.IO.File.Exists(StringTable.GetString121())) {
					info = new System.Diagnostics.ProcessStartInfo(StringTable.GetString121());
				} else {
					info = new System.Diagnostics.ProcessStartInfo(StringTable.GetString122());
				}

				info.WorkingDirectory = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, StringTable.GetString123());
				String[] files = null;
				try {
					files = System.IO.Directory.GetFiles(info.WorkingDirectory, StringTable.GetString124());
				} catch {
					System.Windows.Forms.MessageBox.Show(info.WorkingDirectory + StringTable.GetString125());
					return;
				}

				String tryLastVersion = StringTable.GetString126();
				for (int i = 0; i < files.Length; i++) {
					if (string.Compare(files[i], tryLastVersion) > 0) {
						tryLastVersion = files[i];
					}
				}

				if (String.IsNullOrEmpty(tryLastVersion)) {
					System.Windows.Forms.MessageBox.Show(info.WorkingDirectory + StringTable.GetString127(), StringTable.GetString1(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					return;
				}
				info.Arguments = tryLastVersion;
				System.Diagnostics.Process.Start(info);

			} catch {
				// Any failure while choosing or starting the process is reported together with the
				// arguments chosen so far.
				System.Windows.Forms.MessageBox.Show(StringTable.GetString128() + info.Arguments + StringTable.GetString129(), StringTable.GetString1(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}

		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		private System.Windows.Forms.MenuStrip MainMenu;
		private System.Windows.Forms.ToolStripMenuItem menuFile;
		private System.Windows.Forms.ToolStripMenuItem menuRequest;
		private System.Windows.Forms.ToolStripMenuItem menuRefresh;
		private System.Windows.Forms.ToolStripMenuItem menuFix;
		private System.Windows.Forms.ToolStripMenuItem menuLic;
		private System.Windows.Forms.ToolStripMenuItem menuExit;
		/// <summary>
		/// This item is never made visible, so its handler can run only if that changes.
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem Debug;
		private System.Windows.Forms.ToolStripMenuItem dnhFlow;
		/// <summary>
		/// Read-only and docked to fill, this box holds the whole report written by LoadReport.
		/// </summary>
		private System.Windows.Forms.RichTextBox AmiDiagAndActivation;
		/// <summary>
		/// Builds the menu, whose File items are the ones LoadReport enables and disables, and
		/// wires each item's Click handler.
		/// </summary>
		private void InitializeComponent() {
			this.MainMenu = new System.Windows.Forms.MenuStrip();
			this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRequest = new System.Windows.Forms.ToolStripMenuItem();
			this.menuRefresh = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFix = new System.Windows.Forms.ToolStripMenuItem();
			this.menuLic = new System.Windows.Forms.ToolStripMenuItem();
			this.dnhFlow = new System.Windows.Forms.ToolStripMenuItem();
			this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
			this.Debug = new System.Windows.Forms.ToolStripMenuItem();
			this.AmiDiagAndActivation = new System.Windows.Forms.RichTextBox();
			this.MainMenu.SuspendLayout();
			this.SuspendLayout();
			//
			//MainMenu
			//
			this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]{
				this.menuFile,
				this.Debug
			});
			this.MainMenu.Location = new System.Drawing.Point(0, 0);
			this.MainMenu.Name = StringTable.GetString130();
			this.MainMenu.Size = new System.Drawing.Size(544, 24);
			this.MainMenu.TabIndex = 0;
			this.MainMenu.Text = StringTable.GetString130();
			//
			//menuFile
			//
			this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]{
				this.menuRequest,
				this.menuRefresh,
				this.menuFix,
				this.menuLic,
				this.dnhFlow,
				this.menuExit
			});
			this.menuFile.Name = StringTable.GetString131();
			this.menuFile.Size = new System.Drawing.Size(37, 20);
			this.menuFile.Text = StringTable.GetString132();
			//
			//menuRequest
			//
			this.menuRequest.Name = StringTable.GetString133();
			this.menuRequest.Size = new System.Drawing.Size(188, 22);
			this.menuRequest.Text = StringTable.GetString134();
			this.menuRequest.Click += new System.EventHandler(this.AmiDiagRequest);
			//
			//menuRefresh
			//
			this.menuRefresh.Name = StringTable.GetString135();
			this.menuRefresh.Size = new System.Drawing.Size(188, 22);
			this.menuRefresh.Text = StringTable.GetString136();
			this.menuRefresh.Click += new System.EventHandler(this.AmiDiagRefresh);
			//
			//menuFix
			//
			this.menuFix.Name = StringTable.GetString137();
			this.menuFix.Size = new System.Drawing.Size(188, 22);
			this.menuFix.Text = StringTable.GetString138();
			this.menuFix.Click += new System.EventHandler(this.AmiFixClock);
			//
			//menuLic
			//
			this.menuLic.Name = StringTable.GetString139();
			this.menuLic.Size = new System.Drawing.Size(188, 22);
			this.menuLic.Text = StringTable.GetString140();
			this.menuLic.Click += new System.EventHandler(this.AmiLicenseProblem);
			//
			//dnhFlow
			//
			this.dnhFlow.Name = StringTable.GetString141();
			this.dnhFlow.Size = new System.Drawing.Size(188, 22);
			this.dnhFlow.Text = StringTable.GetString142();
			this.dnhFlow.Click += new System.EventHandler(this.AmiLoadDnhFlow);
			//
			//menuExit
			//
			this.menuExit.Name = StringTable.GetString143();
			this.menuExit.Size = new System.Drawing.Size(188, 22);
			this.menuExit.Text = StringTable.GetString144();
			this.menuExit.Click += new System.EventHandler(this.AmiDiagExit);
			//
			//Debug
			//
			this.Debug.Name = StringTable.GetString145();
			this.Debug.Size = new System.Drawing.Size(41, 20);
			this.Debug.Text = StringTable.GetString146();
			this.Debug.Visible = false;
			this.Debug.Click += new System.EventHandler(this.AmiEncodeTest);
			//
			//AmiDiagAndActivation
			//
			this.AmiDiagAndActivation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.AmiDiagAndActivation.Font = new System.Drawing.Font(StringTable.GetString147(), 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)0);
            this.AmiDiagAndActivation.Location = new System.Drawing.Point(0, 24);
			this.AmiDiagAndActivation.Name = StringTable.GetString148();
			this.AmiDiagAndActivation.ReadOnly = true;
			this.AmiDiagAndActivation.Size = new System.Drawing.Size(544, 600);
			this.AmiDiagAndActivation.TabIndex = 1;
			this.AmiDiagAndActivation.Text = StringTable.GetString126();
			//
			//FormMain
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(544, 624);
			this.Controls.Add(this.AmiDiagAndActivation);
			this.Controls.Add(this.MainMenu);
			this.KeyPreview = true;
			this.MainMenuStrip = this.MainMenu;
			this.MinimumSize = new System.Drawing.Size(400, 400);
			this.Name = StringTable.GetString149();
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = StringTable.GetString150();
			this.MainMenu.ResumeLayout(false);
			this.MainMenu.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
