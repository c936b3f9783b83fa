// Stands in for Paroxe.PdfRenderer.PDFPage: one loaded PDFium page of a PDFDocument.
using System;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFPage : IDisposable
    {
        private IntPtr m_NativePointer;
        internal readonly PDFDocument Document;

        /// <summary>Loads page pageIndex (from 0); throws when the document has no such page.</summary>
        public PDFPage(PDFDocument document, int pageIndex)
        {
            Document = document;
            m_NativePointer = PDFium.FPDF_LoadPage(document.NativePointer, pageIndex);
            if (m_NativePointer == IntPtr.Zero)
            {
                throw new ArgumentOutOfRangeException("pageIndex", pageIndex, "PDFium could not load the page (error " + PDFium.FPDF_GetLastError().Value + ").");
            }
            document.AddPage(this);
        }

        internal IntPtr NativePointer
        {
            get
            {
                if (m_NativePointer == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("PDFPage");
                }
                return m_NativePointer;
            }
        }

        /// <summary>Page width and height in points (1/72 inch) times scale.</summary>
        public Vector2 GetPageSize(float scale = 1.0f)
        {
            return new Vector2(PDFium.FPDF_GetPageWidthF(NativePointer) * scale, PDFium.FPDF_GetPageHeightF(NativePointer) * scale);
        }

        /// <summary>A new text page of this page; the document closes it when it is disposed.</summary>
        public PDFTextPage GetTextPage()
        {
            return new PDFTextPage(this);
        }

        public void Dispose()
        {
            if (m_NativePointer != IntPtr.Zero)
            {
                PDFium.FPDF_ClosePage(m_NativePointer);
                m_NativePointer = IntPtr.Zero;
            }
        }
    }
}
