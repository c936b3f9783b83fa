namespace TELVOZO.Image.BMP
{
	/// <summary>
	/// The 14-byte header at the start of a BMP file.
	/// </summary>
	public struct BMPFileHeader
	{
		public ushort magic;
		public uint filesize;
		public uint reserved;
		public uint offset;
	}
}
