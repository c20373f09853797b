/*
 * A latex entry holding its id and the latex text as plain strings.
 */
namespace GarneLor.Metadata
{
    public class KbLatexItem
    {
        public string Id { get; set; }

        public string Latex { get; set; }
    }
}
