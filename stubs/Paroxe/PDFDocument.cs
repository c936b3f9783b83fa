// Stands in for Paroxe.PdfRenderer.PDFDocument: a PDFium document loaded from memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument : IDisposable
    {
        private IntPtr m_NativePointer;
        private IntPtr m_Data;
        private PDFRenderer m_Renderer;
        // Pages and text pages opened on this document; closed with it.
        private readonly List<PDFPage> m_Pages = new List<PDFPage>();
        private readonly List<PDFTextPage> m_TextPages = new List<PDFTextPage>();

        /// <summary>
        /// Loads the document from a copy of buffer (PDFium reads it for the document's life).
        /// Bytes that are no PDF give a document whose IsValid is false.
        /// </summary>
        public PDFDocument(byte[] buffer)
        {
            PDFium.EnsureInitialized();
            if (buffer == null || buffer.Length == 0)
            {
                return;
            }
            m_Data = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, m_Data, buffer.Length);
            m_NativePointer = PDFium.FPDF_LoadMemDocument(m_Data, buffer.Length, null);
            if (m_NativePointer == IntPtr.Zero)
            {
                UnityEngine.Debug.Log("PDFDocument: PDFium error " + PDFium.FPDF_GetLastError().Value);
                Marshal.FreeHGlobal(m_Data);
                m_Data = IntPtr.Zero;
            }
        }

        public bool IsValid
        {
            get { return m_NativePointer != IntPtr.Zero; }
        }

        public PDFRenderer Renderer
        {
            get
            {
                if (m_Renderer == null)
                {
                    m_Renderer = new PDFRenderer();
                }
                return m_Renderer;
            }
        }

        internal IntPtr NativePointer
        {
            get
            {
                if (m_NativePointer == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("PDFDocument", "The document is not loaded or was disposed.");
                }
                return m_NativePointer;
            }
        }

        public int GetPageCount()
        {
            return IsValid ? PDFium.FPDF_GetPageCount(m_NativePointer) : 0;
        }

        internal void AddPage(PDFPage page)
        {
            m_Pages.Add(page);
        }

        internal void AddTextPage(PDFTextPage textPage)
        {
            m_TextPages.Add(textPage);
        }

        /// <summary>Closes every page and text page opened on it, then the document.</summary>
        public void Dispose()
        {
            foreach (var textPage in m_TextPages)
            {
                textPage.Dispose();
            }
            m_TextPages.Clear();
            foreach (var page in m_Pages)
            {
                page.Dispose();
            }
            m_Pages.Clear();
            if (m_NativePointer != IntPtr.Zero)
            {
                PDFium.FPDF_CloseDocument(m_NativePointer);
                m_NativePointer = IntPtr.Zero;
            }
            if (m_Data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_Data);
                m_Data = IntPtr.Zero;
            }
        }
    }
}
