/*
 * Groups cut and attach geometry models, optionally flagged as a named block.
 */
namespace Import
{
    internal class CategorisedModel
    {
        public Model _cutGeometry;
        public Model _attachGeometry;
        public bool _bIsBlock = false;
        public string _blockName = "";
    }
}
