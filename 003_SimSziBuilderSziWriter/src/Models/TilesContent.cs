using System.Collections.Generic;

namespace SimSziBuilder.Models
{
    /// <summary>
    /// The collage size and its base-level tiles, keyed by "x_y".
    /// </summary>
    public class TilesContent
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public Dictionary<string, Tile> Tiles { get; set; }

        public TilesContent()
        {
            this.Tiles = new Dictionary<string, Tile>();
        }
    }
}
