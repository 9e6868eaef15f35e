/*
 * Builds the forms in-process against an installation set up by UseInProcess and reads their
 * private controls with Installation.Member. FormMain builds its report and sets its menu items
 * when it is constructed, so each test sets licence values and environment variables before it
 * makes a form. Licence values go through the library's setter and are cleared or restored in
 * finally blocks, because they stay set for every later test in the process.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Security;
using AppText;
using Xunit;

namespace DiagAndLicense.Tests
{
	/// <summary>
	/// The report window and its dialogs, in-process under Xvfb. Handlers that show a message box
	/// are not clicked: what they call is checked instead.
	/// </summary>
	public class ReportWindowTests
	{
		/// <summary>
		/// The order matches SetLicence's positional values. Entries that are not given are set to
		/// empty, so SetLicence() clears all five.
		/// </summary>
		static readonly string[] LicenceVariables = { "USERNAME", "USERKEY", "DAYSLEFT", "EXTRAINFO", "COPIESALLOWED" };

		static string Report(FormMain form)
		{
			return Installation.Member<RichTextBox>(form, "AmiDiagAndActivation").Text;
		}

		static bool Enabled(Form form, string item)
		{
			return Installation.Member<ToolStripItem>(form, item).Enabled;
		}

		static void SetLicence(params string[] values)
		{
			for (int i = 0; i < LicenceVariables.Length; i++)
				Installation.SetVar(LicenceVariables[i], i < values.Length ? values[i] : "");
		}

		[Fact]
		public void ReportShowsTheInstallationAndEnablesItemsByFingerprint()
		{
			string root = Installation.UseInProcess();
			Environment.SetEnvironmentVariable(Installation.Const("EnvVarReference"), root);
			try
			{
				using (FormMain form = new FormMain())
				{
					string report = Report(form);
					Assert.Contains("_84_" + Environment.NewLine + "_85_1_86_", report);
					Assert.Contains("_87_" + Environment.NewLine + "_85_" + root, report);
					Assert.Contains("_100_" + root, report);
					Assert.Contains("_105_" + Program.Support.ENHFINGERPRINT, report);
					Assert.Contains("_106_" + Program.Support.FINGERPRINT, report);
					// A present fingerprint enables the request, fix and refresh items. The
					// licence item stays off because no licence is set.
					Assert.True(Enabled(form, "menuRequest") && Enabled(form, "menuFix") && Enabled(form, "menuRefresh"));
					Assert.False(Enabled(form, "menuLic"));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable(Installation.Const("EnvVarReference"), null);
			}
		}

		[Fact]
		public void ReportShowsTheLicenceAndItsDates()
		{
			Installation.UseInProcess();
			// The values are positional: user name, key, days left, and an eight-digit yyyyMMdd
			// day. The report must show that day and the same day two years later.
			SetLicence("Jane", "K-1", "12", "20150317");
			try
			{
				using (FormMain form = new FormMain())
				{
					string report = Report(form);
					Assert.Contains("_107_" + Environment.NewLine + "_85_Jane", report);
					Assert.Contains("_102_" + Environment.NewLine + "_85_K-1", report);
					Assert.Contains("_110_" + Environment.NewLine + "_85_12", report);
					Assert.Contains("_85_" + new DateTime(2015, 3, 17).ToLongDateString() + "_113_" + new DateTime(2017, 3, 17).ToLongDateString() + "_75_", report);
					Assert.DoesNotContain("_115_", report);
					Assert.True(Enabled(form, "menuLic"));
				}

				// A month of 13 produces ArgumentOutOfRangeException, and the report shows its
				// type name. An empty days-left value shows _111_, and the licence item is off.
				SetLicence("Jane", "K-1", "", "20151345", "3");
				using (FormMain form = new FormMain())
				{
					string report = Report(form);
					Assert.Contains("_110_" + Environment.NewLine + "_111_", report);
					Assert.Contains("_118_" + Environment.NewLine + "_85_System.ArgumentOutOfRangeException", report);
					Assert.DoesNotContain("_115_", report);
					Assert.False(Enabled(form, "menuLic"));
				}

				// With no day given and copies allowed set to 3, the _115_ section shows 3 and the
				// _116_ section shows 1.
				SetLicence("Jane", "K-1", "", "", "3");
				using (FormMain form = new FormMain())
				{
					Assert.Contains("_114_" + Environment.NewLine + Environment.NewLine + "_115_" + Environment.NewLine + "_85_3" + Environment.NewLine + Environment.NewLine + "_116_" + Environment.NewLine + "_85_1", Report(form));
				}
			}
			finally
			{
				SetLicence();
			}
		}

		[Fact]
		public void ReportWithoutFingerprintDisablesTheItems()
		{
			Installation.UseInProcess();
			// The fingerprint is saved first and restored in finally, because the blank value
			// would otherwise stay set for later tests.
			string fingerprint = Installation.GetVar(LicenseRegistry.EnhancedFingerprint);
			Installation.SetVar(LicenseRegistry.EnhancedFingerprint, "");
			try
			{
				using (FormMain form = new FormMain())
				{
					Assert.Contains("_102_" + Environment.NewLine + "_103_", Report(form));
					Assert.DoesNotContain("_104_", Report(form));
					Assert.False(Enabled(form, "menuRequest") || Enabled(form, "menuLic"));
					// The constructor enables these two again for every edition but Free.
					Assert.True(Enabled(form, "menuFix") && Enabled(form, "menuRefresh"));
				}
			}
			finally
			{
				Installation.SetVar(LicenseRegistry.EnhancedFingerprint, fingerprint);
			}
		}

		[Fact]
		public void RequestDialogShowsTheRequestThatSaveWrites()
		{
			Installation.UseInProcess();
			// FormMain is built before the dialog, and the dialog must then show Program.Support's
			// XML unchanged.
			using (FormMain main = new FormMain())
			using (FormRequest form = new FormRequest())
			{
				string shown = Installation.Member<TextBox>(form, "DiagRequestTextBox").Text;
				Assert.Equal(Program.Support.GetXML(), shown);

				string name = LicenseFile.BuildFileName(StringTable.GetString152());
				LicenseFile.SaveXmlTo(name);

				Assert.Equal(shown, File.ReadAllText(Path.Combine(Program.ReportDirectory, name)));
			}
		}

		[Fact]
		public void KeyItemAsksTheLibraryAndRebuildsTheReport()
		{
			Installation.UseInProcess();
			try
			{
				using (FormMain form = new FormMain())
				{
					// The licence is set after the form is built, so only the refresh handler can
					// bring the new user name into the report.
					SetLicence("Entered");

					Installation.Click(form, "AmiDiagRefresh");

					Assert.Contains("_85_Entered", Report(form));
				}
			}
			finally
			{
				SetLicence();
			}
		}

		[Fact]
		public void FixClockIsOfferedOnlyWithText()
		{
			using (FormFixClock form = new FormFixClock())
			{
				TextBox text = Installation.Member<TextBox>(form, "txtString");
				Button ok = Installation.Member<Button>(form, "btnOK");
				Assert.False(ok.Enabled);
				// The OK button follows the text box: any text enables it, and emptying the box
				// disables it again.
				text.Text = "2026-12-14 10:00";
				Assert.True(ok.Enabled);
				text.Text = "";
				Assert.False(ok.Enabled);
			}
		}

		[Fact]
		public void RevocationWithoutKeyIsRestrictedAndWithAUserKeyExpiresIt()
		{
			string root = Installation.UseInProcess();
			Environment.CurrentDirectory = root;
			Program.Support = new SupportRequest();
			string message;

			// Without a USERKEY the result is Restricted with the message _74_0_75_. With a key
			// the result is Default, REVOCATIONKEY becomes _71_, and the message wraps the path of
			// the written file.
			Assert.Equal(AccessLevel.Restricted, LicenseFile.WriteRevocation(out message));
			Assert.Equal("_74_0_75_", message);

			Program.Support.USERKEY = "K-1";
			Assert.Equal(AccessLevel.Default, LicenseFile.WriteRevocation(out message));
			Assert.Equal("_71_", Program.Support.REVOCATIONKEY);
			// Strips the tokens: for _72_/tmp/a.xml_73_ the substring starts after _72_ and drops
			// the length of both tokens, which leaves /tmp/a.xml.
			string file = message.Substring("_72_".Length, message.Length - "_72__73_".Length);
			Assert.Contains("<REVOCATIONKEY>_71_</REVOCATIONKEY>", File.ReadAllText(file));
		}

		[Fact]
		public void NewestFileItemHandsTheLastFileToTheProgram()
		{
			string bin = Installation.UseInProcess();
			string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.GetString123());
			string handed = Path.Combine(bin, "handed");
			string program = Path.Combine(bin, StringTable.GetString122());
			// A shell script with the name of the program the handler starts. It is found first
			// through PATH and writes its first argument to the handed file.
			File.WriteAllText(program, "#!/bin/sh\necho \"$1\" > " + handed + "\n");
			System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			Directory.CreateDirectory(folder);
			// v2 is written last, yet v3 is expected, so the handler does not pick the most
			// recently written file.
			foreach (string name in new[] { "v1", "v3", "v2" })
				File.WriteAllText(Path.Combine(folder, name), name);
			Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
			try
			{
				using (FormMain form = new FormMain())
					Assert.True(Task.Run(() => Installation.Click(form, "AmiLoadDnhFlow")).Wait(30000));
				// The program runs on its own, so this polls up to 100 times at 100 ms each, ten
				// seconds in all, for its output.
				for (int i = 0; i < 100 && !File.Exists(handed); i++)
					Thread.Sleep(100);
				Assert.Equal(Path.Combine(folder, "v3"), File.ReadAllText(handed).Trim());
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void LicenseKeyDialogIsOfferedOnlyWithBothFields()
		{
			using (FormLicenseKey form = new FormLicenseKey())
			{
				Button accept = Installation.Member<Button>(form, "btnAccept");
				Installation.Member<TextBox>(form, "txtUserName").Text = "Jane";
				// Accept needs both fields to be non-empty; a name alone or a key alone leaves it
				// disabled.
				Assert.False(accept.Enabled);
				Installation.Member<TextBox>(form, "txtKey").Text = "K-1";
				Assert.True(accept.Enabled);
				Installation.Member<TextBox>(form, "txtUserName").Text = "";
				Assert.False(accept.Enabled);
			}
		}
	}
}
