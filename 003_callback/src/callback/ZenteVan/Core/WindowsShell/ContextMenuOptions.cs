/*
 * Collects options for querying, showing and invoking a shell context menu. The constructor sets
 * only the show command and the query flags; every other property starts at its type's default
 * value, such as zero, null or false.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    public class ContextMenuOptions
    {
        public ContextMenuOptions()
        {
            this.InvokeCommandShow = SW.SW_SHOWNORMAL;
            this.QueryContextMenuFlags = CMF.CMF_NORMAL;
        }

        public virtual CMF QueryContextMenuFlags { get; set; }

        public virtual object Site { get; set; }

        public virtual System.IntPtr Hwnd { get; set; }

        public virtual TPM TrackPopupMenuFlags { get; set; }

        public virtual int TrackPopupMenuX { get; set; }

        public virtual int TrackPopupMenuY { get; set; }

        public virtual CMIC_MASK InvokeCommandFlags { get; set; }

        public virtual POINT? InvokeCommandPoint { get; set; }

        public virtual SW InvokeCommandShow { get; set; }
        
        public virtual bool ExtractMenu { get; set; }
    }
}
