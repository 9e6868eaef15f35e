using System.IO;
using App.Security;
using AppText;
using Xunit;

namespace DiagAndLicense.Tests
{
	/// <summary>
	/// The rules of the reader and writer of the plug-in host's .config.
	/// </summary>
	public class ConfigFileTests
	{
		[Fact]
		public void WriterCreatesEachRecordOnceAndUpdatesIt()
		{
			Installation.WriteConfig(Installation.UseInProcess(), "v4.0");

			PluginCommands.SetServerValue("1.0.0.0");
			PluginCommands.SetUserValue("3.0.0.0");
			PluginCommands.SetServerValue("2.0.0.0");

			Assert.Equal("2.0.0.0", PluginCommands.GetServerValue());
			Assert.Equal("3.0.0.0", PluginCommands.GetUserValue());
			Assert.Equal("v4.0", PluginCommands.GetConfigValue());
			Assert.Equal(2, Installation.Count(Program.ConfigFilePath, "dependentAssembly"));
		}

		[Fact]
		public void NamespacedRecordIsReadAndUpdatedInPlace()
		{
			Installation.UseInProcess();
			File.WriteAllText(Program.ConfigFilePath, "<configuration><runtime><assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\"><dependentAssembly>" +
				"<assemblyIdentity name=\"" + StringTable.GetString10() + "\" /><bindingRedirect oldVersion=\"0.0.0.0-1.0.0.0\" newVersion=\"1.0.0.0\" />" +
				"</dependentAssembly></assemblyBinding></runtime></configuration>");
			Assert.Equal("1.0.0.0", PluginCommands.GetServerValue());

			PluginCommands.SetServerValue("4.0.0.0");

			Assert.Equal("4.0.0.0", PluginCommands.GetServerValue());
			Assert.Equal(1, Installation.Count(Program.ConfigFilePath, "dependentAssembly"));
		}

		[Fact]
		public void RecordWhoseRangeDoesNotEndInItsVersionIsAMismatch()
		{
			Installation.WriteConfig(Installation.UseInProcess(), "v4.0");
			PluginCommands.SetServerValue("1.0.0.0");
			File.WriteAllText(Program.ConfigFilePath, File.ReadAllText(Program.ConfigFilePath).Replace("0.0.0.0-1.0.0.0", "0.0.0.0-9.0.0.0"));

			Assert.Equal("_19_", PluginCommands.GetServerValue());
			Assert.StartsWith("_9_", PluginCommands.GetUserValue());
		}

		[Fact]
		public void MissingFileIsReportedByReadersSkippedByTheRuntimeWriterAndThrownByTheBindingWriter()
		{
			Installation.UseInProcess();

			Assert.Equal("_8_", PluginCommands.GetConfigValue());
			Assert.Equal("_8_", PluginCommands.GetServerValue());
			PluginCommands.SetConfigValue("v4.0");
			Assert.False(File.Exists(Program.ConfigFilePath));
			Assert.Throws<FileNotFoundException>(() => PluginCommands.SetUserValue("1.0.0.0"));
		}
	}
}
