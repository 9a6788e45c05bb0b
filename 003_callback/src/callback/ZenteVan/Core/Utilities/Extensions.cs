using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using callback.ZenteVan.Core.WindowsPropertySystem;

namespace callback.ZenteVan.Core.Utilities;

/// <summary>
/// Provides extensions methods to other types.
/// </summary>
public static class Extensions
{
    #region Exceptions

    /// <summary>
    /// Gets a single string containing all the messages of the specified
    /// exception and its inner exceptions, each separated by
    /// <see cref="Environment.NewLine"/>.
    /// </summary>
    /// <param name="exception">
    /// The exception to obtain messages for.
    /// </param>
    /// <returns>
    /// A string containing the messages of the exception and its inner 
    /// exceptions, or null if <paramref name="exception"/> was null.
    /// </returns>
    public static string GetAllMessages(this Exception exception)
    {
        return exception.GetAllMessages(Environment.NewLine);
    }

    /// <summary>
    /// Gets a single string containing all the messages of the specified
    /// exception and its inner exceptions, separated by the specified
    /// separator string.
    /// </summary>
    /// <param name="exception">
    /// The exception to obtain messages for.
    /// </param>
    /// <param name="separator">
    /// The string to separate messages with, or null for no separator.
    /// </param>
    /// <returns>
    /// A string containing the messages of the exception and its inner 
    /// exceptions, or null if <paramref name="exception"/> was null.
    /// </returns>
    public static string GetAllMessages(this Exception exception, string separator)
    {
        if (exception == null)
        {
            return null;
        }
        var message = new StringBuilder();
        AppendMessages(message, exception, separator);
        // Collapses doubled periods across the whole joined text, including inside a single
        // message. The replacement is one pass, so "..." becomes "..", not ".".
        return message.ToString().Replace("..", ".");
    }

    /// <summary>
    /// AggregateException adds only its inner exceptions, not its own summary text. Returning after
    /// the loop keeps its first inner exception, which InnerException also exposes, from being
    /// appended a second time.
    /// </summary>
    private static void AppendMessages(StringBuilder sb, Exception e, string separator)
    {
        if (e == null)
        {
            return;
        }
        if (e is AggregateException aggregateException)
        {
            foreach (var inner in aggregateException.InnerExceptions)
            {
                AppendMessages(sb, inner, separator);
            }
            return;
        }
        // A TargetInvocationException contributes no text of its own, but its inner chain is still
        // followed below.
        if (e is not TargetInvocationException)
        {
            // The separator goes only between messages, never in front of the first. If earlier
            // messages were empty, no separator is added yet.
            if (sb.Length > 0 && separator != null)
            {
                sb.Append(separator);
            }
            sb.Append(e.Message);
        }
        AppendMessages(sb, e.InnerException, separator);
    }

    /// <summary>
    /// Gets the "most interesting" exception for the given situation.  This is
    /// typically, the exception inside a TargetInvocationException.
    /// </summary>
    /// <param name="exception">
    /// The exception to obtain the most interesting exception for.
    /// </param>
    /// <returns>
    /// The most interesting exception for the given situation.
    /// </returns>
    public static Exception GetInterestingException(this Exception exception)
    {
        // Unwraps nested TargetInvocationExceptions repeatedly. One with no inner exception is
        // returned itself, and a null input returns null.
        if (exception is TargetInvocationException
            {
                InnerException: { } innerException
            })
        {
            return innerException.GetInterestingException();
        }
        return exception;
    }

    /// <summary>
    /// Gets the message for the "most interesting" exception for the 
    /// given situation.  This is typically, the exception inside a 
    /// TargetIncovationException.
    /// </summary>
    /// <param name="exception">
    /// The exception to obtain the most interesting exception for.
    /// </param>
    /// <returns>
    /// The message for the most interesting exception for the given 
    /// situation.
    /// </returns>
    public static string GetInterestingExceptionMessage(this Exception exception)
    {
        return exception.GetInterestingException()?.Message;
    }

    /// <summary>
    /// Enumerates all Exceptions in the current Exception an all of its InnerExceptions.
    /// </summary>
    /// <param name="exception">
    /// The Exception to enumerate.
    /// </param>
    /// <returns>
    /// All Exceptions in this Exception and in all of its InnerExceptions.
    /// </returns>
    public static IEnumerable<Exception> EnumerateAllExceptions(this Exception exception)
    {
        // This is a lazy iterator, so nothing runs until enumeration, and a null input yields an
        // empty sequence. Unlike GetAllMessages, wrapper exceptions are yielded themselves as
        // well.
        if (exception == null)
        {
            yield break;
        }
        yield return exception;
        // InnerExceptions is walked instead of InnerException, which would only reach the first
        // inner exception.
        if (exception is AggregateException aggregateException)
        {
            foreach (var inner in aggregateException.InnerExceptions)
            {
                foreach (var enumeratedInner in inner.EnumerateAllExceptions())
                {
                    yield return enumeratedInner;
                }
            }
        }
        else if (exception.InnerException != null)
        {
            foreach (var enumeratedInner in
                exception.InnerException.EnumerateAllExceptions())
            {
                yield return enumeratedInner;
            }
        }
    }

    #endregion

    #region Hexadecimal Formatting

    /// <summary>
    /// Converts an <see cref="IntPtr"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="ptr">
    /// The <see cref="IntPtr"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="IntPtr"/>.
    /// </returns>
    public static string ToHex(this IntPtr ptr)
    {
        // The width follows the process bitness, e.g. 26 gives "0x000000000000001A" in a 64-bit
        // process and "0x0000001A" in a 32-bit one.
        return IntPtr.Size == 8
            ? ptr.ToInt64().ToHex()
            : ptr.ToInt32().ToHex();
    }

    /// <summary>
    /// Converts an <see cref="sbyte"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="sbyte"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="sbyte"/>.
    /// </returns>
    public static string ToHex(this sbyte i)
    {
        // "X1" sets a minimum of one digit, so bytes are not padded: 10 gives "0xA" and 255 gives
        // "0xFF". Negative values print in two's complement, so -1 gives "0xFF".
        return "0x" + i.ToString("X1");
    }

    /// <summary>
    /// Converts an <see cref="sbyte"/>? value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="sbyte"/>? to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="sbyte"/>, or null if <paramref name="i"/> was null.
    /// </returns>
    public static string ToHex(this sbyte? i)
    {
        if (!i.HasValue)
        {
            return null;
        }
        return "0x" + i.Value.ToString("X1");
    }

    /// <summary>
    /// Converts a <see cref="byte"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="byte"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="byte"/>.
    /// </returns>
    public static string ToHex(this byte i)
    {
        return "0x" + i.ToString("X1");
    }

    /// <summary>
    /// Converts a <see cref="byte"/>? value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="byte"/>? to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="byte"/>, or null if <paramref name="i"/> was null.
    /// </returns>
    public static string ToHex(this byte? i)
    {
        if (!i.HasValue)
        {
            return null;
        }
        return "0x" + i.Value.ToString("X1");
    }

    /// <summary>
    /// Converts a <see cref="int"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="int"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="int"/>.
    /// </returns>
    public static string ToHex(this int i)
    {
        // Padded to 8 digits. Negative values print in two's complement, e.g. -1 gives
        // "0xFFFFFFFF".
        return "0x" + i.ToString("X8");
    }

    /// <summary>
    /// Converts a <see cref="int"/>? value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="int"/>? to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="int"/>, or null if <paramref name="i"/> was null.
    /// </returns>
    public static string ToHex(this int? i)
    {
        if (!i.HasValue)
        {
            return null;
        }
        return "0x" + i.Value.ToString("X8");
    }

    /// <summary>
    /// Converts a <see cref="uint"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="uint"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="uint"/>.
    /// </returns>
    public static string ToHex(this uint i)
    {
        return "0x" + i.ToString("X8");
    }

    /// <summary>
    /// Converts a <see cref="uint"/>? value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="uint"/>? to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="uint"/>, or null if <paramref name="i"/> was null.
    /// </returns>
    public static string ToHex(this uint? i)
    {
        if (!i.HasValue)
        {
            return null;
        }
        return "0x" + i.Value.ToString("X8");
    }

    /// <summary>
    /// Converts a <see cref="long"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="long"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="long"/>.
    /// </returns>
    public static string ToHex(this long i)
    {
        // Padded to 16 digits, e.g. 1 gives "0x0000000000000001".
        return "0x" + i.ToString("X16");
    }

    /// <summary>
    /// Converts a <see cref="long"/>? value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="long"/>? to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="long"/>, or null if <paramref name="i"/> was null.
    /// </returns>
    public static string ToHex(this long? i)
    {
        if (!i.HasValue)
        {
            return null;
        }
        return "0x" + i.Value.ToString("X16");
    }

    /// <summary>
    /// Converts a <see cref="ulong"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="ulong"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="ulong"/>.
    /// </returns>
    public static string ToHex(this ulong i)
    {
        return "0x" + i.ToString("X16");
    }

    /// <summary>
    /// Converts a <see cref="ulong"/>? value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="ulong"/>? to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="ulong"/>, or null if <paramref name="i"/> was null.
    /// </returns>
    public static string ToHex(this ulong? i)
    {
        if (!i.HasValue)
        {
            return null;
        }
        return "0x" + i.Value.ToString("X16");
    }

    /// <summary>
    /// Converts a <see cref="short"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="short"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="short"/>.
    /// </returns>
    public static string ToHex(this short i)
    {
        // Padded to 4 digits, e.g. -1 gives "0xFFFF".
        return "0x" + i.ToString("X4");
    }

    /// <summary>
    /// Converts a <see cref="short"/>? value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="short"/>? to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="short"/>, or null if <paramref name="i"/> was null.
    /// </returns>
    public static string ToHex(this short? i)
    {
        if (!i.HasValue)
        {
            return null;
        }
        return "0x" + i.Value.ToString("X4");
    }

    /// <summary>
    /// Converts a <see cref="ushort"/> value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="ushort"/> to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="ushort"/>.
    /// </returns>
    public static string ToHex(this ushort i)
    {
        return "0x" + i.ToString("X4");
    }

    /// <summary>
    /// Converts a <see cref="ushort"/>? value to a hexadecimal string that
    /// represents its numeric value.
    /// </summary>
    /// <param name="i">
    /// The <see cref="ushort"/>? to convert.
    /// </param>
    /// <returns>
    /// A hexadecimal string that represents the numeric value of the given
    /// <see cref="ushort"/>, or null if <paramref name="i"/> was null.
    /// </returns>
    public static string ToHex(this ushort? i)
    {
        if (!i.HasValue)
        {
            return null;
        }
        return "0x" + i.Value.ToString("X4");
    }

    #endregion

    #region Diagnostics

    /// <summary>
    /// Determines whether or not the specified process is Windows Explorer
    /// (explorer.exe).
    /// </summary>
    /// <param name="process">
    /// The process to check.
    /// </param>
    /// <returns>
    /// True if the process is Windows Explorer, otherwise false.
    /// </returns>
    public static bool IsExplorer(this Process process)
    {
        return RestartManager.IsExplorer(process);
    }

    #endregion

    #region Shell Data Objects

    /// <summary>
    /// Creates a shell data object using the specified collection of ID lists.
    /// </summary>
    /// <param name="idLists">
    /// The ID lists to create the shell data object with.
    /// </param>
    /// <param name="inner">
    /// An inner data object to combine the shell ID lists with, or null to use none.
    /// </param>
    /// <param name="throwOnError">
    /// If there is an error, should an exception be thrown?  If false, then null is returned.
    /// </param>
    /// <returns>
    /// A data object created from the collection of ID lists, or null if
    /// <paramref name="throwOnError"/> was false and there was an error.
    /// </returns>
    public static object CreateShellDataObject(this IEnumerable<IWithIdList> idLists,
        IDataObject inner = null,
        bool throwOnError = true)
    {
        return ShellDataObject.CreateShellDataObject(idLists, inner, throwOnError);
    }

    #endregion

    #region Shell Views

    /// <summary>
    /// Opens the shell item with a view.
    /// </summary>
    /// <param name="idList">
    /// The ID list that identifies the item to view.
    /// </param>
    /// <param name="options">
    /// One of the OFASI values. Although this parameter accepts the OFASI_EDIT value, it is not
    /// guaranteed that folders will support the rename operation that editing the item will trigger.
    /// </param>
    /// <param name="throwOnError">
    /// If there is an error accessing the view, should an exception be thrown?
    /// If false, then E_FAIL is returned.
    /// </param>
    /// <returns>
    /// If successful, returns S_OK; otherwise, returns an <see cref="HResult"/>
    /// value indicating failure.
    /// </returns>
    public static int OpenView(this IWithIdList idList,
        callback.ZenteVan.Core.WindowsShell.OFASI options = callback.ZenteVan.Core.WindowsShell.OFASI.OFASI_NONE,
        bool throwOnError = true)
    {
        return callback.ZenteVan.Core.WindowsShell.View.Open(idList, options, throwOnError);
    }

    /// <summary>
    /// Opens the shell item with a view.
    /// </summary>
    /// <param name="pidl">
    /// An absolute PIDL that identifies the item to view.
    /// </param>
    /// <param name="options">
    /// One of the OFASI values. Although this parameter accepts the OFASI_EDIT value, it is not
    /// guaranteed that folders will support the rename operation that editing the item will trigger.
    /// </param>
    /// <param name="throwOnError">
    /// If there is an error accessing the view, should an exception be thrown?
    /// If false, then E_FAIL is returned.
    /// </param>
    /// <returns>
    /// If successful, returns S_OK; otherwise, returns an <see cref="HResult"/>
    /// value indicating failure.
    /// </returns>
    public static int OpenView(
        this nint pidl,
        callback.ZenteVan.Core.WindowsShell.OFASI options = callback.ZenteVan.Core.WindowsShell.OFASI.OFASI_NONE,
        bool throwOnError = true)
    {
        return callback.ZenteVan.Core.WindowsShell.View.Open(pidl, options, throwOnError);
    }

    /// <summary>
    /// Opens the an item of the shell with a view and selects other items of
    /// the shell within that view.
    /// </summary>
    /// <param name="children">
    /// The ID lists of the child items within a shell item to open with
    /// a view and select within that view.
    /// </param>
    /// <param name="options">
    /// One of the OFASI values. Although this parameter accepts the OFASI_EDIT value, it is not
    /// guaranteed that folders will support the rename operation that editing the item will trigger.
    /// </param>
    /// <param name="throwOnError">
    /// If there is an error accessing the view, should an exception be thrown?
    /// If false, then E_FAIL is returned.
    /// </param>
    /// <returns>
    /// If successful, returns S_OK; otherwise, returns an <see cref="HResult"/>
    /// value indicating failure.
    /// </returns>
    public static int OpenViewAndSelect(this IEnumerable<nint> children,
        callback.ZenteVan.Core.WindowsShell.OFASI options = callback.ZenteVan.Core.WindowsShell.OFASI.OFASI_NONE,
        bool throwOnError = true)
    {
        return callback.ZenteVan.Core.WindowsShell.View.OpenAndSelect(children, options, throwOnError);
    }

    /// <summary>
    /// Opens the an item of the shell with a view and selects other items of
    /// the shell within that view.
    /// </summary>
    /// <param name="children">
    /// The ID lists of the child items within a shell item to open with
    /// a view and select within that view.
    /// </param>
    /// <param name="options">
    /// One of the OFASI values. Although this parameter accepts the OFASI_EDIT value, it is not
    /// guaranteed that folders will support the rename operation that editing the item will trigger.
    /// </param>
    /// <param name="throwOnError">
    /// If there is an error accessing the view, should an exception be thrown?
    /// If false, then E_FAIL is returned.
    /// </param>
    /// <returns>
    /// If successful, returns S_OK; otherwise, returns an <see cref="HResult"/>
    /// value indicating failure.
    /// </returns>
    public static int OpenViewAndSelect(
        this IEnumerable<IWithIdList> children,
        callback.ZenteVan.Core.WindowsShell.OFASI options = callback.ZenteVan.Core.WindowsShell.OFASI.OFASI_NONE,
        bool throwOnError = true)
    {
        return callback.ZenteVan.Core.WindowsShell.View.OpenAndSelect(children, options, throwOnError);
    }

    #endregion

    #region Shell ID Lists

    /// <summary>
    /// Provides a pointer to an absolute ID list to an action for the
    /// duration of the action.  Once the action is complete, the pointer is
    /// freed and should no longer be accessed.
    /// </summary>
    /// <param name="idList">
    /// The absolute IDL list to use the pointer of.
    /// </param>
    /// <param name="action">
    /// The action to invoke with the pointer of the provided absolute IDL list.
    /// </param>
    public static void WithPointer(this IWithIdList idList, Action<IntPtr> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }
        // A missing ID list is not skipped: the callback is still invoked, with IntPtr.Zero, so it
        // must accept a null pointer.
        if (idList == null || idList.IdList == null)
        {
            action(IntPtr.Zero);
            return;
        }
        // The copy is owned here and freed with FreeCoTaskMem in the finally block, even if the
        // callback throws. It must not be kept after the callback returns.
        var pointer = idList.IdList.CopyToPointer();
        try
        {
            action(pointer);
        }
        finally
        {
            Marshal.FreeCoTaskMem(pointer);
        }
    }

    /// <summary>
    /// Provides a pointer to an absolute ID list to a func for the
    /// duration of the func.  Once the func is complete, the pointer is
    /// freed and should no longer be accessed.
    /// </summary>
    /// <param name="idList">
    /// The absolute IDL list to use the pointer of.
    /// </param>
    /// <param name="func">
    /// The func to invoke with the pointer of the provided absolute IDL list.
    /// </param>
    public static T WithPointer<T>(this IWithIdList idList, Func<IntPtr, T> func)
    {
        if (func == null)
        {
            throw new ArgumentNullException(nameof(func));
        }
        // As in the Action overload, a missing ID list invokes the callback with IntPtr.Zero.
        if (idList == null || idList.IdList == null)
        {
            return func(IntPtr.Zero);
        }
        // The pointer is freed after the callback's result is computed and before it is returned.
        var pointer = idList.IdList.CopyToPointer();
        try
        {
            return func(pointer);
        }
        finally
        {
            Marshal.FreeCoTaskMem(pointer);
        }
    }

    /// <summary>
    /// Finds the common root in a collection of <see cref="ShellItemIdList"/>
    /// </summary>
    /// <param name="idLists">
    /// The collection of IDLists to find the common root for.
    /// </param>
    /// <returns>
    /// The common root of the provided collection, or null if no commonality exists in the collection.
    /// </returns>
    public static ShellItemIdList GetCommonRoot(this IEnumerable<IWithIdList> idLists)
    {
        // Compares only the first item ID of each list. The result is built from the first list's
        // first ID, and any later list whose first ID differs makes the method return null. An
        // empty sequence returns null, and a null entry throws.
        if (idLists == null)
        {
            throw new ArgumentNullException(nameof(idLists));
        }
        var isDesktopChild = false;
        ShellItemIdList result = null;
        foreach (var idList in idLists)
        {
            if (idList == null || idList.IdList == null)
            {
                throw new ArgumentException(null, nameof(idLists));
            }
            if (result == null)
            {
                if (new ShellItemIdList(new[] { idList.IdList.First() }) is { } absoluteParent)
                {
                    result = absoluteParent.Clone();
                }
                else
                {
                    result = ShellItemIdList.Desktop;
                    isDesktopChild = true;
                }
            }
            else
            {
                if (new ShellItemIdList(new[] { idList.IdList.First() }) is { } otherAbsoluteParent)
                {
                    if (otherAbsoluteParent == result)
                    {
                        continue;
                    }
                    return null;
                }
                if (!isDesktopChild)
                {
                    return null;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Finds the common parent in a collection of <see cref="ShellItemIdList"/>
    /// </summary>
    /// <param name="idLists">
    /// The collection of IDLists to find the common parent for.
    /// </param>
    /// <returns>
    /// The common root of the provided collection, or null if no commonality exists in the collection.
    /// </returns>
    public static ShellItemIdList GetCommonParent(this IEnumerable<IWithIdList> idLists)
    {
        // The first list's Parent becomes the candidate, and every later list must have an equal
        // Parent. For example, A\B\x and A\B\y give A\B, while A\B\x and A\C\y give null. A list
        // with no Parent is accepted only if the first list also had none, in which case Desktop
        // is returned. An empty sequence returns null, and a null entry throws.
        if (idLists == null)
        {
            throw new ArgumentNullException(nameof(idLists));
        }
        var isDesktopChild = false;
        ShellItemIdList result = null;
        foreach (var idList in idLists)
        {
            if (idList == null || idList.IdList == null)
            {
                throw new ArgumentException(null, nameof(idLists));
            }
            if (result == null)
            {
                if (idList.IdList.Parent is { } absoluteParent)
                {
                    result = absoluteParent.Clone();
                }
                else
                {
                    result = ShellItemIdList.Desktop;
                    isDesktopChild = true;
                }
            }
            else
            {
                if (idList.IdList.Parent is { } otherAbsoluteParent)
                {
                    if (otherAbsoluteParent == result)
                    {
                        continue;
                    }
                    // Returns as soon as a mismatch is found; the rest of the sequence is not
                    // enumerated.
                    return null;
                }
                if (!isDesktopChild)
                {
                    return null;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Provides pointers to a collection of absolute ID lists to an action for
    /// the duration of the action.  Once the action is complete, the pointers are
    /// freed and should no longer be accessed.
    /// </summary>
    /// <param name="idLists">
    /// The absolute IDL lists to use the pointers of.
    /// </param>
    /// <param name="action">
    /// The action to invoke with the pointers of the provided absolute IDL lists.
    /// </param>
    public static void WithPointers(this IEnumerable<IWithIdList> idLists, Action<IReadOnlyList<IntPtr>> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }
        // Pointers are collected before the callback runs, so the finally block frees every copy
        // made so far, even if a later CopyToPointer or the callback throws.
        var pointers = new List<IntPtr>();
        try
        {
            // A null sequence is not an error: the callback receives an empty list.
            if (idLists != null)
            {
                foreach (var idList in idLists)
                {
                    if (idList == null || idList.IdList == null)
                    {
                        // A null entry becomes IntPtr.Zero, so pointers[i] still lines up with the
                        // i-th input. Zero entries are skipped when freeing.
                        pointers.Add(IntPtr.Zero);
                    }
                    else
                    {
                        pointers.Add(idList.IdList.CopyToPointer());
                    }
                }
            }
            action(pointers.AsReadOnly());
        }
        finally
        {
            foreach (var pointer in pointers)
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pointer);
                }
            }
        }
    }

    /// <summary>
    /// Provides pointers to a collection of absolute ID lists to a func for
    /// the duration of the func.  Once the func is complete, the pointers are
    /// freed and should no longer be accessed.
    /// </summary>
    /// <param name="idLists">
    /// The absolute IDL lists to use the pointers of.
    /// </param>
    /// <param name="func">
    /// The func to invoke with the pointers of the provided absolute IDL lists.
    /// </param>
    public static T WithPointers<T>(this IEnumerable<IWithIdList> idLists, Func<IReadOnlyList<IntPtr>, T> func)
    {
        if (func == null)
        {
            throw new ArgumentNullException(nameof(func));
        }
        // Same allocation and cleanup rules as the Action overload. The result is returned only
        // after every pointer has been freed.
        var pointers = new List<IntPtr>();
        try
        {
            if (idLists != null)
            {
                foreach (var idList in idLists)
                {
                    if (idList == null || idList.IdList == null)
                    {
                        pointers.Add(IntPtr.Zero);
                    }
                    else
                    {
                        pointers.Add(idList.IdList.CopyToPointer());
                    }
                }
            }
            return func(pointers.AsReadOnly());
        }
        finally
        {
            foreach (var pointer in pointers)
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pointer);
                }
            }
        }
    }

    #endregion

    #region Shell Data Object Formats

    /// <summary>
    /// Adds raw data for the named clipboard format to the set of
    /// <see cref="ShellDataObjectFormat"/>s.
    /// </summary>
    /// <param name="formats">The set of ShellDataObjectFormats to add to.</param>
    /// <param name="format">
    /// The name of the clipboard format, or its numeric value as a string.
    /// </param>
    /// <param name="data">The data to put in the data object.</param>
    public static void AddFormat(this IDataObjectFormats formats, string format, byte[] data)
    {
        if (formats == null)
        {
            throw new ArgumentNullException(nameof(formats));
        }
        if (format == null)
        {
            throw new ArgumentNullException(nameof(format));
        }
        // A purely numeric name is used directly as the format ID, so "15" means format 15. Any
        // other name is registered to obtain its ID.
        if (!int.TryParse(format, out var clipboardFormat))
        {
            clipboardFormat = ShellDataObjectFormat.RegisterClipboardFormat(format);
        }
        formats.AddFormat(clipboardFormat, data);
    }

    /// <summary>
    /// Sets raw data for the given <paramref name="format"/> in the set of
    /// ShellDataObjectFormats.
    /// </summary>
    /// <param name="format">
    /// The clipboard format of the data.
    /// </param>
    /// <param name="data">
    /// The data to put in the data object.
    /// </param>
    public static void AddFormat(this IDataObjectFormats formats, int format, byte[] data)
    {
        if (formats == null)
        {
            throw new ArgumentNullException(nameof(formats));
        }
        formats.SetFormat(format, data);
    }

    /// <summary>
    /// Adds a string value to the set of <see cref="ShellDataObjectFormat"/>s.
    /// </summary>
    /// <param name="format">
    /// The name of the clipboard format that the provided information is for.
    /// </param>
    /// <param name="text">
    /// The text to put in the data object.
    /// </param>
    /// <param name="encoding">
    /// The encoding to encode the text in.
    /// Default is Encoding.Unicode.
    /// </param>
    public static void AddFormat(this IDataObjectFormats formats, string format, string text, Encoding encoding = null)
    {
        if (formats == null)
        {
            throw new ArgumentNullException(nameof(formats));
        }
        if (format == null)
        {
            throw new ArgumentNullException(nameof(format));
        }
        if (text == null)
        {
            throw new ArgumentNullException(nameof(text));
        }
        // The text is already null-checked at this point, so invalid input never leads to a format
        // being registered.
        if (!int.TryParse(format, out var clipboardFormat))
        {
            clipboardFormat = ShellDataObjectFormat.RegisterClipboardFormat(format);
        }
        formats.AddFormat(clipboardFormat, text, encoding);
    }

    /// <summary>
    /// Adds a string value to the set of <see cref="ShellDataObjectFormat"/>s.
    /// </summary>
    /// <param name="format">
    /// The clipboard format that the provided information is for.
    /// </param>
    /// <param name="text">
    /// The text to put in the data object.
    /// </param>
    /// <param name="encoding">
    /// The encoding to encode the text in.
    /// Default is Encoding.Unicode.
    /// </param>
    public static void AddFormat(this IDataObjectFormats formats, int format, string text, Encoding encoding = null)
    {
        if (formats == null)
        {
            throw new ArgumentNullException(nameof(formats));
        }
        if (text == null)
        {
            throw new ArgumentNullException(nameof(text));
        }
        // The default is UTF-16 little-endian. GetBytes adds no byte order mark and no terminating
        // null, so "ab" becomes exactly 4 bytes.
        encoding = encoding ?? Encoding.Unicode;
        var data = encoding.GetBytes(text);
        formats.AddFormat(format, data);
    }

    /// <summary>
    /// Adds a shell data object format of type CF_HDROP,
    /// ready to be pasted into appropriate data objects.
    /// </summary>
    /// <remarks>
    /// To add multiple path names, pass an array or collection of path names as
    /// the <paramref name="strings"/> parameters.
    /// </remarks>
    /// <param name="strings">
    /// An enumeration of strings that represent path names, which can
    /// be directories or files.
    /// </param>
    /// <param name="point">
    /// The mouse position at which the drop occurred.
    /// </param>
    /// <param name="pointInNonClientArea">
    /// Is the specified point in the client area, or the non-client area?
    /// </param>
    public static void AddCF_HDROP(this IDataObjectFormats formats,
        IEnumerable<string> strings,
        callback.ZenteVan.Core.WindowsShell.POINT? point = null,
        bool pointInNonClientArea = false)
    {
        if (formats == null)
        {
            throw new ArgumentNullException(nameof(formats));
        }
        var data = ShellDataObjectFormat.BuildCF_HDROPAsByteArray(
            strings,
            point,
            pointInNonClientArea);
        // A null result from the builder means there is nothing to add, and the set is left
        // unchanged. 15 is the standard numeric ID of CF_HDROP.
        if (data == null)
        {
            return;
        }
        // add the format (CF_HDROP)
        formats.AddFormat(15, data);
    }

    /// <summary>
    /// Adds a shell data object format of type CFSTR_SHELLIDLIST,
    /// important to note here is that CFSTR_SHELLIDLIST is an arry of idlists
    /// </summary>
    /// <param name="idLists">
    /// An Enumerable of IWithIdList.
    /// </param>
    public static void AddCFSTR_SHELLIDLIST(this IDataObjectFormats formats,
        IEnumerable<IWithIdList> idLists)
    {
        if (formats == null)
        {
            throw new ArgumentNullException(nameof(formats));
        }
        var data = ShellDataObjectFormat.BuildCFSTR_SHELLIDLISTAsByteArray(idLists);
        // A null result leaves the set unchanged. "Shell IDList Array" is the registered name
        // behind CFSTR_SHELLIDLIST.
        if (data == null)
        {
            return;
        }
        // add the format
        formats.AddFormat("Shell IDList Array", data);
    }

    #endregion

    #region Dictionary Helpers

    /// <summary>
    /// Performs <see cref="IDictionary{TKey,TValue}.TryGetValue"/> and returns
    /// the result if found, or defaultValue if not found.
    /// </summary>
    /// <typeparam name="T">The type of value to cast the result as.</typeparam>
    /// <param name="dictionary">The dictionary to retrieve the value from.</param>
    /// <param name="key">The key to lookup.</param>
    /// <param name="defaultValue">The default value to return if not found.</param>
    /// <returns>The result of the <see cref="IDictionary{TKey,TValue}.TryGetValue"/> call if it exists, or defaultValue.</returns>
    public static T GetValue<T>(this IDictionary<PropertyKey, object> dictionary, PropertyKey key,
        T defaultValue = default)
    {
        // A null dictionary is treated like a missing key.
        if (dictionary == null)
        {
            return defaultValue;
        }

        // Try to get the value.  If it does not exist, return the default value.
        if (!dictionary.TryGetValue(key, out var resultAsObject))
        {
            return defaultValue;
        }

        // Only a found value goes through Conversions.ChangeType; a missing key returns
        // defaultValue directly.
        return Conversions.ChangeType(resultAsObject, defaultValue);
    }

    /// <summary>
    /// Performs <see cref="IDictionary{TKey,TValue}.TryGetValue"/> and returns
    /// the result if found, or defaultValue if not found.
    /// </summary>
    /// <param name="dictionary">The dictionary to retrieve the value from.</param>
    /// <param name="key">The key to lookup.</param>
    /// <param name="defaultValue">The default value to return if not found.</param>
    /// <returns>The result of the <see cref="IDictionary{TKey,TValue}.TryGetValue"/> call if it exists, or defaultValue.</returns>
    public static object GetValue(this IDictionary<PropertyKey, object> dictionary, PropertyKey key,
        object defaultValue = null)
    {
        // The stored object is returned without conversion. A stored null is returned as null, not
        // as defaultValue.
        if (dictionary == null)
        {
            return defaultValue;
        }

        // Try to get the value.  If it does not exist, return the default value.
        return dictionary.TryGetValue(key, out var result) ? result : defaultValue;
    }

    #endregion
}
