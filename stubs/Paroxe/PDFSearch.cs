// Stands in for Paroxe.PdfRenderer.PDFSearchHandle (its match options; PDFTextPage.Search runs
// the PDFium search) and PDFSearchResult (one match: first character and length).
namespace Paroxe.PdfRenderer
{
    public class PDFSearchHandle
    {
        public enum MatchOption
        {
            NONE = 0
        }
    }

    public struct PDFSearchResult
    {
        private readonly int m_StartIndex;
        private readonly int m_Count;

        public PDFSearchResult(int startIndex, int count)
        {
            m_StartIndex = startIndex;
            m_Count = count;
        }

        public int StartIndex
        {
            get { return m_StartIndex; }
        }

        public int Count
        {
            get { return m_Count; }
        }
    }
}
