using System.Drawing;

namespace RMS.Printing
{
    /// <summary>
    /// Measure reports the height a fragment needs at a given page width. Draw renders from the
    /// vertical offset and returns the height it used.
    /// </summary>
    public interface IPrintPageFragment
    {
        /// <summary>
        /// Measures the height that this fragment needed
        /// </summary>
        /// <param name="g">Graphic object provided</param>
        /// <returns>The dimenstion that this fragment needed</returns>
        float Measure(Graphics g, float pageWidth);

        /// <summary>
        /// Draw this fragment to graphic object at offset with max pageWidth
        /// </summary>
        /// <param name="g">Graphic object provided</param>
        /// <param name="offset">Start position to draw this fragment</param>
        /// <param name="pageWidth">Max area this fragment can get</param>
        /// <returns>Height that have been drawn</returns>
        float Draw(Graphics g, float offset, float pageWidth);
    }
}
