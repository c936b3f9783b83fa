/*
 * Holds a start index, an end index and a sprite name that are fixed at construction, since the
 * private setters keep them read-only outside the class.
 */
namespace Assets.Scripts.Images
{
    public class ImageSpriteSearchResult
    {
        public ImageSpriteSearchResult(int startIndex, int endIndex, string spriteName)
        {
            EndIndex = endIndex;
            StartIndex = startIndex;
            SpriteName = spriteName;
        }

        public int StartIndex { get; private set; }
        public int EndIndex { get; private set; }
        public string SpriteName { get; private set; }
    }
}
