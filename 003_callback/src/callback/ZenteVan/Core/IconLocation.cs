/*
 * Describes where an icon comes from as a location, an index and GIL output flags. IsValid needs a
 * non-blank Location.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class IconLocation
    {
        public virtual String Location { get; set; }
        public virtual Int32 Index { get; set; }
        public virtual GILOUT Options { get; set; }

        internal Boolean IsValid => !String.IsNullOrWhiteSpace(Location);

        internal void Normalize()
        {
            // A "*" location ORs the per-class, not-a-filename and no-shield flags into Options,
            // keeping any bits already set.
            if (Conversions.EqualsIgnoreCase(Location, "*", false))
                Options |= GILOUT.GIL_PERCLASS | GILOUT.GIL_NOTFILENAME | GILOUT.GIL_FORCENOSHIELD;
        }

    }

}
