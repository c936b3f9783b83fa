// Stands in for the native layer of Paroxe PDF Renderer: the PDFium calls its classes make, bound
// by DllImport("pdfium") to libpdfium.so from the bblanchon.PDFium.Linux package (the build copies
// runtimes/<rid>/native/libpdfium.so to bin; the host finds it through the app's deps.json).
using System;
using System.Runtime.InteropServices;

namespace Paroxe.PdfRenderer
{
    /// <summary>
    /// Declares the native PDFium entry points for documents, pages, bitmaps and page text, all
    /// bound through DllImport to the library named pdfium; EnsureInitialized calls
    /// FPDF_InitLibrary under a lock, so concurrent first callers still initialize the library at
    /// most once per process.
    /// </summary>
    internal static unsafe class PDFium
    {
        private const string Lib = "pdfium";

        public const int FPDF_ANNOT = 0x01;

        private static readonly object initLock = new object();
        private static bool initialized;

        /// <summary>FPDF_InitLibrary once per process, before the first document.</summary>
        public static void EnsureInitialized()
        {
            lock (initLock)
            {
                if (!initialized)
                {
                    FPDF_InitLibrary();
                    initialized = true;
                }
            }
        }

        [DllImport(Lib)] public static extern void FPDF_InitLibrary();
        [DllImport(Lib)] public static extern CULong FPDF_GetLastError();

        [DllImport(Lib)] public static extern IntPtr FPDF_LoadMemDocument(IntPtr data_buf, int size, [MarshalAs(UnmanagedType.LPStr)] string password);
        [DllImport(Lib)] public static extern void FPDF_CloseDocument(IntPtr document);
        [DllImport(Lib)] public static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport(Lib)] public static extern IntPtr FPDF_LoadPage(IntPtr document, int page_index);
        [DllImport(Lib)] public static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Lib)] public static extern float FPDF_GetPageWidthF(IntPtr page);
        [DllImport(Lib)] public static extern float FPDF_GetPageHeightF(IntPtr page);
        [DllImport(Lib)] public static extern int FPDF_PageToDevice(IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, double page_x, double page_y, out int device_x, out int device_y);
        [DllImport(Lib)] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);

        [DllImport(Lib)] public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);
        [DllImport(Lib)] public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, CULong color);
        [DllImport(Lib)] public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
        [DllImport(Lib)] public static extern int FPDFBitmap_GetStride(IntPtr bitmap);
        [DllImport(Lib)] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport(Lib)] public static extern IntPtr FPDFText_LoadPage(IntPtr page);
        [DllImport(Lib)] public static extern void FPDFText_ClosePage(IntPtr text_page);
        [DllImport(Lib)] public static extern int FPDFText_CountChars(IntPtr text_page);
        [DllImport(Lib)] public static extern int FPDFText_GetText(IntPtr text_page, int start_index, int count, ushort* result);
        [DllImport(Lib)] public static extern int FPDFText_CountRects(IntPtr text_page, int start_index, int count);
        [DllImport(Lib)] public static extern int FPDFText_GetRect(IntPtr text_page, int rect_index, out double left, out double top, out double right, out double bottom);
        [DllImport(Lib)] public static extern IntPtr FPDFText_FindStart(IntPtr text_page, [MarshalAs(UnmanagedType.LPWStr)] string findwhat, CULong flags, int start_index);
        [DllImport(Lib)] public static extern int FPDFText_FindNext(IntPtr handle);
        [DllImport(Lib)] public static extern int FPDFText_GetSchResultIndex(IntPtr handle);
        [DllImport(Lib)] public static extern int FPDFText_GetSchCount(IntPtr handle);
        [DllImport(Lib)] public static extern void FPDFText_FindClose(IntPtr handle);
    }
}
