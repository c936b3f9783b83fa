/*
 * Builds a copy of a raw texture with two bytes per pixel and its row order reversed, so the image
 * is flipped vertically.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Images
{
    public class ImageOperations
    {
        public byte[] FlipPixelsInRawTexture(
            byte[] texture,
            int width,
            int height)
        {
            var result = new List<byte>();

            for (int h = (height - 1); h >= 0; h--)
            {
                for (int w = 0; w < width; w++)
                {
                    // Pixel (w, h) starts at byte (w + h * width) * 2, so with width 4, pixel (1,
                    // 2) starts at byte 18; the outer loop reads the rows from last to first.
                    int pixelIndex = w * 2 + h * width * 2;
                    result.Add(texture[pixelIndex]);
                    result.Add(texture[pixelIndex + 1]);
                }
            }

            return result.ToArray();
        }
    }
}
