/*
 * A KeyShellItemId for an Int32 key, built either from a value or from existing id bytes.
 */
using System;
using System.Runtime.InteropServices;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class Int32KeyShellItemId : KeyShellItemId
    {
        public Int32KeyShellItemId(Int32 value)
            : base(value)
        { }

        public Int32KeyShellItemId(Byte[] data)
            : base(data)
        {
            if (data is null)
                throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// Unboxes base.Value, so the type byte must mark Int32.
        /// </summary>
        public new Int32 Value => (Int32)base.Value!;
    }

}
