using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// A column of a shell view, as read from and written to its column manager. Setting any of
    /// the column's values marks it as changed.
    /// </summary>
    public class ShellColumn
    {
        private string _name;
        private CM_STATE _state;
        private int _width;
        private int _defaultWidth;
        private int _idealWidth;

        public ShellColumn(PropertyKey propertyKey)
        {
            PropertyKey = propertyKey;
        }

        public PropertyKey PropertyKey { get; }

        public string Name
        {
            get => _name;
            set { _name = value; HasChanged = true; }
        }

        public CM_STATE State
        {
            get => _state;
            set { _state = value; HasChanged = true; }
        }

        public int Width
        {
            get => _width;
            set { _width = value; HasChanged = true; }
        }

        public int DefaultWidth
        {
            get => _defaultWidth;
            set { _defaultWidth = value; HasChanged = true; }
        }

        public int IdealWidth
        {
            get => _idealWidth;
            set { _idealWidth = value; HasChanged = true; }
        }

        public bool HasChanged { get; internal set; }

        /// <summary>
        /// Gets or sets whether the column was taken out of the view's visible columns.
        /// </summary>
        public bool IsDeleted { get; internal set; }

        /// <summary>
        /// Gets or sets whether the column was added to the view's visible columns.
        /// </summary>
        public bool IsNew { get; internal set; }
    }
}
