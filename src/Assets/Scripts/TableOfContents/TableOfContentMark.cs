namespace Assets.Scripts.TableOfContents
{
    /// <summary>
    /// One table-of-contents entry: the id in the text's link tags and the caption shown for it.
    /// </summary>
    public class TableOfContentMark
    {
        public TableOfContentMark(int id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public int Id { get; private set; }
        public string Caption { get; set; }
    }
}
