/*
 * Mirrors the BMP info header fields. Width or height may be negative, so the abs properties give
 * positive sizes for textures.
 */
using UnityEngine;

namespace TELVOZO.Image.BMP
{
	public struct BitmapInfoHeader
	{
		public uint size;
		public int width;
		public int height;
		public ushort nColorPlanes;
		public ushort nBitsPerPixel;
		public BMPComressionMode compressionMethod;
		public uint rawImageSize;
		public int xPPM;
		public int yPPM;
		public uint nPaletteColors;
		public uint nImportantColors;

		public int absWidth 
		{ 
			get 
			{
				return Mathf.Abs (width);
			}
		}
		/// <summary>
		/// For example, a height of -3 gives an absHeight of 3.
		/// </summary>
		public int absHeight 
		{ 
			get 
			{
				return Mathf.Abs (height);
			}
		}
	}
}
