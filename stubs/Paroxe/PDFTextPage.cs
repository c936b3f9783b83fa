// Stands in for Paroxe.PdfRenderer.PDFTextPage: PDFium's text of one page (characters, text,
// search, the boxes of a character run).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFTextPage : IDisposable
    {
        private IntPtr m_NativePointer;

        internal PDFTextPage(PDFPage page)
        {
            m_NativePointer = PDFium.FPDFText_LoadPage(page.NativePointer);
            if (m_NativePointer == IntPtr.Zero)
            {
                throw new InvalidOperationException("PDFium could not load the page's text.");
            }
            page.Document.AddTextPage(this);
        }

        private IntPtr NativePointer
        {
            get
            {
                if (m_NativePointer == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("PDFTextPage");
                }
                return m_NativePointer;
            }
        }

        public int CountChars()
        {
            return PDFium.FPDFText_CountChars(NativePointer);
        }

        /// <summary>count characters from startIndex, without the terminating NUL.</summary>
        public unsafe string GetText(int startIndex, int count)
        {
            if (count <= 0)
            {
                return string.Empty;
            }
            var buffer = new ushort[count + 1];
            int written;
            fixed (ushort* p = buffer)
            {
                written = PDFium.FPDFText_GetText(NativePointer, startIndex, count, p);
            }
            var chars = new char[Math.Max(written - 1, 0)];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)buffer[i];
            }
            return new string(chars);
        }

        /// <summary>Every match of searchText from startIndex on, in page order.</summary>
        public IList<PDFSearchResult> Search(string searchText, PDFSearchHandle.MatchOption flags = PDFSearchHandle.MatchOption.NONE, int startIndex = 0)
        {
            var results = new List<PDFSearchResult>();
            if (string.IsNullOrEmpty(searchText))
            {
                return results;
            }
            IntPtr handle = PDFium.FPDFText_FindStart(NativePointer, searchText, new System.Runtime.InteropServices.CULong((uint)flags), startIndex);
            if (handle == IntPtr.Zero)
            {
                return results;
            }
            while (PDFium.FPDFText_FindNext(handle) != 0)
            {
                results.Add(new PDFSearchResult(PDFium.FPDFText_GetSchResultIndex(handle), PDFium.FPDFText_GetSchCount(handle)));
            }
            PDFium.FPDFText_FindClose(handle);
            return results;
        }

        /// <summary>Counts the boxes covering count characters from startIndex; GetRect reads them.</summary>
        public int CountRects(int startIndex, int count)
        {
            return PDFium.FPDFText_CountRects(NativePointer, startIndex, count);
        }

        /// <summary>
        /// Box rectIndex of the last CountRects, in page points (y up): x = left, y = top, and the
        /// height reaches down from the top.
        /// </summary>
        public Rect GetRect(int rectIndex)
        {
            double left, top, right, bottom;
            if (PDFium.FPDFText_GetRect(NativePointer, rectIndex, out left, out top, out right, out bottom) == 0)
            {
                return new Rect(0, 0, 0, 0);
            }
            return new Rect((float)left, (float)top, Mathf.Abs((float)(right - left)), Mathf.Abs((float)(top - bottom)));
        }

        public void Dispose()
        {
            if (m_NativePointer != IntPtr.Zero)
            {
                PDFium.FPDFText_ClosePage(m_NativePointer);
                m_NativePointer = IntPtr.Zero;
            }
        }
    }
}
