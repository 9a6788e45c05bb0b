/*
 * A KeyShellItemId for pointer-sized keys. It exposes the stored value both as an IntPtr and as a
 * raw Int64 read from offset 4.
 */
using System;
using System.Runtime.InteropServices;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class IntPtrKeyShellItemId : KeyShellItemId
    {
        public IntPtrKeyShellItemId(IntPtr value)
            : base(value)
        { }

        public IntPtrKeyShellItemId(Byte[] data)
            : base(data)
        {
            if (data is null)
                throw new ArgumentNullException(nameof(data));

            // Arrays shorter than 10 bytes are rejected, and this check runs after the base
            // constructor has already received data.
            if (data.Length < 10)
                throw new ArgumentException(null, nameof(data));
        }

        public Int64 Int64Value => BitConverter.ToInt64(Data, 4);

        public new IntPtr Value
        {
            get
            {
                // Accepts whichever boxed type the base produced. IntPtr, Int32 and Int64 are
                // converted, and any other type gives IntPtr.Zero.
                var v = base.Value;
                if (v is IntPtr ptr)
                    return ptr;
                else if (v is Int32 i32)
                    return new IntPtr(i32);
                else if (v is Int64 i64)
                    return new IntPtr(i64);
                else
                    return IntPtr.Zero;
            }
        }
    }

}
