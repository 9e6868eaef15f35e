/*
 * Constructs SupportRequest in-process against a fresh installation and checks the values it holds
 * right after construction. Because of that, every change to files or environment variables is
 * followed by a new instance. Environment variables and the licence library's user string are
 * reset in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using App.Security;
using AppText;
using Xunit;

namespace DiagAndLicense.Tests
{
	/// <summary>
	/// The checks that SupportRequest runs on the installation, and what it hands on.
	/// </summary>
	public class SupportRequestTests
	{
		[Fact]
		public void DataFolderScanReportsManagedAssembliesAndUnreadableFiles()
		{
			Installation.UseInProcess();
			byte[] assembly = File.ReadAllBytes(typeof(SupportRequest).Assembly.Location);
			string managed = Path.Combine(Program.DataDirectory, "managed.dll");
			string text = Path.Combine(Program.DataDirectory, "notes.txt");
			string cut = Path.Combine(Program.DataDirectory, "cut.dll");
			// Three files are written: a full managed image copied from the assembly that holds
			// SupportRequest, a text file, and the same image cut to its first 200 bytes so that
			// it ends early.
			File.WriteAllBytes(managed, assembly);
			File.WriteAllText(text, "not an image");
			File.WriteAllBytes(cut, assembly.Take(200).ToArray());

			string issues = new SupportRequest().ISSUES;

			Assert.Contains(managed + " is a .NET assembly.", issues);
			Assert.Contains(cut + ": System.IO.EndOfStreamException", issues);
			// The text file and the library at Program.DllPath must not be mentioned.
			Assert.DoesNotContain(text, issues);
			Assert.DoesNotContain(Program.DllPath, issues);
		}

		[Fact]
		public void EnvironmentFoldersAreReportedWhenUnsetOrMissingAndSharedOnlyWhenMissing()
		{
			string root = Installation.UseInProcess();
			string[] required = { Installation.Const("EnvVarX64Home"), Installation.Const("EnvVarX64Formulas"), Installation.Const("EnvVarReference") };
			string shared = Installation.Const("EnvVarShared");
			try
			{
				// Worked case: with the required variables unset, each one is reported and the
				// shared one is not. With all of them set to root, only a missing shared folder is
				// reported. With shared also set to root, nothing is reported.
				string issues = new SupportRequest().ISSUES;
				foreach (string name in required)
					Assert.Contains(name + " environment variable", issues);
				Assert.DoesNotContain(shared, issues);

				foreach (string name in required)
					Environment.SetEnvironmentVariable(name, root);
				Environment.SetEnvironmentVariable(shared, Path.Combine(root, "missing"));
				SupportRequest request = new SupportRequest();
				// All three variables hold root, so DOTNETFORAB_HOME must come out as root.
				Assert.Equal(root, request.DOTNETFORAB_HOME);
				foreach (string name in required)
					Assert.DoesNotContain(name, request.ISSUES);
				Assert.Contains(shared + " environment variable", request.ISSUES);

				Environment.SetEnvironmentVariable(shared, root);
				Assert.DoesNotContain(shared, new SupportRequest().ISSUES);
			}
			finally
			{
				foreach (string name in required)
					Environment.SetEnvironmentVariable(name, null);
				Environment.SetEnvironmentVariable(shared, null);
			}
		}

		[Fact]
		public void LicenceLibraryGivesTheUserStringAndLowerCaseHardwareValues()
		{
			Installation.UseInProcess();
			LicenseRegistry.SetUserString(0, "someone");
			try
			{
				SupportRequest request = new SupportRequest();

				Assert.Equal("someone", request.ID);
				foreach (string value in new[] { request.CPU, request.BIOS, request.NAME, request.DOS, request.GEO, request.SMART, request.MAC, request.MEM, request.RND })
					Assert.Matches("^[0-9a-f]+$", value);
			}
			finally
			{
				LicenseRegistry.SetUserString(0, "");
			}
		}

		[Fact]
		public void EncryptedRequestHidesEveryPlainField()
		{
			Installation.UseInProcess();
			SupportRequest request = new SupportRequest();

			string encrypted = request.GetEncXML();

			Assert.Contains("<EncryptedData Id=\"ENCRYPTEDSUPPORTREQUEST\"", encrypted);
			// Neither the field name nor the fingerprint value may appear in plain text.
			Assert.DoesNotContain("FINGERPRINT", encrypted);
			Assert.DoesNotContain(request.ENHFINGERPRINT, encrypted);
		}

		[Fact]
		public void FileNameHoldsTheDateThenTheTimeAndTheSuffix()
		{
			// Worked case: a name stamped at 10:00:05 carries 100005 in its second group. The two
			// groups parsed together as one local time must fall within the last minute and not in
			// the future.
			Match name = Regex.Match(LicenseFile.BuildFileName("x"), "^_77_([0-9]{8})_79_([0-9]{6})_81_x\\.xml$");

			Assert.True(name.Success);
			DateTime written = DateTime.ParseExact(name.Groups[1].Value + name.Groups[2].Value, "yyyyMMddHHmmss", null);
			Assert.InRange(DateTime.Now - written, TimeSpan.Zero, TimeSpan.FromMinutes(1));
		}
	}
}
