/*
 * A KeyShellItemId for an Int16 key, built either from a value or from existing id bytes.
 */
using System;
using System.Runtime.InteropServices;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class Int16KeyShellItemId : KeyShellItemId
    {
        public Int16KeyShellItemId(Int16 value)
            : base(value)
        { }

        public Int16KeyShellItemId(Byte[] data)
            : base(data)
        {
            if (data is null)
                throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// Unboxes base.Value, so the type byte must mark Int16.
        /// </summary>
        public new Int16 Value => (Int16)base.Value!;
    }

}
