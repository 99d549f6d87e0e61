namespace Selrodex.UnifiedClient.SharedUI.Components.Call.GridLayout
{
    /// <summary>
    /// Class used to calculate the grid properties.
    /// </summary>
    internal static class GridHelper
    {
        /// <summary>
        /// Calculate the properties of the grid based off of the dimensions of the grid.
        /// </summary>
        /// <param name="width">The width of the grid.</param>
        /// <param name="height">The height of the grid.</param>
        /// <param name="numItems">The number of items to fit in the grid.</param>
        /// <returns>Properties containing the number of rows and number of columns.</returns>
        public static GridProperties CalculateGridProperties(int width, int height, int numItems)
        {
            if (width <= 0 || height <= 0 || numItems <= 0)
            {
                return new GridProperties(0, 0);
            }

            double aspectRatio = (double)width / (double)height;

            double cols = System.Math.Sqrt(numItems * aspectRatio);
            double rows = System.Math.Ceiling(numItems / cols);
            double colsForRows = System.Math.Ceiling(numItems / rows);

            while (rows * aspectRatio < colsForRows)
            {
                ++rows;
                colsForRows = System.Math.Ceiling(numItems / rows);
            }

            double itemHeight = height / rows;

            double rows2 = System.Math.Ceiling(cols);
            double cols2 = System.Math.Ceiling(numItems / rows2);

            while (rows2 < cols2 * aspectRatio)
            {
                ++rows2;
                cols2 = System.Math.Ceiling(numItems / rows2);
            }

            double itemWidth = width / rows2;

            int numRows = itemHeight < itemWidth ? System.Convert.ToInt32(cols2) : System.Convert.ToInt32(rows);
            int numCols = itemHeight < itemWidth ? System.Convert.ToInt32(rows2) : System.Convert.ToInt32(colsForRows);

            return new GridProperties(numRows, numCols);
        }

        /// <summary>
        /// Grid properties.
        /// </summary>
        /// <param name="NumRows">The number of rows in the grid.</param>
        /// <param name="NumColumns">The number of columns in the grid.</param>
        public record GridProperties(int NumRows, int NumColumns);
    }
}
