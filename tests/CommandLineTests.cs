/*
 * Starts dl.exe as its own process with one switch per test and checks either what it printed or
 * the XML request it left in the report folder, read back with Installation.Report and Field.
 * Every test makes its own installation with Installation.Create, so runs never see each other's
 * files. The child process inherits any environment variables set for a run, and each test clears
 * them in a finally block because they would otherwise stay set for later tests in this process.
 */
using System;
using System.IO;
using System.Xml;
using App.Security;
using AppText;
using Xunit;

namespace DiagAndLicense.Tests
{
	/// <summary>
	/// Each switch, typed as a user types it: mono dl.exe SWITCH in a stand-in installation.
	/// </summary>
	public class CommandLineTests
	{
		[Fact]
		public void ReportSwitchWritesTheRequestWithThisMachinesFingerprint()
		{
			string root = Installation.Create();

			Installation.Run(root, "_170_");

			XmlDocument report = Installation.Report(root, "_171_.xml");
			// The child process and this test process must both read the same fingerprint from the
			// licence library.
			Assert.Equal(Installation.GetVar(LicenseRegistry.Fingerprint), Installation.Field(report, "FINGERPRINT"));
			// Create copies only the dl and data folders, so the product files named by these
			// constants are absent and each one must be listed as not found.
			Assert.Contains(Installation.Const("AmiBrokerFileName") + " file not found", Installation.Field(report, "ISSUES"));
			Assert.Contains(Installation.Const("UtilsFileName") + " (assemblies) file not found", Installation.Field(report, "ISSUES"));
		}

		[Fact]
		public void ReportListsTheRuntimesThatTheRegistryHoldsAndChecksTheConfiguredOne()
		{
			string root = Installation.Create();
			Installation.WriteConfig(root, "v4.0");
			// Each registry key is a folder that holds a values.xml file, and MONO_REGISTRY_PATH
			// below points the child process at this tree.
			string ndp = Path.Combine(root, "registry", "LocalMachine", "software", "microsoft", "net framework setup", "ndp");
			RegistryKey(Path.Combine(ndp, "v3.5"), "<value name=\"Version\" type=\"string\">3.5</value><value name=\"Install\" type=\"int\">1</value><value name=\"SP\" type=\"int\">1</value>");
			RegistryKey(Path.Combine(ndp, "v4", "client"), "<value name=\"Install\" type=\"int\">1</value><value name=\"Version\" type=\"string\">4.8</value>");
			RegistryKey(Path.Combine(ndp, "v4.0", "full"), "<value name=\"Install\" type=\"int\">0</value>");
			RegistryKey(Path.Combine(ndp, "cdf"), "<value name=\"Install\" type=\"int\">1</value>");
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
			try
			{
				Installation.Run(root, "_170_");
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
			}

			XmlDocument report = Installation.Report(root, "_171_.xml");
			// Expected: v3.5 with SP 1 shows as SP1, and v4\client shows its Version in brackets.
			// v4.0 is listed even though its full subkey has Install 0. cdf must not be listed
			// even though its Install is 1.
			foreach (string runtime in new[] { "v3.5 SP1; ", "v4 client (4.8); ", "v4.0; " })
				Assert.Contains(runtime, Installation.Field(report, "NETFX"));
			Assert.DoesNotContain("cdf", Installation.Field(report, "NETFX"));
			Assert.DoesNotContain(".NET Framework versions", Installation.Field(report, "ISSUES"));
			// The configured v4.0 must still be reported as not installed, which is the case set
			// up by Install 0 under v4.0\full.
			Assert.Contains("The configured .NET framework (v4.0) is not installed!", Installation.Field(report, "ISSUES"));
		}

		/// <summary>
		/// Creates the key folder and any missing parents, then wraps the values in a values root
		/// element.
		/// </summary>
		static void RegistryKey(string folder, string values)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "values.xml"), "<values>" + values + "</values>");
		}

		[Fact]
		public void MissingLicenceLibraryIsNamedWithItsFullPath()
		{
			string root = Installation.Create();
			string library = Path.Combine(root, StringTable.GetString162(), StringTable.GetString168());
			File.Delete(library);

			// With the library named by GetString168 deleted, the output must begin with _0_
			// followed by the library's full path on its own line.
			Assert.StartsWith("_0_" + library + Environment.NewLine, Installation.Run(root, "_170_"));

			// Without the data folder the request is still written, and it names the missing library.
			string broken = Installation.Create();
			Directory.Delete(Path.Combine(broken, StringTable.GetString162()), true);
			Installation.Run(broken, "_170_");
			Assert.Contains(Installation.Const("DotNetHostFileNamex86") + " file not found", Installation.Field(Installation.Report(broken, "_171_.xml"), "ISSUES"));
		}

		[Fact]
		public void SecondReportSwitchUsesItsOwnName()
		{
			string root = Installation.Create();

			Installation.Run(root, "_172_");

			// _172_ writes under its own suffix, _152_.xml, and the ENHFINGERPRINT field in that
			// file must not be empty.
			Assert.NotEmpty(Installation.Field(Installation.Report(root, "_152_.xml"), "ENHFINGERPRINT"));
		}

		[Fact]
		public void KeySwitchNeedsExactlyTwoPartsAndReportsTheRefusal()
		{
			string root = Installation.Create();

			// Worked case: name:key gives two parts and prints _177_. a:b:c gives three parts, so
			// the program prints the refusal _175_ followed by the whole argument as typed.
			Assert.Equal("_177_" + Environment.NewLine, Installation.Run(root, "_173_:name:key"));
			Assert.Equal("_175__173_:a:b:c" + Environment.NewLine, Installation.Run(root, "_173_:a:b:c"));
		}

		[Fact]
		public void RevocationSwitchPrintsTheLibrarysCode()
		{
			Assert.Equal("_74_0_75_" + Environment.NewLine, Installation.Run(Installation.Create(), "_179_"));
		}

		[Fact]
		public void RuntimeSwitchSetsTheVersionAndAddsTheLegacyPolicyOnce()
		{
			string root = Installation.Create();
			Assert.Equal("", Installation.Run(root, "_180_:v2.0.50727"));
			Assert.False(File.Exists(Installation.ConfigPath(root)));
			string path = Installation.WriteConfig(root, "v4.0");

			// Running the switch twice checks that the policy attribute is added only once:
			// startup must end with exactly one attribute.
			Installation.Run(root, "_180_:v2.0.50727");
			Installation.Run(root, "_180_:v2.0.50727");

			XmlDocument config = new XmlDocument();
			config.Load(path);
			XmlElement startup = (XmlElement)config.SelectSingleNode("configuration/startup");
			Assert.Equal("v2.0.50727", startup["supportedRuntime"].GetAttribute("version"));
			Assert.Equal(1, startup.Attributes.Count);
			Assert.Equal("true", startup.GetAttribute("useLegacyV2RuntimeActivationPolicy"));
		}

		[Fact]
		public void BindingSwitchesWriteTheRecordsThatTheReportReads()
		{
			string root = Installation.Create();
			Installation.WriteConfig(root, "v4.0");

			Installation.Run(root, "_181_:1.2.3.4");
			Installation.Run(root, "_182_:5.6.7.8");
			Installation.Run(root, "_170_");

			XmlDocument report = Installation.Report(root, "_171_.xml");
			Assert.Equal("v4.0", Installation.Field(report, "RUNTIMEVERSION"));
			Assert.Equal("1.2.3.4", Installation.Field(report, "PLHBINDING"));
			Assert.Equal("5.6.7.8", Installation.Field(report, "UTILSBINDING"));
		}

		[Fact]
		public void AnyOtherArgumentsAreRefused()
		{
			string root = Installation.Create();

			// _171_ is a report suffix and not an accepted switch. Two switches in one run are
			// refused as well, because Run splits the joined string at the space into two
			// arguments.
			Assert.Equal("_183_" + Environment.NewLine, Installation.Run(root, "_171_"));
			Assert.Equal("_183_" + Environment.NewLine, Installation.Run(root, "_170_ _172_"));
		}
	}
}
