/*
 * Builds translucent red highlight rectangles for one rendered PDF page, one rectangle for each
 * text box covered by each stored search result. The renderer calls GetBackgroundColoredRectList
 * for each page.
 */
using System.Collections.Generic;
using Paroxe.PdfRenderer;
using UnityEngine;

namespace Assets.Converters
{
    public class AlrerixRectProvider : IPDFColoredRectListProvider
    {
        private readonly IList<PDFSearchResult> _pdfSearchResult;

        public AlrerixRectProvider(IList<PDFSearchResult> pdfSearchResult)
        {
            _pdfSearchResult = pdfSearchResult;
        }

        public IList<PDFColoredRect> GetBackgroundColoredRectList(PDFPage page)
        {
            using (var pdfTextPage = page.GetTextPage())
            {
                var retVal = new List<PDFColoredRect>();
                foreach (var item in _pdfSearchResult)
                {
                    // CountRects works out the boxes for this result's character range, and
                    // GetRect(j) reads from that set, so the two calls must stay together.
                    var rectCount = pdfTextPage.CountRects(item.StartIndex, item.Count);
                    for (int j = 0; j < rectCount; j++)
                    {
                        var mBox = pdfTextPage.GetRect(j);
                        // Pads each box. For example, a box at (10,20) sized 30x12 becomes (8,24)
                        // sized 34x20.
                        var rect = new Rect(mBox.xMin - 2, mBox.yMin + 4, mBox.width + 4, mBox.height + 8);
                        retVal.Add(new PDFColoredRect(rect, new Color(1, 0, 0, 0.3f)));
                    }
                }
                return retVal;
            }
        }
    }
}
