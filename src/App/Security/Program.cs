/*
 * Main fills the static path fields from the executable's location and the process bitness, then
 * dispatches on the command line. A single recognised argument runs one console action and then
 * exits: saving a request XML, installing a key, writing a revocation, or changing a plug-in host
 * setting. No argument starts the diagnostic form, and anything else prints a message. The forms
 * read these fields and Program.Support, so Main must set them before any form is built.
 */
using System;
using System.Diagnostics;
using System.IO;
using AppText;

namespace App.Security
{
	internal static class Program
	{
		internal const string ConfigFileName = "AmiBroker.PlugInHost.dll.config";
		internal const string SupportEmail = "support@vendor.example";
		internal const string SupportUrl = "http://www.vendor.example/";
		/// <summary>
		/// Under a debugger this comes from the string table; otherwise it is the parent of the
		/// application's base directory.
		/// </summary>
		internal static string BaseDirectory;
		internal static string DataDirectory;
		internal static string ReportDirectory;
		internal static string PlugInHostDirectory;
		internal static string ConfigFilePath;
		internal static string DllFileName;
		internal static string DllPath;
		internal static string PlatformSuffix;

		internal static DiagAndLicense.SupportRequest Support;
		[STAThread()]
		internal static void Main(string[] args)
		{
			if (Debugger.IsAttached) {
				// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the choice
				// follows process bitness; PlatformSuffix and DllFileName use the same test.
				BaseDirectory = (IntPtr.Size == 4) ? StringTable.GetString161() : StringTable.GetString160();
			} else {
				BaseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
	            // The AppDomain base directory ends with a separator, so dropping one character
	            // and cutting at the last separator gives the parent folder, e.g. "C:\A\Bin\"
	            // becomes "C:\A\Bin" and then "C:\A".
	            BaseDirectory = BaseDirectory.Substring(0, BaseDirectory.Length - 1);
	            BaseDirectory = BaseDirectory.Substring(0, BaseDirectory.LastIndexOf(Path.DirectorySeparatorChar) );
	        }       
            DataDirectory = Path.Combine(BaseDirectory, StringTable.GetString162());

			ReportDirectory = Path.Combine(BaseDirectory, StringTable.GetString163());
			PlugInHostDirectory = Path.Combine(ReportDirectory, StringTable.GetString164());
			// This is plain concatenation, not Path.Combine, so the appended text must supply any
			// separator itself.
			ConfigFilePath = PlugInHostDirectory + StringTable.GetString165();
			
	        PlatformSuffix=(IntPtr.Size == 4) ? StringTable.GetString167() : StringTable.GetString166();
	        DllFileName=(IntPtr.Size == 4) ? StringTable.GetString169() : StringTable.GetString168();
	        DllPath=Path.Combine(DataDirectory, DllFileName);
			// The argument is lowered before comparison, so the table value only matches if
			// written in lowercase.
			if (args.GetLength(0) == 1 && args[0].ToLower() == StringTable.GetString170()) {
				// args.Length == 0 is always false inside these one-argument branches, and only the
				// no-argument branch passes true.
				LicenseRegistry.ExitWithMessage(DllPath, args.Length == 0);
				// Support is created here because no form runs in this branch to create it.
				Support = new DiagAndLicense.SupportRequest();
				LicenseFile.SaveXmlTo(LicenseFile.BuildFileName(StringTable.GetString171()));
				System.Windows.Forms.Application.Exit();
			} else if (args.GetLength(0) == 1 && args[0].ToLower() == StringTable.GetString172()) {
				LicenseRegistry.ExitWithMessage(DllPath, args.Length == 0);
				Support = new DiagAndLicense.SupportRequest();
				LicenseFile.SaveXmlTo(LicenseFile.BuildFileName(StringTable.GetString152()));
				System.Windows.Forms.Application.Exit();
			} else if (args.GetLength(0) == 1 && args[0].ToLower().StartsWith(StringTable.GetString173())) {
				LicenseRegistry.ExitWithMessage(DllPath, args.Length == 0);
				// Any exception from parsing or installing is swallowed so the branch still
				// reaches Application.Exit.
				try {
					// Text after the first occurrence of the separator string is split on ':' and
					// must give exactly two parts; "a:b" passes, while "a:b:c" prints the usage
					// line. If the separator is absent, IndexOf returns -1 and the whole argument
					// is used.
					string[] parts = args[0].Substring(args[0].IndexOf(StringTable.GetString174()) + 1).Split(':');
					if (parts.GetLongLength(0) != 2) {
						Console.WriteLine(StringTable.GetString175() + args[0]);
					} else {
						// A positive, zero and negative result each print a different line, and
						// only a negative code is echoed.
						int result = LicenseRegistry.InstallKey(parts[0], parts[1]);
                        
						if (result > 0) {
							Console.WriteLine(StringTable.GetString176());
						} else if (result == 0) {
							Console.WriteLine(StringTable.GetString177());
						} else {
							Console.WriteLine(StringTable.GetString178() + result + StringTable.GetString129());
						}
					}
				} catch {
				}
				System.Windows.Forms.Application.Exit();
			} else if (args.GetLength(0) == 1 && args[0].ToLower() == StringTable.GetString179()) {
				LicenseRegistry.ExitWithMessage(DllPath, args.Length == 0);
				Support = new DiagAndLicense.SupportRequest();
				string key;

				// WriteRevocation hands back its key through the out parameter, which is printed
				// to the console.
				LicenseFile.WriteRevocation(out key);
				 
				Console.WriteLine(key);
				System.Windows.Forms.Application.Exit();
			} else if (args.GetLength(0) == 1 && args[0].ToLower().StartsWith(StringTable.GetString180())) {
				// The setting branches neither call ExitWithMessage nor create Support; they pass
				// on only the text after the separator.
				PluginCommands.SetPlugInHostFrameworkSetting(args[0].Substring(args[0].IndexOf(StringTable.GetString174()) + 1));
				System.Windows.Forms.Application.Exit();
			} else if (args.GetLength(0) == 1 && args[0].ToLower().StartsWith(StringTable.GetString181())) {
				PluginCommands.SetPlugInHostBindingSettings(args[0].Substring(args[0].IndexOf(StringTable.GetString174()) + 1));
				System.Windows.Forms.Application.Exit();
			} else if (args.GetLength(0) == 1 && args[0].ToLower().StartsWith(StringTable.GetString182())) {
				PluginCommands.SetUtilsBindingSettings(args[0].Substring(args[0].IndexOf(StringTable.GetString174()) + 1));
				System.Windows.Forms.Application.Exit();
			} else if (args.GetLength(0) == 0) {
				//Main normal case.
				System.Windows.Forms.Application.EnableVisualStyles();
				// Visual styles and text rendering are set before any window exists, as WinForms
				// requires; Support is created later by FormMain's LoadReport.
				System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
				LicenseRegistry.ExitWithMessage(DllPath, args.Length == 0);
				System.Windows.Forms.Application.Run(new DiagAndLicense.FormMain());
			} else {
				//Main something unknown
				Console.WriteLine(StringTable.GetString183());
				System.Windows.Forms.Application.Exit();
			}
		}
	}
}
