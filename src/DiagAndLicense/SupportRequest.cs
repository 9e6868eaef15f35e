namespace DiagAndLicense
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using System.IO;
	using System.Collections.Specialized;
	using System.Security.Cryptography;
	using System.Security.Cryptography.Xml;
	using System.Text;
	using System.Diagnostics;
	using Microsoft.Win32;
	using App.Security;

	[Serializable()]
	[XmlRootAttribute(Namespace="http://www.supportrequest.example/supportrequest/v1", ElementName="SUPPORTREQUEST")]
	public class SupportRequest
	{

		#region License info

		public string ID;
		public string PURCHASE;
		// version 6+ info (for version 5 info, see the Version info section)
		public string ALTUSERNAME;
		public string CLOCKBACK;
		public string CLOCKFORWARD;
		public string CLOCKWHY;
		public string DATELASTRUN;
		public string DAYSINSTALLED;
		public string DAYSLEFT;
		public string EMULATOR;
		public string FINGERPRINT;
		public string ENHFINGERPRINT;
		public string EXPIRED;
		public string EXPIREDATE;
		public string EXPIREVER;
		public string KEYCREATED;
		public string KEYSTRING;
		public string PROTECTEDFILE;
		public string USERKEY;
		public string USERNAME;
		public string VERSIONNUMBER;
		public string COPIESALLOWED;
		// Platforms
		public string OS;
		public string NETFX;
		// Raw hardware fingerprint data
		public string CPU;
		public string BIOS;
		public string NAME;
		public string DOS;
		public string GEO;
		public string SMART;
		public string MAC;
		public string MEM;
		public string RND;  // Used for troubleshooting licensing problems
		#endregion

		#region Version info
		// AmiBroker Information
		public string ABTYPE;
		public string ABVER;
		// .NET for AmiBroker Information
		public string DNHTYPE;
		public string DNHVER;
		public Edition DnhEdition;

		// Check .Net classes version
		public string PLHVER;
		public string UTILVER;

		#endregion
		#region Installation info
		// Configuration
		public string RUNTIMEVERSION;
		public string PLHBINDING;
		public string UTILSBINDING;

		// Environment Variables
		public string DOTNETFORAB_HOME;
		public string DOTNETFORAB_FORMULAS;
		public string DOTNETFORAB_REFERENCE;
		public string DOTNETFORAB_SHARED;

		// User's comment 
		public string COMMENT;

		// Hardware check log (binary stored as a base64-encoded string)
		public string HWCHLOG;

		// Revocation info
		public string REVOCATIONKEY; // Only valid revocation key (if AmiBroker runs on the same machine as this application)
		// Found configuration issues
		public string ISSUES;

		
		#endregion
	
		#region Variables
		StringCollection foundIssues = new StringCollection();
		internal const string PlugInHostFileName = "AmiBroker.PlugInHost.dll";
		internal const string UtilsFileName = "AmiBroker.Utils.dll";
		internal const string DotNetHostFileNamex86 = "DotNetHost.dll";
		internal const string DotNetHostFileNamex64 = "DotNetHostx64.dll";
		const string AmiBrokerFileName = "Broker.exe";
		const string rsaPublicKey = "<RSAKeyValue><Modulus>sV+sHWQ3f8QUfIhn+gf4LWpKXCKRCD/uCmyZFFa43LEJ3+bm3BFi20dY+fkTSKtKrKlX7MbNySkvF6YXIACxRkjwZuZVi8ghKf33po9EsmbLU0zd1eYyPCMSkXkv6wmpdeDfLsn5UJ6kQfCMw9Ua7sGTLlcl4a9exZGolG0dTcwE25b9/Ebttd5lKr/88CoWO5rCMu/vvMbZFuSQCz9sYbP6xpoWZIfHZgrIJr27AbsfaAAy2McRa0zD3WLOB/Nb2VW+hiHqCh0w8owgqX88c8Gw/DMUtJVqTp6st8u44xzJOzD7qWYL7exIfnkItavN8linFbwbUrTg6RLtPIcK1Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		const string EnvVarX86Home = "DotNetForAB_Home";
		const string EnvVarX86Formulas = "DotNetForAB_Formulas";
		const string EnvVarX64Home = "DotNetForABx64_Home";
		const string EnvVarX64Formulas = "DotNetForABx64_Formulas";
		const string EnvVarShared = "DotNetForAB_Shared";
		const string EnvVarReference = "DotNetForAB_Reference";
		const string MissingFileMsg = "Missing file!";
		const string NonExistingFolderMsg = " environment variable is not set or it points to a non-existing folder.";
		#endregion 

		public SupportRequest()
		{
			
			#region Check OS type
			try
			{
				OS = Environment.OSVersion.ToString();
			
				// Major and minor are packed into one number so a single comparison covers both:
				// Windows XP (5.1) gives 51, Vista (6.0) gives 60, Windows 7 (6.1) gives 61.
				int OSV = Environment.OSVersion.Version.Major*10 + Environment.OSVersion.Version.Minor;

				// Service pack names are compared as ordinal-culture strings, so "Service Pack 2"
				// sorts before "Service Pack 3", and an empty string (no service pack) also sorts
				// before it and is reported.
				if ((OSV < 51) || ((OSV == 51) && (Environment.OSVersion.ServicePack.CompareTo("Service Pack 3")<0)))
				{					
					foundIssues.Add("Unsupported operating system: " + OS + ". Windows XP Service Pack 3 or later is required.");
				}
			}
			catch (Exception ox)
			{
				foundIssues.Add("Exception while checking OS: " + ox);
			}
			#endregion

			#region Check .NET
			try
			{
				StringBuilder outSequence = new StringBuilder(300);

				using(RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
				{
					foreach(string versionKeyName in ndpKey.GetSubKeyNames())
					{
						// Iterate only .NET folders 
						if(versionKeyName.StartsWith("v"))
						{
							RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
							string version = (string)versionKey.GetValue("Version", "");
							string sp = versionKey.GetValue("SP", "").ToString();
							string install = versionKey.GetValue("Install", "").ToString();
							if (install == "1")
							{
								outSequence.Append(versionKeyName);

								// Check Service pack Level
								if(sp != "") 
								{
									outSequence.Append(" SP" + sp);
								}

								outSequence.Append("; ");
							}

							// Keys with no Version value of their own (such as the v4 key) keep
							// their data in sub-keys like "Client" and "Full". Those sub-keys are
							// listed as "v4 Full (4.0.x) SP..", which is the text searched for
							// further down.
							if (version == "") 
							{
								foreach(string subKeyName in versionKey.GetSubKeyNames())
								{
									RegistryKey subKey = versionKey.OpenSubKey(subKeyName);									
									version = (string)subKey.GetValue("Version", "");
									sp = subKey.GetValue("SP", "").ToString();
									install = subKey.GetValue("Install", "").ToString();
									if (install == "1")
									{
										outSequence.Append(versionKeyName + " " + subKeyName);

										if (!string.IsNullOrEmpty(version)) 
										{
											outSequence.Append(" (" + version + ")");
										}

										// Check Service pack Level
										if (!string.IsNullOrEmpty(sp)) 
										{
											outSequence.Append(" SP" + sp);
										}

										outSequence.Append("; ");
									}
									else
									{
										// A sub-key that is not installed is still listed by its
										// parent key name alone, so the same version name can
										// appear more than once in NETFX.
										outSequence.Append(versionKeyName + "; ");
									}
									subKey.Close();
								}
							}							
							versionKey.Close();
						}
					}
				}

				NETFX = outSequence.ToString();

				// check for .NET for AmiBroker required runtimes
				if (NETFX.IndexOf("v3.5 SP") < 0 && NETFX.IndexOf("v4 Full") < 0)
				{
					foundIssues.Add("Supported .NET Framework versions are not installed. Please, install v3.5 or v4 Full Profile with the latest service pack.");
				}
			}
			catch (Exception ex)
			{
				foundIssues.Add("Exception while checking .NET: " + ex);
			}
			#endregion

			#region Check file versions
			string fileName = string.Empty;
			FileVersionInfo myFileVersionInfo = null;
			try
			{				
				fileName = System.IO.Path.Combine(Program.BaseDirectory, AmiBrokerFileName); 
				myFileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);

				ABTYPE = myFileVersionInfo.ProductName;
				ABVER = myFileVersionInfo.ProductVersion.Replace(", ", ".");
			}
			catch (System.IO.FileNotFoundException)
			{
				ABTYPE = MissingFileMsg;
				ABVER = MissingFileMsg;
				foundIssues.Add("Broker.exe file not found. Please, start dl.exe from the correct path.");
			}
			catch (Exception e)
			{
				ABTYPE = e.ToString();
				ABVER = e.ToString();
				foundIssues.Add("Broker.exe file cannot be checked: " + e.ToString());
			}

			try
			{
				// A pointer size of 4 bytes means this process runs as 32-bit. Its bitness, not
				// that of the OS, decides which host DLL and which environment variables are
				// checked.
				if (IntPtr.Size == 4) 
				{
					fileName = System.IO.Path.Combine(Program.DataDirectory, DotNetHostFileNamex86);
				}
				else
				{
					fileName = System.IO.Path.Combine(Program.DataDirectory, DotNetHostFileNamex64);
				}

				myFileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);

				DNHTYPE = myFileVersionInfo.FileDescription;
				DNHVER = myFileVersionInfo.ProductVersion;

				if (DNHTYPE.Contains("Free"))
				{
					DnhEdition = Edition.Free;
				}
				else if (DNHTYPE.Contains("Standard"))
				{
					DnhEdition = Edition.Standard;
				}
				else if (DNHTYPE.Contains("Developer"))
				{
					DnhEdition = Edition.Developer;
				}
				else
				{
					DnhEdition = Edition.Unknown;
				}
			}
			catch (System.IO.FileNotFoundException)
			{
				DnhEdition = Edition.Unknown;
				DNHTYPE = MissingFileMsg;
				DNHVER = MissingFileMsg;
				foundIssues.Add("DotNetHost.dll file not found. Please, reinstall the product.");
			}
			catch (Exception e)
			{
				DnhEdition = Edition.Unknown;
				DNHTYPE = e.ToString();
				DNHVER = e.ToString();
				foundIssues.Add("DotNetHost.dll file cannot be checked.");
			}


			try
			{
				fileName = System.IO.Path.Combine(Program.PlugInHostDirectory, PlugInHostFileName);
				myFileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
				
				PLHVER = myFileVersionInfo.ProductVersion;
			}
			catch (System.IO.FileNotFoundException)
			{
				PLHVER = MissingFileMsg;
				foundIssues.Add("AmiBroker.PluginHost.dll (home) file not found. Please, reinstall the product.");
			}
			catch (Exception e)
			{
				PLHVER = e.ToString();
				foundIssues.Add("AmiBroker.PluginHost.dll (home) file cannot be checked.");
			}

			if (!string.IsNullOrEmpty(ABVER) && !string.IsNullOrEmpty(DNHVER) && (ABVER.Substring(0, 3) != DNHVER.Substring(0, 3)))
			{
				foundIssues.Add("The versions of AmiBroker and of .NET for AmiBroker are not matching. Please, install the correct version of the software.");
			}
			else
			{
				try
				{
					Version abVersion = new Version(ABVER);
					Version dnhVersion = new Version(DNHVER);

					if (abVersion.Minor != dnhVersion.Minor)
					{
						foundIssues.Add(".NET for AmiBroker may have some compatibility issues with AmiBroker Beta releases. Some built-in AFL methods may not work.");
					}
				}
				catch
				{
					// do nothing
				}
			}

			try
			{
				fileName = System.IO.Path.Combine(Program.PlugInHostDirectory, UtilsFileName);
				myFileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);

				UTILVER = myFileVersionInfo.ProductVersion;
			}
			catch (System.IO.FileNotFoundException)
			{
				UTILVER = MissingFileMsg;
				foundIssues.Add("AmiBroker.Utils.dll (assemblies) file not found. Please, reinstall the product.");
			}
			catch (Exception e)
			{
				UTILVER = e.ToString();
				foundIssues.Add("AmiBroker.Utils.dll (assemblies) file cannot be checked.");
			}
			#endregion

			#region Check .NET Runtime settings
			try
			{
				this.RUNTIMEVERSION = PluginCommands.GetPlugInHostFrameworkSetting(); 
			}
			catch 
			{
				foundIssues.Add("AmiBroker.PlugInHost.dll.config has no valid .NET Runtime settings.");
			}

			try
			{
				this.PLHBINDING = PluginCommands.GetPlugInHostBindingSettings();
			}
			catch
			{
				foundIssues.Add("AmiBroker.PlugInHost.dll.config has no valid binding settings for PlugInHost assembly.");
			}

			try
			{
				this.UTILSBINDING = PluginCommands.GetUtilsBindingSettings();
			}
			catch
			{
				foundIssues.Add("AmiBroker.PlugInHost.dll.config has no valid binding settings for Utils assembly.");
			}

			// Both checks compare the configured runtime only with what the registry scan found.
			// They are skipped when either string is empty, so a failed config read or registry
			// read raises no runtime warning here.
			if (!string.IsNullOrEmpty(this.RUNTIMEVERSION) && !string.IsNullOrEmpty(NETFX) && this.RUNTIMEVERSION.StartsWith("v2") && (NETFX.IndexOf("v3.5 SP") < 0))
			{
				foundIssues.Add("The configured .NET framework (" + RUNTIMEVERSION + ") is not installed! Please, install .NET Framework 2.0/3.0/3.5 (all) with latest service packs.");
			}

			// check for .NET 4.x
			if (!string.IsNullOrEmpty(this.RUNTIMEVERSION) && !string.IsNullOrEmpty(NETFX) && this.RUNTIMEVERSION.StartsWith("v4") && (NETFX.IndexOf("v4 Full") < 0))
			{
				foundIssues.Add("The configured .NET framework (" + RUNTIMEVERSION + ") is not installed! Please, install .NET Framework 4.0/4.5 full profile with latest service pack.");
			}

			// The binding version is compared as exact text with the file's ProductVersion, so a
			// formatting difference alone counts as a mismatch.
			if (!string.IsNullOrEmpty(this.PLHBINDING) && !string.IsNullOrEmpty(PLHVER) && this.PLHBINDING != PLHVER)
			{
				foundIssues.Add("AmiBroker.PlugInHost.dll.config file has wrong binding (version) information. Please, reinstall the product.");
			}
			#endregion

			#region Check Environment Variables

			if (IntPtr.Size == 8) 
			{
				DOTNETFORAB_HOME = Environment.GetEnvironmentVariable(EnvVarX64Home);
				DOTNETFORAB_FORMULAS = Environment.GetEnvironmentVariable(EnvVarX64Formulas);
			}
			else
			{
				DOTNETFORAB_HOME = Environment.GetEnvironmentVariable(EnvVarX86Home);
				DOTNETFORAB_FORMULAS = Environment.GetEnvironmentVariable(EnvVarX86Formulas);
			}

			DOTNETFORAB_REFERENCE = Environment.GetEnvironmentVariable(EnvVarReference);
			DOTNETFORAB_SHARED = Environment.GetEnvironmentVariable(EnvVarShared);

			// Free editions need no environment variables. An edition of Unknown, which is set
			// when the host DLL is missing, is still checked.
			if (DnhEdition != Edition.Free)
			{
				if (string.IsNullOrEmpty(DOTNETFORAB_HOME) || !System.IO.Directory.Exists(DOTNETFORAB_HOME)) 
				{
					foundIssues.Add(((IntPtr.Size==4)?EnvVarX86Home:EnvVarX64Home) + NonExistingFolderMsg);
				}

				if (string.IsNullOrEmpty(DOTNETFORAB_FORMULAS) || !System.IO.Directory.Exists(DOTNETFORAB_FORMULAS)) 
				{
					foundIssues.Add(((IntPtr.Size==4)?EnvVarX86Formulas:EnvVarX64Formulas) + NonExistingFolderMsg);
				}

				if (string.IsNullOrEmpty(DOTNETFORAB_REFERENCE) || !System.IO.Directory.Exists(DOTNETFORAB_REFERENCE)) 
				{
					foundIssues.Add("DotNetForAB_Reference environment variable is not set or it points to a non-existing folder.");
				}

				// DotNetForAB_Shared is optional
				if (!string.IsNullOrEmpty(DOTNETFORAB_SHARED) && !System.IO.Directory.Exists(DOTNETFORAB_SHARED)) 
				{
					foundIssues.Add("DotNetForAB_Shared environment variable is not set or it points to a non-existing folder.");
				}
			}

			// Every file in the data folder is opened as a PE image. Any managed assembly there is
			// reported, and a file that cannot be read adds its exception text as an issue. A missing
			// data folder has no files to scan; the host DLL check above reports it.
			foreach (string filePath in System.IO.Directory.Exists(Program.DataDirectory) ? System.IO.Directory.GetFiles(Program.DataDirectory) : new string[0])
			{
				try 
				{
					CorFlagsReader rdr = CorFlagsReader.ReadAssemblyMetadata(filePath);
					if ((rdr != null) && (rdr.MajorRuntimeVersion != 0)) 
					{
						foundIssues.Add(filePath + " is a .NET assembly. Remove it from Plugins folder.");
					}
					
				}
				catch (Exception e)
				{
					foundIssues.Add(filePath + ": " + e.ToString());
				}
			}
			#endregion
			

			#region Check Hardware id fingerprint variables
			// A failure part way through leaves the later fields null. Null fields are left out of
			// the serialized XML.
			try 
			{
				// Fingerprint Information
				ALTUSERNAME = GetVar("ALTUSERNAME");
				CLOCKBACK = GetVar("CLOCKBACK");
				CLOCKFORWARD = GetVar("CLOCKFORWARD");
				CLOCKWHY = GetVar("CLOCKWHY");
				DATELASTRUN = GetVar("DATELASTRUN");
				DAYSINSTALLED = GetVar("DAYSINSTALLED");
				DAYSLEFT = GetVar("DAYSLEFT");
				EMULATOR = GetVar("EMULATOR");				
				FINGERPRINT = GetVar("FINGERPRINT");
				ENHFINGERPRINT = GetVar("ENHFINGERPRINT");
				EXPIRED = GetVar("EXPIRED");
				EXPIREDATE = GetVar("EXPIREDATE");
				EXPIREVER = GetVar("EXPIREVER");
				KEYCREATED = GetVar("KEYCREATED");
				KEYSTRING = GetVar("KEYSTRING");
				PROTECTEDFILE = GetVar("PROTECTEDFILE");
				USERKEY = GetVar("USERKEY");
				USERNAME = GetVar("USERNAME");
				VERSIONNUMBER = GetVar("VERSIONNUMBER");
				COPIESALLOWED = GetVar("COPIESALLOWED");
				// The hardware values are written as lowercase hex with no padding.
				CPU = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.CPU).ToString("x");
				BIOS = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.BIOSs).ToString("x");
				NAME = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.NAME).ToString("x");
				DOS = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.DOSs).ToString("x");
				GEO = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.GEO).ToString("x");
				SMART = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.SMART).ToString("x");
				MAC = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.MAC).ToString("x");
				MEM = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.MEM).ToString("x");
				RND = LicenseRegistry.GetHardwareInformation(LicenseRegistry.HardwareKey.RND).ToString("x");
				ID = GetUserString(0);
				PURCHASE = GetVar("EXTRAINFO");
			}
			catch (Exception e)
			{
				COMMENT = "No valid license or system error." + Environment.NewLine + e.ToString();
				foundIssues.Add("No valid license or system error.");
			}
			#endregion

			#region Read hardware checks log
			
			string tempLogFile = string.Empty;
			// The temp file is created before the try block, so it exists even if the hardware
			// check throws. It is deleted in either case.
			tempLogFile = System.IO.Path.GetTempFileName();

			try
			{
				this.HWCHLOG = string.Empty;

				// Call internal function which also exports the log
				if (LicenseRegistry.WriteHardwareChangeLog(tempLogFile) == 1)
				{
					this.HWCHLOG = Convert.ToBase64String(File.ReadAllBytes(tempLogFile));
				}
			}
			catch
			{
				// do nothing here
			}
			finally
			{
				File.Delete(tempLogFile);
			}

			#endregion

			#region Found issues
			// ISSUES starts as null, and += treats null as empty. Every issue, including the last
			// one, ends with ";". With no issues found, ISSUES stays null.
			foreach (string issue in foundIssues)
			{
				// Need to work with semicolon here for old format
				ISSUES += issue + ";";
			}
			#endregion
		}

		/// <summary>
		/// This returns the live collection, not a copy, so changes made by the caller change the
		/// same list.
		/// </summary>
		public StringCollection GetFoundIssues()
		{
			return foundIssues;
		}

		// Get string with XML
		public string GetXML()
		{
			// The serializer's default encoding is used, and StreamReader detects it from the byte
			// order mark, so the reader matches what was written.
			Stream stream = new MemoryStream();
			XmlSerializer serializer = new XmlSerializer(this.GetType());
			serializer.Serialize(stream, this);
			stream.Seek(0, SeekOrigin.Begin);

			return new StreamReader(stream).ReadToEnd();
		}

		// Get string with Encrypted XML
		public string GetEncXML()
		{						
			// Create an XmlDocument 
			XmlDocument xmlDoc = new XmlDocument();
			// Whitespace is kept so the element encrypted is the same text the serializer
			// produced.
			xmlDoc.PreserveWhitespace = true;

			// Load the serialized XML string.
			xmlDoc.LoadXml(GetXML());

			// Create the RSA key and initialize it with the public key for encryption
			RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider();
			// The public key is imported into a temporary key container that is not kept after
			// use.
			rsaKey.PersistKeyInCsp = false;
			rsaKey.FromXmlString(rsaPublicKey);

			// The root element is replaced by an EncryptedData element whose Id is
			// "ENCRYPTEDSUPPORTREQUEST". Only the holder of the matching RSA private key can
			// recover the random AES session key and then the data.
			Encrypt(xmlDoc, "SUPPORTREQUEST", "ENCRYPTEDSUPPORTREQUEST", rsaKey, "key");

			return xmlDoc.OuterXml;
		}

		/// <summary>
		///Encypts an element within an XML document using the supplied encryption method and encrypts the supplied key using the RSA algorithm.
		/// </summary>
		/// <param name="Doc">An XmlDocument containing the elements to encrypt.</param>
		/// <param name="ElementToEncrypt">The tag name of the element to encypt. </param>
		/// <param name="EncryptionElementID">The ID to be given to the EncryptedData element that is created as a result of the encryption. </param>
		/// <param name="Alg">The RSA algorithm to use to encrypt the symmetric key. </param>
		/// <param name="KeyName">The name to give to the key that is used to encrypt the element. </param>
		private static void Encrypt(XmlDocument Doc, string ElementToEncrypt, string EncryptionElementID, RSA Alg, string KeyName)
		{
			// Check the arguments.  
			if (Doc == null)
				throw new ArgumentNullException("Doc");
			if (ElementToEncrypt == null)
				throw new ArgumentNullException("ElementToEncrypt");
			if (EncryptionElementID == null)
				throw new ArgumentNullException("EncryptionElementID");
			if (Alg == null)
				throw new ArgumentNullException("Alg");
			if (KeyName == null)
				throw new ArgumentNullException("KeyName");

			////////////////////////////////////////////////
			// Find the specified element in the XmlDocument
			// object and create a new XmlElemnt object.
			////////////////////////////////////////////////
			XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt)[0] as XmlElement;

			// Throw an XmlException if the element was not found.
			if (elementToEncrypt == null)
			{
				throw new XmlException("The specified element was not found");
			}

			RijndaelManaged sessionKey = null;

			try
			{
				//////////////////////////////////////////////////
				// Create a new instance of the EncryptedXml class
				// and use it to encrypt the XmlElement with the
				// a new random symmetric key.
				//////////////////////////////////////////////////

				// Create a 256 bit Rijndael key.
				sessionKey = new RijndaelManaged();
				// With 256-bit keys, this matches the aes256-cbc method URI declared below. A
				// different key size would make the declared method wrong.
				sessionKey.KeySize = 256;

				EncryptedXml eXml = new EncryptedXml();

				// The last argument false encrypts the whole element, tag included, rather than
				// only its content. This goes with the XmlEncElementUrl type.
				byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, sessionKey, false);

				////////////////////////////////////////////////
				// Construct an EncryptedData object and populate
				// it with the desired encryption information.
				////////////////////////////////////////////////


				EncryptedData edElement = new EncryptedData();
				edElement.Type = EncryptedXml.XmlEncElementUrl;
				edElement.Id = EncryptionElementID;

				// Create an EncryptionMethod element so that the 
				// receiver knows which algorithm to use for decryption + IV size
				edElement.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#aes256-cbc");

				////////////////////////////////////////////////
				// Encrypt the session key and add it to an 
				// EncryptedKey element.
				////////////////////////////////////////////////

				EncryptedKey ekey = new EncryptedKey();

				// The false argument selects PKCS#1 v1.5 padding, which matches the rsa-1_5 URI
				// set on the key.
				byte[] encryptedKey = EncryptedXml.EncryptKey(sessionKey.Key, Alg, false);

				ekey.CipherData = new CipherData(encryptedKey);
				ekey.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-1_5");				

				////////////////////////////////////////////////
				// Set the KeyInfo element to specify the
				// name of the RSA key.
				////////////////////////////////////////////////

				// Create a new KeyInfoName element.
				KeyInfoName kin = new KeyInfoName();

				// Specify a name for the key.
				kin.Value = KeyName;

				// Add the KeyInfoName element to the
				// EncryptedKey object.
				ekey.KeyInfo.AddClause(kin);

				DataReference dr = new DataReference();
				// The "#" reference ties the encrypted key to the EncryptedData by its Id, so both
				// must use the same EncryptionElementID.
				dr.Uri = "#" + EncryptionElementID;
				ekey.AddReference(dr);

				edElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(ekey));

				////////////////////////////////////////////////
				// Add the encrypted element data to the 
				// EncryptedData object.
				////////////////////////////////////////////////

				edElement.CipherData.CipherValue = encryptedElement;

				////////////////////////////////////////////////
				// Replace the element from the original XmlDocument
				// object with the EncryptedData element.
				////////////////////////////////////////////////
				EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
			}
			catch (Exception e)
			{
				// re-throw the exception so it will be handled by caller.
				throw e;
			}
			finally
			{
				// Clear the RijndaelManaged object.
				if (sessionKey != null)
					sessionKey.Clear();
			}
		}

		private string GetVar(string var)
		{
			StringBuilder value = new StringBuilder(500);
			// A capacity of 500 is set, but MaxCapacity is passed as the buffer length, which is
			// int.MaxValue.
			LicenseRegistry.GetVar(var, value, value.MaxCapacity);

			return value.ToString();
		}

		private string GetUserString(int userString)
		{
			StringBuilder value = new StringBuilder(500);
			LicenseRegistry.GetUserString(userString, value, value.MaxCapacity);

			return value.ToString();
		}

	}
}
