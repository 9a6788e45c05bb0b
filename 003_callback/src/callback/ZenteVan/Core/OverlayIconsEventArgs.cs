/*
 * Event data for overlay icon requests. The base class carries the icon number and cookie, plus
 * the Handled flag from HandledEventArgs. The get-info variant adds IconPath and IconIndex for a
 * handler to fill in. Both constructors are internal, so handlers receive these objects and do not
 * create them.
 */
using System.ComponentModel;

namespace callback.ZenteVan.Core
{
    public class OverlayIconsEventArgs : HandledEventArgs
    {
        internal OverlayIconsEventArgs(int iconNumber, long cookie)
        {
            IconNumber = iconNumber;
            Cookie = cookie;
        }

        public long Cookie { get; }

        public int IconNumber { get; }
    }

    public class OverlayIconsGetOverlayInfoEventArgs : OverlayIconsEventArgs
    {
        internal OverlayIconsGetOverlayInfoEventArgs(int iconNumber, long cookie)
            : base(iconNumber, cookie)
        {
        }

        public string IconPath { get; set; }

        public int IconIndex { get; set; }
    }
}
