/// <summary>
/// One search match: the item, the matched image, an integer score and a bounding box. All are set
/// once by the constructor and exposed through read-only properties.
/// </summary>
public class CraftARSearchResult
{
    private CraftARImage matchedImage;
    private CraftARItem item;
    private int score;
    private CraftARBoundingBox boundingBox;

    /// <summary>
    /// Four corners stored as separate x and y floats, in the order top-left, top-right,
    /// bottom-right, bottom-left.
    /// </summary>
    public class CraftARBoundingBox
    {
        public float topLeftX;
        public float topLeftY;
        public float topRightX;
        public float topRightY;
        public float bottomRightX;
        public float bottomRightY;
        public float bottomLeftX;
        public float bottomLeftY;
    }

    public CraftARSearchResult (CraftARItem item, CraftARImage matchedImage, int score, CraftARBoundingBox boundingBox)
    {
        this.matchedImage = matchedImage;
        this.item = item;
        this.score = score;
        this.boundingBox = boundingBox;
    }

    public CraftARImage MatchedImage {
        get {
            return matchedImage;
        }
    }

    public CraftARItem Item {
        get {
            return item;
        }
    }

    public int Score {
        get {
            return score;
        }
    }

    public CraftARBoundingBox BoundingBox {
        get {
            return boundingBox;
        }
    }
}
