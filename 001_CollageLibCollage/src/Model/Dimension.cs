/*
 * Result of the layout pass: collage size, and for each row in order its image count and tallest
 * scaled height.
 */
using System.Collections.Generic;

namespace CollageLib.Collage.Model
{
    public class Dimension
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public List<int> NumberOfImagesInRow { get; set; }
        public List<int> RowHeights { get; set; }

        public Dimension()
        {
            this.NumberOfImagesInRow = new List<int>();
            this.RowHeights = new List<int>();
        }
    }
}
