// Stands in for Paroxe.PdfRenderer.PDFColoredRect and IPDFColoredRectListProvider: coloured boxes
// (page points, as PDFTextPage.GetRect gives them) that the renderer paints behind a page.
using System.Collections.Generic;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public struct PDFColoredRect
    {
        public Rect pageRect;
        public Color color;

        public PDFColoredRect(Rect pageRect, Color color)
        {
            this.pageRect = pageRect;
            this.color = color;
        }
    }

    public interface IPDFColoredRectListProvider
    {
        IList<PDFColoredRect> GetBackgroundColoredRectList(PDFPage page);
    }
}
