/*
 * Loads one PDF document from bytes and turns its pages into plain text or Unity textures. A
 * rendered page can have its search hits highlighted and its colours inverted. The constructor
 * checks that the document is valid, and the instance owns it until Dispose is called. Each page
 * method opens its page and text page in using scopes, so those objects are released at the end of
 * each call. Search highlighting is handed to AlrerixRectProvider.
 */
using System;
using Paroxe.PdfRenderer;
using UnityEngine;

namespace Assets.Converters
{
    public class PdfDataConverter : IDisposable
    {
        private readonly PDFDocument _pdfDocument;

        public PdfDataConverter(byte[] pdfFileBytes)
        {
            _pdfDocument = new PDFDocument(pdfFileBytes);
            // The document is disposed before throwing because the caller never receives an
            // instance it could dispose.
            if (!_pdfDocument.IsValid)
            {
                _pdfDocument.Dispose();
                throw new InvalidPdfDocumentException();
            }
        }

        public int NumberOfPages
        {
            get { return _pdfDocument.GetPageCount(); }
        }

        public string ConvertPdfPageToText(int pageNumber)
        {
            using var page = new PDFPage(_pdfDocument, pageNumber);
            using var textPage = page.GetTextPage();
            var pageCharacterCount = textPage.CountChars();
            // Removes any NUL characters from the extracted text.
            return textPage.GetText(0, pageCharacterCount).Replace("\0", string.Empty);
        }

        public Texture2D ConvertPdfPageToTexture2D(int pageNumber, bool invert  = false, string searchPhrase = null)
        {
            Debug.Log("IsValid");

            Debug.Log("Pages: " + NumberOfPages);
            using var page = new PDFPage(_pdfDocument, pageNumber);
            Texture2D render = null;

            if (!string.IsNullOrEmpty(searchPhrase))
            {
                using var textPage = page.GetTextPage();
                // The results are passed to AlrerixRectProvider, which the renderer asks for
                // highlight rectangles while it draws. The text page stays open until the render
                // finishes.
                var userFoundResults = textPage.Search(searchPhrase, PDFSearchHandle.MatchOption.NONE, 0);
                // The texture size comes from GetPageSize(2), with each dimension truncated to an
                // int.
                render = _pdfDocument.Renderer.RenderPageToTexture(page, 
                    (int)page.GetPageSize(2).x,
                    (int)page.GetPageSize(2)
                    .y, new AlrerixRectProvider(userFoundResults)
                );
            }
            else 
            {
                render = _pdfDocument.Renderer.RenderPageToTexture(page,
                (int)page.GetPageSize(2).x,
                (int)page.GetPageSize(2)
                .y);
            }

            return invert ? InvertColors(render) : render;
        }

        public void Dispose()
        {
            _pdfDocument.Dispose();
        }

        /// <summary>
        /// Inverts the pixels in place and forces alpha to 1, then calls Apply and returns the same
        /// texture. For example, (0.2,0.5,1,0.4) becomes (0.8,0.5,0,1).
        /// </summary>
        private Texture2D InvertColors(Texture2D textureToInvert)
        {
            for (int x = 0; x < textureToInvert.width; x++)
            {
                for (int y = 0; y < textureToInvert.height; y++)
                {
                    var originalPixel = textureToInvert.GetPixel(x, y);
                    var invertedPixel = new Color(1 - originalPixel.r, 1 - originalPixel.g, 1 - originalPixel.b, 1);
                    textureToInvert.SetPixel(x, y, invertedPixel);
                }
            }
            textureToInvert.Apply();

            return textureToInvert;
        }
    }
}
