using System.Drawing;

namespace ColourScheme
{
    /// <summary>
    /// The colours the nesting views draw with.
    /// </summary>
    public static class ColourScheme
    {
        /// <summary>
        /// The colour of a part's loose lines and arcs, which are drawn but not cut as an outline.
        /// </summary>
        public static readonly Color GSPartOutline = Color.LightGray;
    }
}
