/*
 * Binds the native licensing library's entry points and edits the application's XML config file.
 * LicenseRegistry holds string constants naming library variables, P/Invoke declarations and a
 * check that a DLL can be loaded. PluginCommands loads Program.ConfigFilePath into a fresh
 * XmlDocument on each call, reads or changes values found by XPath and saves the whole document
 * back. The reading methods return error text instead of throwing, while the writing methods let
 * exceptions escape. No document or node is kept between calls, so each call sees the file as the
 * last save left it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AppText;

namespace App.Security {

    /// <summary>
    /// Variable names and entry points of the native licensing library.
    /// </summary>
    internal static class LicenseRegistry
    {
        /// <summary>
        /// Only the string values cross to the native side, so a constant can be renamed but its
        /// value must stay exactly as written.
        /// </summary>
        internal const string AltUserName = "ALTUSERNAME";
        internal const string CopiesAllowed = "COPIESALLOWED";
        internal const string DaysInstalled = "DAYSINSTALLED";
        internal const string DaysInstalledBits = "DAYSINSTALLEDBITx";
        internal const string ExtraInfo = "EXTRAINFO";
        internal const string ExtraInfoBits = "EXTRAINFOBITS";
        internal const string KeyString = "KEYSTRING";
        internal const string KeyCreated = "KEYCREATED";
        internal const string UserKey = "USERKEY";
        internal const string ServerKey = "SERVERKEY";
        internal const string ServerAddress = "SERVERADDRESS";
        internal const string StolenKey = "STOLENKEY";
        internal const string TotalUses = "TOTALUSES";
        internal const string TotalUsesAllKeys = "TOTALUSESALLKEYS";
        internal const string UninstallCode = "UNINSTALLCODE";
        internal const string UserName = "USERNAME";
        internal const string DaysLeft = "DAYSLEFT";
        internal const string Expired = "EXPIRED";
        internal const string ExpireDate = "EXPIREDATE";
        internal const string ExpireVersion = "EXPIREVER";
        internal const string TimeLeftNow = "TIMELEFTNOW";
        internal const string TimeLeftTotal = "TIMELEFTTOTAL";
        internal const string UsesLeft = "USESLEFT";
        internal const string UsesLeftAfter = "USESLEFTAFTER";
        internal const string ClockBack = "CLOCKBACK";
        internal const string ClockForward = "CLOCKFORWARD";
        internal const string ClockWhy = "CLOCKWHY";
        internal const string EnhancedFingerprint = "ENHFINGERPRINT";
        internal const string Fingerprint = "FINGERPRINT";
        internal const string CommandLine = "COMMANDLINE";
        internal const string ControlPid = "CONTROLPID";
        internal const string DateLastRun = "DATELASTRUN";
        internal const string DrTagged = "DR_TAGGED";
        internal const string Emulator = "EMULATOR";
        internal const string FirstRun = "FIRSTRUN";
        internal const string InvalidKey = "INVALIDKEY";
        internal const string LoadingWindow = "LOADINGWINDOW";
        internal const string ProtectedFile = "PROTECTEDFILE";
        internal const string ProtectedFilePath = "PROTECTEDFILEPATH";
        internal const string VersionNumber = "VERSIONNUMBER";
        internal const string WebsiteUrl = "WEBSITEURL";

        /// <summary>
        /// LoadLibrary returns IntPtr.Zero when the DLL cannot be found or loaded; within this
        /// class only ExitWithMessage calls it.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibrary(string funcPtrDll);

        /// <summary>
        /// Every native import uses Cdecl and CharSet.Ansi, so strings are passed as ANSI character
        /// pointers; the calling convention must match the library's exports or the stack is
        /// unbalanced on return.
        /// </summary>
        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "InstallKey")]
        internal static extern int InstallKey(string key, string UserName);

        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "UnInstallKey")]
        internal static extern int UnInstallKey();

        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FixClock")]
        internal static extern int FixClock(string DateTimeString);

        /// <summary>
        /// The caller owns the StringBuilder, and its capacity must be at least
        /// sizeOfStringBuilder, because the library may write up to that many characters into it.
        /// </summary>
        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetVar")]
        internal static extern int GetVar(string varname, StringBuilder varValue, int sizeOfStringBuilder);

        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RawFingerprintInfo")]
        internal static extern int RawFingerprintInfo(int ConnectionNum);

        /// <summary>
        /// Items of the raw hardware fingerprint, in the library's order.
        /// </summary>
        internal enum HardwareKey { CPU, BIOSs, NAME, DOSs, GEO, SMART, MAC, MEM, RND }

        /// <summary>
        /// This binds the same native entry point as RawFingerprintInfo. The enum is marshalled as
        /// its int value, so CPU is 0, BIOSs 1 and RND 8, and reordering the enum changes which
        /// item is requested.
        /// </summary>
        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RawFingerprintInfo")]
        internal static extern int GetHardwareInformation(HardwareKey item);

        /// <summary>
        /// Reads into a caller-supplied buffer in the same way as GetVar; whichString selects the
        /// slot, and FormLicenseKey writes slot 0 through SetUserString.
        /// </summary>
        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetUserString")]
        internal static extern int GetUserString(int whichString, StringBuilder result, int sizeOfStringBuilder);

        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetUserString")]
        internal static extern int SetUserString(int whichString, string value);

        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "WriteHardwareChangeLog")]
        internal static extern int WriteHardwareChangeLog(string fileName);

        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ExpireCurrentKey")]
        internal static extern int ExpireCurrentKey();

        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ShowEnterKeyDialog")]
        internal static extern int ShowEnterKeyDialog(IntPtr callBackFormPointer);

        [DllImport("DotNetHost.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CopiesRunning")]
        internal static extern int CopiesRunning();

        /// <summary>
        /// When DLLName cannot be loaded, this reports the failure in a message box or on the
        /// console, depending on ShowErrors, and calls Application.Exit. Application.Exit only asks
        /// the message loops to close and then returns, so the caller keeps running after this
        /// method. A DLL that loads produces no output.
        /// </summary>
        internal static void ExitWithMessage(string DLLName, bool ShowErrors)
        {
            IntPtr ptr2test = LoadLibrary(DLLName);
            if (ptr2test == System.IntPtr.Zero)
            {
                string emsg = StringTable.GetString0() + DLLName;
                if (ShowErrors == true)
                    MessageBox.Show(emsg, StringTable.GetString1(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    Console.WriteLine(emsg);

                Application.Exit();
            }
        }
    } /* class */



    /// <summary>
    /// Reads and writes values in the XML settings file.
    /// </summary>
    internal static class PluginCommands
    {
        const string err = "Error: ";
        const string Error_CantFindConfigFile = "Error: Config file not found.";

        /// <summary>
        /// When the config file is missing, this returns silently. Otherwise it sets the selected
        /// node's value and, if the attribute lookup on root finds nothing, appends a new attribute
        /// to the startup node before saving. A missing root, version or startup node throws
        /// NullReferenceException, which is not caught here.
        /// </summary>
        internal static void SetPlugInHostFrameworkSetting(string valueToAssign)
        {
            if (!File.Exists(Program.ConfigFilePath)) return;

            XmlDocument XMLDoc = new XmlDocument();
            // A null XmlResolver stops Load from fetching external DTDs or entities that the file
            // references.
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(Program.ConfigFilePath);
            XmlNode root = XMLDoc.SelectSingleNode(StringTable.GetString2());
            XmlNode versionNode = root.SelectSingleNode(StringTable.GetString3());
            XmlNode startupNode = XMLDoc.SelectSingleNode(StringTable.GetString4());

            // Setting Value only works on nodes that carry a value, such as attributes or text; on
            // an element it throws InvalidOperationException.
            versionNode.Value = valueToAssign;

            XmlAttribute attr = (XmlAttribute) root.SelectSingleNode(StringTable.GetString5());
            if (attr == null)
            {
                attr = XMLDoc.CreateAttribute(StringTable.GetString6());
                attr.Value = StringTable.GetString7();
                startupNode.Attributes.Append(attr);
            }

            XMLDoc.Save(Program.ConfigFilePath);
        }

        /// <summary>
        /// Returns a string in every case: a fixed text when the file is missing, the node's value
        /// when found, or an error prefix plus the exception text on any failure. Callers must tell
        /// these apart by content.
        /// </summary>
        internal static string GetPlugInHostFrameworkSetting()
        {
            if (!File.Exists(Program.ConfigFilePath)) return StringTable.GetString8();

            try
            {
                XmlDocument XMLDoc = new XmlDocument();
                XMLDoc.XmlResolver = null;
                XMLDoc.Load(Program.ConfigFilePath);

                // The lookups are chained, so a missing root or version node throws
                // NullReferenceException, which the catch below returns as text.
                string recordValue = XMLDoc.SelectSingleNode(StringTable.GetString2())
                                            .SelectSingleNode(StringTable.GetString3()).Value;
                return recordValue;
            }
            catch (Exception ex)
            {
                return StringTable.GetString9() + ex;
            }
        }

        /// <summary>
        /// Both assemblies' bindings share one routine and differ only in the assembly name passed.
        /// </summary>
        internal static void SetPlugInHostBindingSettings(string valueToAssign)
        {
            WriteBindingSettings(StringTable.GetString10(), valueToAssign);
        }

        internal static string GetPlugInHostBindingSettings()
        {
            return ReadBindingSettings(StringTable.GetString10());
        }

        internal static void SetUtilsBindingSettings(string valueToAssign)
        {
            WriteBindingSettings(StringTable.GetString11(), valueToAssign);
        }

        internal static string GetUtilsBindingSettings()
        {
            return ReadBindingSettings(StringTable.GetString11());
        }

        /// <summary>
        /// Finds the identity node for assemblyName and takes its next sibling as the redirect
        /// node, so the redirect must follow the identity directly, with not even a comment between
        /// them.
        /// </summary>
        private static string ReadBindingSettings(string assemblyName)
        {
            if (!File.Exists(Program.ConfigFilePath)) return StringTable.GetString8();

            try
            {
                XmlDocument XMLDoc = new XmlDocument();
                XMLDoc.XmlResolver = null;
                XMLDoc.Load(Program.ConfigFilePath);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(XMLDoc.NameTable);

                nsmgr.AddNamespace(StringTable.GetString12(), StringTable.GetString13());
                string newVersion;

                // The prefix registered in nsmgr above must be the one used in this XPath;
                // otherwise nothing matches, the dereference below throws, and the catch returns
                // error text.
                XmlNode assemblyIdentityNode = XMLDoc.SelectSingleNode(StringTable.GetString14() +
                                                        assemblyName + StringTable.GetString15(),
                                                        nsmgr);
                XmlNode bindingRedirectNode = assemblyIdentityNode.NextSibling;

                newVersion = bindingRedirectNode.SelectSingleNode(StringTable.GetString16()).Value;
                if (!bindingRedirectNode.SelectSingleNode(StringTable.GetString17()).Value.Contains(
                    StringTable.GetString18() + newVersion))
                {
                    return StringTable.GetString19();
                }

                return newVersion;

            }
            catch (Exception ex)
            {
                return StringTable.GetString9() + ex;
            }
        }

        /// <summary>
        /// Unlike the readers, this does not check for the file, so a missing file throws from
        /// Load. Missing parent elements are created on demand, except the root, which throws.
        /// </summary>
        private static void WriteBindingSettings(string assemblyName, string valueToAssign)
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(Program.ConfigFilePath);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(XMLDoc.NameTable);
            nsmgr.AddNamespace(StringTable.GetString12(), StringTable.GetString13());

            // Each level is found with its own absolute XPath rather than relative to its parent,
            // so an existing node at that path is reused.
            XmlNode configurationNode = XMLDoc.SelectSingleNode(StringTable.GetString20());
            if (configurationNode == null)
                throw new ApplicationException(StringTable.GetString21());

            XmlNode runtimeNode = XMLDoc.SelectSingleNode(StringTable.GetString22());
            if (runtimeNode == null)
            {
                // Missing levels are appended top-down (configuration, runtime, assemblyBinding),
                // so each parent exists before its child is attached.
                runtimeNode = XMLDoc.CreateElement(StringTable.GetString23());
                configurationNode.AppendChild(runtimeNode);
            }

            XmlNode assemblyBindingNode = XMLDoc.SelectSingleNode(StringTable.GetString24(), nsmgr);
            if (assemblyBindingNode == null)
            {
                assemblyBindingNode = XMLDoc.CreateElement(StringTable.GetString25());
                runtimeNode.AppendChild(assemblyBindingNode);
            }

            XmlNode bindingRedirectNode;
            XmlNode assemblyIdentityNode = XMLDoc.SelectSingleNode(StringTable.GetString14() + assemblyName +
                                    StringTable.GetString15(), nsmgr);

            // With no identity for this assembly, a dependentAssembly element is built holding the
            // identity and then the redirect, in that order, which the NextSibling lookup below
            // relies on. The identity gets three fixed attributes and the redirect gets two.
            if (assemblyIdentityNode == null)
            {

                XmlNode dependentAssemblyNode = XMLDoc.CreateElement(StringTable.GetString26());
                assemblyIdentityNode = XMLDoc.CreateElement(StringTable.GetString27());

                bindingRedirectNode = XMLDoc.CreateElement(StringTable.GetString28());
                assemblyBindingNode.AppendChild(dependentAssemblyNode);
                dependentAssemblyNode.AppendChild(assemblyIdentityNode);
                dependentAssemblyNode.AppendChild(bindingRedirectNode);

                XmlAttribute Attribute = XMLDoc.CreateAttribute(StringTable.GetString29());
                Attribute.Value = assemblyName;
                assemblyIdentityNode.Attributes.Append(Attribute);

                Attribute = XMLDoc.CreateAttribute(StringTable.GetString30());
                Attribute.Value = StringTable.GetString31();
                assemblyIdentityNode.Attributes.Append(Attribute);

                Attribute = XMLDoc.CreateAttribute(StringTable.GetString32());
                Attribute.Value = StringTable.GetString33();
                assemblyIdentityNode.Attributes.Append(Attribute);

                Attribute = XMLDoc.CreateAttribute(StringTable.GetString34());
                Attribute.Value = StringTable.GetString35();
                bindingRedirectNode.Attributes.Append(Attribute);

                Attribute = XMLDoc.CreateAttribute(StringTable.GetString36());
                Attribute.Value = StringTable.GetString37();
                bindingRedirectNode.Attributes.Append(Attribute);

            }

            // The redirect is re-read from the identity node in both branches, so in an existing
            // file it too must directly follow the identity.
            bindingRedirectNode = assemblyIdentityNode.NextSibling;

            // Both selected attributes must already exist; a null result throws
            // NullReferenceException, which is not caught here.
            bindingRedirectNode.SelectSingleNode(StringTable.GetString17()).Value =
                                    StringTable.GetString38() + valueToAssign;

            bindingRedirectNode.SelectSingleNode(StringTable.GetString16()).Value = valueToAssign;

            // Saving overwrites the whole file with the edited document.
            XMLDoc.Save(Program.ConfigFilePath);
        }

    } /* class */

} /* namespace App.Security */
