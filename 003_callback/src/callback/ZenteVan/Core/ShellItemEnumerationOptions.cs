namespace callback.ZenteVan.Core {
    using System;
    using System.Linq.Expressions;
    using callback.ZenteVan.Core.Ipc;
    using callback.ZenteVan.Core.Utilities;
    using callback.ZenteVan.Core.WindowsShell;

    /// <summary>
    /// Provide options for item enumeration.
    /// </summary>
    public class ShellItemEnumerationOptions {

        /// <summary>
        /// Types of objects to include in the enumeration.
        /// </summary>
        public virtual SHCONTF Types { get; set; }

        /// <summary>
        /// If the enumeration displays a UI, the hwnd of the owner window.
        /// </summary>
        public virtual IntPtr Hwnd { get; set; }
    }
}
