/*
 * A serializable integer width and height with a shared zero Empty value. IsEmpty holds only when
 * both are zero, and a size can be built from a point's coordinates.
 */
using System.ComponentModel;

namespace callback.ZenteVan.Core.WindowsShell
{
    [System.Serializable]
    public struct Size
    {
        public static readonly Size Empty = new Size();

        private int width;
        private int height;

        [Browsable(false)]
        public bool IsEmpty => width == 0 && height == 0;
        public int Width { get => width; set => width = value; }
        public int Height { get => height; set => height = value; }
        /// <summary>
        /// X becomes Width and Y becomes Height, so Point(5,2) gives the size 5 by 2.
        /// </summary>
        public Size(Point pt)
        {
            width = pt.X;
            height = pt.Y;
        }
        public Size(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
