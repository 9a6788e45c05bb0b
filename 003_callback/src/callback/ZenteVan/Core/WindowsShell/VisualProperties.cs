using System;
using System.ComponentModel;
using IVisualProperties = ShellN.IVisualProperties;
using ShellN;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>
    /// Provides an interface that enables the browser to ask an object for various colors, bitmaps, and font information.
    /// </summary>
    public class VisualProperties
    {
        internal IVisualProperties _props;

        /// <summary>
        /// Gets a VisualProperties object from a native object.
        /// </summary>
        /// <param name="obj">The native shell object.</param>
        /// <returns>A VisualProperties object.</returns>
        public static VisualProperties FromNativeObject(object obj)
        {
            if (obj is VisualProperties view) return view;
            if (obj is IVisualProperties props) return new VisualProperties(props);
            return null;
        }

        internal VisualProperties(IVisualProperties props)
        {
            _props = props;
        }

        /// <summary>
        /// Gets the native object as an object.
        /// </summary>
        [Browsable(false)]
        public object NativeObject => _props;

        /// <summary>
        /// Gets a color.
        /// </summary>
        /// <param name="flags">The color to get.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>The color, or null if an error occurred.</returns>
        public int? GetColor(VPCOLORFLAGS flags, bool throwOnError = false)
        {
            // The native color is unsigned and cast to int, so high-bit values come out negative.
            var hr = _props.GetColor(flags, out var color); 
            // This defaults to not throwing, so a failure gives null.
            hr.ThrowOnError(throwOnError);
            if (hr.IsError) return null;
            return (int)color;
        }

        /// <summary>
        /// Sets a color.
        /// </summary>
        /// <param name="flags">The color to set.</param>
        /// <param name="color">The color value.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        public void SetColor(VPCOLORFLAGS flags, int color, bool throwOnError = true)
        {
            // The int is reinterpreted as uint, so negative values reverse the cast that GetColor
            // makes.
            _props.SetColor(flags, (uint)color).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Gets the font.
        /// </summary>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>The font, or null if an error occurred.</returns>
        public LOGFONT? GetFont(bool throwOnError = false)
        {
            var hr = _props.GetFont(out var font); 
            hr.ThrowOnError(throwOnError);
            if (hr.IsError) return null;
            return font;
        }

        /// <summary>
        /// Sets the font.
        /// </summary>
        /// <param name="font">The font.</param>
        /// <param name="redraw">True to redraw the view.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        public void SetColor(LOGFONT font, bool redraw = true, bool throwOnError = true)
        {
            // The font is passed by reference; redraw chooses whether the view repaints straight
            // away.
            _props.SetFont(ref font, redraw).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Gets the item height.
        /// </summary>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>The item height, or null if an error occurred.</returns>
        /// <remarks>
        /// Gets the height of an item in the view window; that is, the distance between the top of one item and the top of the next.
        /// </remarks>
        public int? GetItemHeight(bool throwOnError = false)
        {
            var hr = _props.GetItemHeight(out var height);
            hr.ThrowOnError(throwOnError);
            // A failed HRESULT gives null when throwOnError is false.
            if (hr.IsError) return null;
            return height;
        }

        /// <summary>
        /// Sets the item height.
        /// </summary>
        /// <param name="height">The item height.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        public void SetItemHeight(int height, bool throwOnError = true)
        {
            _props.SetItemHeight(height).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Sets the theme.
        /// </summary>
        /// <param name="subAppName">The application name.</param>
        /// <param name="subIdList">The list of class names.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        public void SetTheme(string subAppName, string subIdList, bool throwOnError = true)
        {
            _props.SetTheme(subAppName, subIdList).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Sets the watermark.
        /// </summary>
        /// <param name="bitmapHandle">The bitmap handle.</param>
        /// <param name="flags">Watermark flags.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        public void SetWatermark(IntPtr bitmapHandle, VPWATERMARKFLAGS flags = VPWATERMARKFLAGS.VPWF_DEFAULT, bool throwOnError = true)
        {
            _props.SetWatermark(bitmapHandle, flags).ThrowOnError(throwOnError);
        }
    }
}
