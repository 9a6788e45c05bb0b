/*
 * Wraps a block of COM task memory together with its byte size, so that structures, strings and
 * arrays can be passed to native code as pointers. The constructors either allocate and fill the
 * block, allocate an empty block, or adopt a pointer allocated elsewhere. Replace can overwrite or
 * swap the block. Dispose or the finalizer frees it with FreeCoTaskMem. The static helpers give
 * the same allocate and free steps to code that holds a raw IntPtr.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace ShellN;

internal class ComMemory : IDisposable
{
    public ComMemory(object structure)
    {
        // A null structure leaves Size at 0 and the pointer at zero, so Pointer returns
        // IntPtr.Zero without throwing.
        if (structure is not null)
        {
            if (structure is byte[] ba)
            {
                Size = ba.Length;
                _pointer = Marshal.AllocCoTaskMem(Size);
                Marshal.Copy(ba, 0, _pointer, Size);
                return;
            }

            if (structure is Array a)
            {
                if (a.Rank != 1) throw new ArgumentException(null, nameof(structure));

                // Elements are laid out back to back: three elements of an 8-byte struct give Size
                // 24, with element i written at offset i * 8.
                var itemSize = Marshal.SizeOf(a.GetType().GetElementType()!);
                var count = a.GetLength(0);
                Size = itemSize * count;
                _pointer = Marshal.AllocCoTaskMem(Size);
                for (var i = 0; i < count; i++) Marshal.StructureToPtr(a.GetValue(i)!, _pointer + (i * itemSize), false);

                return;
            }

            if (structure is string s)
            {
                // For "abc" this gives (3 + 1) * 2 = 8 bytes, which counts the two-byte terminator
                // that StringToCoTaskMemUni appends.
                Size = (s.Length + 1) * 2;  //UniCode double the memory needed.
                _pointer = Marshal.StringToCoTaskMemUni(s);
                return;
            }

            Size = Marshal.SizeOf(structure);
            _pointer = Marshal.AllocCoTaskMem(Size);
            Marshal.StructureToPtr(structure, _pointer, false);
        }
    }

    public ComMemory(uint size) : this((int)size)
    {
    }

    public ComMemory(int size)
    {
        Size = size;
        // A zero or negative size allocates nothing, and Pointer then returns IntPtr.Zero.
        if (size > 0) _pointer = Marshal.AllocCoTaskMem(size);
    }

    public ComMemory(IntPtr pointer, int size = 0)
    {
        Replace(pointer, size);
    }

    public int Size { get; protected set; }

    public IntPtr Pointer
    {
        get
        {
            var p = _pointer;
            // A zero pointer with a nonzero Size means Dispose has already freed the block.
            if (p == IntPtr.Zero && Size != 0) throw new ObjectDisposedException(nameof(Pointer));
            return p;
        }
    }

    public T ToStructure<T>()
    {
        return Marshal.PtrToStructure<T>(Pointer);
    }

    public byte[] ToArray()
    {
        var buffer = new byte[Size];
        Marshal.Copy(Pointer, buffer, 0, buffer.Length);
        return buffer;
    }

    /// <summary>
    /// Writes into the current block in place, so the block must already hold at least
    /// Marshal.SizeOf(structure) bytes.
    /// </summary>
    public virtual void Replace(object structure)
    {
        Marshal.StructureToPtr(structure, _pointer, false);
    }

    public void Replace(IntPtr pointer, uint size)
    {
        Replace(pointer, (int)size);
    }

    /// <summary>
    /// The adopted pointer becomes owned by this instance, and Dispose will release it with
    /// FreeCoTaskMem.
    /// </summary>
    public virtual void Replace(IntPtr pointer, int size)
    {
        _pointer = pointer;
        Size = size;
    }

    public static void Free(ref IntPtr ptr)
    {
        // The caller's variable is zeroed before freeing, so a second call finds zero and frees
        // nothing.
        var p = Interlocked.Exchange(ref ptr, IntPtr.Zero);
        if (p == IntPtr.Zero) return;
        Marshal.FreeCoTaskMem(p);
    }

    public static IntPtr AllocAndCopy(object structure)
    {
        // The caller owns the returned block and can release it with Free.
        var p = Marshal.AllocCoTaskMem(Marshal.SizeOf(structure));
        Marshal.StructureToPtr(structure, p, false);
        return p;
    }

    #region IDisposable Support

    private IntPtr _pointer;

    protected virtual void Dispose(bool disposing)
    {
        // Exchanging to zero first means a repeated Dispose, or the finalizer after Dispose, frees
        // nothing.
        var p = Interlocked.Exchange(ref _pointer, IntPtr.Zero);
        if (p != IntPtr.Zero) Marshal.FreeCoTaskMem(p);
    }

    ~ComMemory()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}

internal class ComMemory<T> : ComMemory
{
    public ComMemory(T structure) : base(structure)
    {
    }

    /// <summary>
    /// Reads the block back as T.
    /// </summary>
    public T ToStructure()
    {
        return Marshal.PtrToStructure<T>(Pointer);
    }
}
