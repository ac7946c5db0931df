using System.Collections.Generic;

namespace SimSziBuilder.SziWriter
{
    /// <summary>
    /// The Deep Zoom levels of an image, indexed by level: level 0 is 1x1 pixel, each level is
    /// half of the one above rounded up, and the last level is the full size.
    /// </summary>
    public class PyramidLayout
    {
        public List<PyramidLevel> Pyramid { get; private set; }

        public PyramidLayout(int width, int height, int tileSize)
        {
            Pyramid = new List<PyramidLevel>();
            while (true)
            {
                Pyramid.Insert(0, new PyramidLevel
                {
                    width = width,
                    height = height,
                    numCol = (width + tileSize - 1) / tileSize,
                    numRow = (height + tileSize - 1) / tileSize
                });
                if (width == 1 && height == 1)
                    break;
                width = (width + 1) / 2;
                height = (height + 1) / 2;
            }
        }
    }

    public class PyramidLevel
    {
        public int width;
        public int height;
        public int numCol;
        public int numRow;
    }
}
