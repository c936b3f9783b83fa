// Stands in for Paroxe.PdfRenderer.PDFRenderer: renders a page with PDFium into a new Texture2D
// (RGBA32, rows bottom first as Unity's), on white, with the provider's boxes painted behind it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFRenderer
    {
        /// <summary>
        /// The page scaled to width x height pixels. Each box of rectsProvider is filled with its
        /// colour laid over white before the page is drawn, so text stays on top of it.
        /// </summary>
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height, IPDFColoredRectListProvider rectsProvider = null)
        {
            IntPtr pagePointer = page.NativePointer;
            IntPtr bitmap = PDFium.FPDFBitmap_Create(width, height, 0);
            if (bitmap == IntPtr.Zero)
            {
                throw new InvalidOperationException("PDFium could not create a " + width + "x" + height + " bitmap.");
            }
            try
            {
                PDFium.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, new CULong(0xFFFFFFFFu));
                if (rectsProvider != null)
                {
                    IList<PDFColoredRect> rects = rectsProvider.GetBackgroundColoredRectList(page);
                    if (rects != null)
                    {
                        foreach (var coloredRect in rects)
                        {
                            FillPageRect(bitmap, pagePointer, width, height, coloredRect);
                        }
                    }
                }
                PDFium.FPDF_RenderPageBitmap(bitmap, pagePointer, 0, 0, width, height, 0, PDFium.FPDF_ANNOT);

                // PDFium's bitmap is BGRx with the top row first.
                IntPtr buffer = PDFium.FPDFBitmap_GetBuffer(bitmap);
                int stride = PDFium.FPDFBitmap_GetStride(bitmap);
                var row = new byte[stride];
                var pixels = new Color32[width * height];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(buffer + y * stride, row, 0, stride);
                    int textureRow = (height - 1 - y) * width;
                    for (int x = 0; x < width; x++)
                    {
                        pixels[textureRow + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], 255);
                    }
                }
                var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                texture.SetPixels32(pixels);
                texture.Apply();
                return texture;
            }
            finally
            {
                PDFium.FPDFBitmap_Destroy(bitmap);
            }
        }

        private static void FillPageRect(IntPtr bitmap, IntPtr page, int width, int height, PDFColoredRect coloredRect)
        {
            Rect r = coloredRect.pageRect;
            int x1, y1, x2, y2;
            PDFium.FPDF_PageToDevice(page, 0, 0, width, height, 0, r.x, r.y, out x1, out y1);
            PDFium.FPDF_PageToDevice(page, 0, 0, width, height, 0, r.x + r.width, r.y - r.height, out x2, out y2);
            int left = Math.Min(x1, x2);
            int top = Math.Min(y1, y2);
            Color c = coloredRect.color;
            uint red = (uint)Mathf.RoundToInt(255f * (c.r * c.a + 1f - c.a));
            uint green = (uint)Mathf.RoundToInt(255f * (c.g * c.a + 1f - c.a));
            uint blue = (uint)Mathf.RoundToInt(255f * (c.b * c.a + 1f - c.a));
            uint argb = 0xFF000000u | (red << 16) | (green << 8) | blue;
            PDFium.FPDFBitmap_FillRect(bitmap, left, top, Math.Abs(x2 - x1), Math.Abs(y2 - y1), new CULong(argb));
        }
    }
}
