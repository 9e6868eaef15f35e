/*
 * Copies the build's dl and data folders into a new temporary folder and gives the tests two ways
 * into that copy. Run starts dl.exe as a separate mono process. UseInProcess points Program's
 * static folder fields at the copy, so that calls made from the test process use it, and each
 * UseInProcess call redirects every in-process call that follows. The other helpers read XML
 * results, reach the licence library, and get at private members by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using App.Security;
using AppText;

namespace DiagAndLicense.Tests
{
	/// <summary>
	/// A stand-in installation in a temporary folder, laid out as the build lays out build/, and
	/// the ways into it that the tests share.
	/// </summary>
	static class Installation
	{
		/// <summary>
		/// The parent of the test assembly's folder, so the tests expect to run from a folder that
		/// sits beside dl and data in the build output.
		/// </summary>
		internal static readonly string Build = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));

		/// <summary>The licence stand-in's test-only setter.</summary>
		[DllImport("DotNetHost.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int SetVar(string name, string value);

		internal static string Create()
		{
			string root = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));
			// The report folder and the plug-in host folder under it start empty, so no config
			// file exists until a test writes one.
			Directory.CreateDirectory(Path.Combine(root, StringTable.GetString163(), StringTable.GetString164()));
			foreach (string folder in new[] { "dl", StringTable.GetString162() })
			{
				Directory.CreateDirectory(Path.Combine(root, folder));
				foreach (string file in Directory.GetFiles(Path.Combine(Build, folder)))
					File.Copy(file, Path.Combine(root, folder, Path.GetFileName(file)));
			}
			return root;
		}

		/// <summary>Points Program's folders at a new installation, as Main derives them.</summary>
		internal static string UseInProcess()
		{
			string root = Create();
			Program.BaseDirectory = root;
			Program.DataDirectory = Path.Combine(root, StringTable.GetString162());
			Program.ReportDirectory = Path.Combine(root, StringTable.GetString163());
			Program.PlugInHostDirectory = Path.Combine(Program.ReportDirectory, StringTable.GetString164());
			Program.ConfigFilePath = Program.PlugInHostDirectory + StringTable.GetString165();
			Program.DllPath = Path.Combine(Program.DataDirectory, StringTable.GetString168());
			return root;
		}

		/// <summary>Starts root/dl/dl.exe as a user does and returns what it printed.</summary>
		internal static string Run(string root, params string[] args)
		{
			// The arguments are joined with spaces and are not quoted, so a single string that
			// contains a space reaches dl.exe as two arguments.
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "dl", "dl.exe") + "\" " + string.Join(" ", args));
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.WorkingDirectory = root;
			using (Process process = Process.Start(info))
			{
				// The output is read to the end before waiting, so a child that fills the pipe
				// cannot block both sides. Standard error is not captured.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		internal static string ConfigPath(string root)
		{
			return Path.Combine(root, StringTable.GetString163(), StringTable.GetString164(), Program.ConfigFileName);
		}

		internal static string WriteConfig(string root, string runtime)
		{
			string path = ConfigPath(root);
			File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><startup><supportedRuntime version=\"" + runtime + "\" /></startup></configuration>");
			return path;
		}

		/// <summary>The one request written into the report folder, as a document.</summary>
		internal static XmlDocument Report(string root, string suffix)
		{
			string[] files = Directory.GetFiles(Path.Combine(root, StringTable.GetString163()), "*" + suffix);
			// Finding no file or several files both throw, so this fails when a run wrote nothing
			// or when a second report was written into the same installation.
			if (files.Length != 1)
				throw new InvalidOperationException(files.Length + " reports in " + root);
			XmlDocument document = new XmlDocument();
			document.Load(files[0]);
			return document;
		}

		internal static int Count(string path, string element)
		{
			XmlDocument document = new XmlDocument();
			document.Load(path);
			// Matches the element name at any depth, including elements in a default namespace.
			return document.GetElementsByTagName(element).Count;
		}

		internal static string Field(XmlDocument document, string name)
		{
			// Returns the first child element of that name; a missing field makes this line throw
			// NullReferenceException.
			return document.DocumentElement[name].InnerText;
		}

		internal static string GetVar(string name)
		{
			StringBuilder value = new StringBuilder(100);
			LicenseRegistry.GetVar(name, value, 100);
			return value.ToString();
		}

		/// <summary>A private constant of SupportRequest, so that no test spells the product's names.</summary>
		internal static string Const(string name)
		{
			// Works only on const fields. An unknown name makes GetField return null, and this
			// line then throws.
			return (string)typeof(SupportRequest).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
		}

		internal static T Member<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		internal static void Click(object owner, string handler)
		{
			// Invokes the handler synchronously with a null sender and EventArgs.Empty. Any
			// exception the handler throws comes back wrapped in TargetInvocationException.
			owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
		}
	}
}
