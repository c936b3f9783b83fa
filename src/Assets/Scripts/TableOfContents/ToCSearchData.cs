namespace Assets.Scripts.TableOfContents
{
    /// <summary>
    /// Where a mark's opening tag sits in the raw text ('&lt;' to '&gt;') and the id written in it.
    /// </summary>
    public class ToCSearchData
    {
        public ToCSearchData(int startIndex, int endIndex, string id)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
            Id = id;
        }

        public int StartIndex { get; private set; }
        public int EndIndex { get; private set; }
        public string Id { get; private set; }
    }
}
