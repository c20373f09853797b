/*
 * One favorite with an id, a name and latex items; LatexItems starts empty so parsers can append
 * to it directly.
 */
using System.Collections.Generic;

namespace GarneLor.Metadata
{
    public class KbFavoriteItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<KbLatexItem> LatexItems { get; set; }

        public KbFavoriteItem()
        {
            LatexItems = new List<KbLatexItem>();
        }
    }
}
