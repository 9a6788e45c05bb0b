/*
 * A KeyShellItemId holding a Guid. Value unboxes the base value, so the data's type byte must mark
 * a Guid for it to succeed.
 */
using System;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class GuidKeyShellItemId : KeyShellItemId
    {
        public GuidKeyShellItemId(Guid value)
            : base(value)
        { }

        public GuidKeyShellItemId(Byte[] data)
            : base(data)
        {
            if (data is null)
                throw new ArgumentNullException(nameof(data));
        }

        public new Guid Value => (Guid)base.Value;

    }

}
