using System.Collections.Generic;

namespace SimSziBuilder.Models
{
    /// <summary>
    /// One base-level tile: its address, size and the image pieces drawn on it in list order.
    /// </summary>
    public class Tile
    {
        public int AddressX { get; set; }
        public int AddressY { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string XyAddress { get; set; }
        public List<SourceImage> SourceImages { get; set; }

        public Tile()
        {
            this.SourceImages = new List<SourceImage>();
        }
    }
}
