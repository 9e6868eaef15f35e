namespace DiagAndLicense
{
	using System.IO;

	/// <summary>
	/// Reads the CLI header of a PE image, so managed assemblies can be told from native files.
	/// </summary>
	public class CorFlagsReader
	{
		const int CliHeaderDirectory = 14;

		public ushort MajorRuntimeVersion { get; private set; }

		/// <summary>
		/// Returns null when the file is not a PE image. A file cut off inside its headers throws.
		/// </summary>
		public static CorFlagsReader ReadAssemblyMetadata(string path)
		{
			using (FileStream stream = File.OpenRead(path))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				if (stream.Length < 2 || reader.ReadUInt16() != 0x5A4D) // "MZ"
					return null;

				stream.Position = 0x3C;
				stream.Position = reader.ReadUInt32();
				if (reader.ReadUInt32() != 0x00004550) // "PE\0\0"
					return null;

				// COFF file header
				reader.ReadUInt16();
				int numberOfSections = reader.ReadUInt16();
				stream.Position += 12;
				int sizeOfOptionalHeader = reader.ReadUInt16();
				reader.ReadUInt16();

				long optionalHeader = stream.Position;
				ushort magic = reader.ReadUInt16();
				if (magic != 0x10B && magic != 0x20B)
					return null;

				// PE32+ has 16 more bytes of 64-bit fields before the data directories.
				long directories = optionalHeader + ((magic == 0x20B) ? 112 : 96);
				stream.Position = directories - 4;
				uint numberOfDirectories = reader.ReadUInt32();

				CorFlagsReader result = new CorFlagsReader();
				if (numberOfDirectories <= CliHeaderDirectory)
					return result;

				stream.Position = directories + CliHeaderDirectory * 8;
				uint cliHeaderRva = reader.ReadUInt32();
				if (cliHeaderRva == 0)
					return result;

				// Map the RVA to a file offset through the section table.
				stream.Position = optionalHeader + sizeOfOptionalHeader;
				for (int i = 0; i < numberOfSections; i++)
				{
					stream.Position += 8;
					uint virtualSize = reader.ReadUInt32();
					uint virtualAddress = reader.ReadUInt32();
					uint sizeOfRawData = reader.ReadUInt32();
					uint pointerToRawData = reader.ReadUInt32();
					stream.Position += 16;

					if (cliHeaderRva >= virtualAddress && cliHeaderRva < virtualAddress + System.Math.Max(virtualSize, sizeOfRawData))
					{
						// The CLI header starts with its size, then the major runtime version.
						stream.Position = pointerToRawData + (cliHeaderRva - virtualAddress) + 4;
						result.MajorRuntimeVersion = reader.ReadUInt16();
						break;
					}
				}
				return result;
			}
		}
	}
}
