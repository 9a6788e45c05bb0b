/*
 * A serializable integer point with a shared zero Empty value. IsEmpty is true only at (0,0), and
 * a point can be built from a Size.
 */
using System.ComponentModel;

namespace callback.ZenteVan.Core.WindowsShell
{
    [System.Serializable]
    public struct Point
    {
        public static readonly Point Empty = new Point();

        private int x;
        private int y;

        [Browsable(false)]
        public bool IsEmpty => x == 0 && y == 0;
        public int X { get => x; set => x = value; }
        public int Y { get => y; set => y = value; }
        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// Width becomes X and Height becomes Y, so Size(3,4) gives the point (3,4).
        /// </summary>
        public Point(Size sz)
        {
            x = sz.Width;
            y = sz.Height;
        }
    }
}
