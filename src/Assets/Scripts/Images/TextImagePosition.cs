namespace Assets.Scripts.Images
{
    /// <summary>
    /// Immutable record of where an image sits in the laid-out document: its sprite name and its
    /// top and bottom, measured down from the document's top across pages.
    /// </summary>
    public class TextImagePosition
    {
        public TextImagePosition(string imageName, float positionYStart, float positionYStop)
        {
            ImageName = imageName;
            PositionYStart = positionYStart;
            PositionYStop = positionYStop;
        }

        public string ImageName { get; private set; }
        public float PositionYStart { get; private set; }
        public float PositionYStop { get; private set; }
    }
}
