namespace TELVOZO.Image.BMP
{
	/// <summary>
	/// The compression field of the bitmap info header, with the values of the BMP format.
	/// </summary>
	public enum BMPComressionMode : int
	{
		BI_RGB = 0x00,
		BI_RLE8 = 0x01,
		BI_RLE4 = 0x02,
		BI_BITFIELDS = 0x03,
		BI_JPEG = 0x04,
		BI_PNG = 0x05,
		BI_ALPHABITFIELDS = 0x06,
	}
}
