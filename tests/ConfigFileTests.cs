/*
 * Calls PluginCommands' readers and writers in-process on the plug-in host's config file, after
 * UseInProcess has pointed Program.ConfigFilePath at a fresh installation. It then reads the file
 * back as XML to count the records.
 */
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
			// The test relies on the file that WriteConfig writes being the one that
			// Program.ConfigFilePath names.
			Installation.WriteConfig(Installation.UseInProcess(), "v4.0");

			PluginCommands.SetPlugInHostBindingSettings("1.0.0.0");
			PluginCommands.SetUtilsBindingSettings("3.0.0.0");
			PluginCommands.SetPlugInHostBindingSettings("2.0.0.0");

			Assert.Equal("2.0.0.0", PluginCommands.GetPlugInHostBindingSettings());
			Assert.Equal("3.0.0.0", PluginCommands.GetUtilsBindingSettings());
			Assert.Equal("v4.0", PluginCommands.GetPlugInHostFrameworkSetting());
			Assert.Equal(2, Installation.Count(Program.ConfigFilePath, "dependentAssembly"));
		}

		[Fact]
		public void NamespacedRecordIsReadAndUpdatedInPlace()
		{
			Installation.UseInProcess();
			// The record sits in the assembly-binding XML namespace, and the reader must still
			// find it. Count finds it too, because it matches on the element name.
			File.WriteAllText(Program.ConfigFilePath, "<configuration><runtime><assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\"><dependentAssembly>" +
				"<assemblyIdentity name=\"" + StringTable.GetString10() + "\" /><bindingRedirect oldVersion=\"0.0.0.0-1.0.0.0\" newVersion=\"1.0.0.0\" />" +
				"</dependentAssembly></assemblyBinding></runtime></configuration>");
			Assert.Equal("1.0.0.0", PluginCommands.GetPlugInHostBindingSettings());

			PluginCommands.SetPlugInHostBindingSettings("4.0.0.0");

			Assert.Equal("4.0.0.0", PluginCommands.GetPlugInHostBindingSettings());
			Assert.Equal(1, Installation.Count(Program.ConfigFilePath, "dependentAssembly"));
		}

		[Fact]
		public void RecordWhoseRangeDoesNotEndInItsVersionIsAMismatch()
		{
			Installation.WriteConfig(Installation.UseInProcess(), "v4.0");
			PluginCommands.SetPlugInHostBindingSettings("1.0.0.0");
			File.WriteAllText(Program.ConfigFilePath, File.ReadAllText(Program.ConfigFilePath).Replace("0.0.0.0-1.0.0.0", "0.0.0.0-9.0.0.0"));

			Assert.Equal("_19_", PluginCommands.GetPlugInHostBindingSettings());
			Assert.StartsWith("_9_", PluginCommands.GetUtilsBindingSettings());
		}

		[Fact]
		public void MissingFileIsReportedByReadersSkippedByTheRuntimeWriterAndThrownByTheBindingWriter()
		{
			Installation.UseInProcess();

			Assert.Equal("_8_", PluginCommands.GetPlugInHostFrameworkSetting());
			Assert.Equal("_8_", PluginCommands.GetPlugInHostBindingSettings());
			// The runtime writer returns quietly when the file is missing, so the file is still
			// absent when the binding writer is called.
			PluginCommands.SetPlugInHostFrameworkSetting("v4.0");
			Assert.False(File.Exists(Program.ConfigFilePath));
			Assert.Throws<FileNotFoundException>(() => PluginCommands.SetUtilsBindingSettings("1.0.0.0"));
		}
	}
}
