/*
 * Holds a decoded BMP's headers, channel masks, palette and pixels, and copies the pixels into a
 * new texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TELVOZO.Image.BMP
{
	public class BMPImage {
		public BMPFileHeader header;
		public BitmapInfoHeader info;

		public uint rMask = 0xFF0000;
		public uint gMask = 0xFF00;
		public uint bMask = 0xFF;
		public uint aMask;
		public List<Color32> palette;
		public Color32[] imageData;

		public Texture2D ToTexture2D() {
			// imageData must hold absWidth*absHeight pixels. For example, width 4 and height -3
			// need 12.
			var texture = new Texture2D (info.absWidth, info.absHeight);
			texture.SetPixels32(imageData);
			texture.Apply ();
			return texture;
		}
	}
}
