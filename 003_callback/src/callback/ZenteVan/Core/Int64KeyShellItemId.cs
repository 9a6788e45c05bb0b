/*
 * A KeyShellItemId for an Int64 key, built either from a value or from existing id bytes.
 */
using System;
using System.Runtime.InteropServices;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class Int64KeyShellItemId : KeyShellItemId
    {
        public Int64KeyShellItemId(Int64 value)
            : base(value)
        { }

        public Int64KeyShellItemId(Byte[] data)
            : base(data)
        {
            if (data is null)
                throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// Unboxes base.Value, so the type byte must mark Int64.
        /// </summary>
        public new Int64 Value => (Int64)base.Value!;
    }

}
