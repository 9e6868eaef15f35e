using System.CodeDom.Compiler;

namespace App.Security
{
	[GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		#region "SINGLETON"
		/// <summary>
		///   Singleton instance.
		///  </summary>
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
        public static Settings Instance() {
			return defaultInstance;
		}
		#endregion
	}
}
