using System.Dynamic;
using System.Reflection;

namespace callback.ZenteVan.Core.Utilities;

/// <summary>
/// An object that exposes its properties and methods for use in dynamic source code.
/// </summary>
public class DynamicComObject : DynamicObject
{
    #region Constructors

    /// <summary>
    /// Constructs a <see cref="DynamicComObject"/> instance that wraps the specified object.
    /// </summary>
    /// <param name="nativeObject">
    /// The native object to wrap.
    /// </param>
    public DynamicComObject(object nativeObject)
    {
        // Every dynamic operation calls NativeObject.GetType(), so a null target is rejected here
        // instead of failing on first use.
        if (nativeObject == null)
        {
            throw new ArgumentNullException(nameof(nativeObject));
        }
        NativeObject = nativeObject;
    }

    /// <summary>
    /// Gets the native object wrapped by this instance.
    /// </summary>
    public object NativeObject
    {
        get;
    }

    /// <summary>
    /// Only COM objects are rewrapped, so a COM object returned from a late-bound call can itself
    /// be used dynamically. Null, strings, numbers and other managed values pass through unchanged.
    /// </summary>
    private static object WrapIfRequired(object obj)
    {
        if (obj == null)
        {
            return obj;
        }
        if (!obj.GetType().IsCOMObject)
        {
            return obj;
        }
        return new DynamicComObject(obj);
    }

    #endregion

    #region Static

    /// <summary>
    /// Creates a <see cref="DynamicComObject"/> instance for the specified
    /// ProgID.
    /// </summary>
    /// <param name="progID">
    /// The ProgID to create.
    /// </param>
    /// <param name="throwOnError">
    /// If there is an error creating this object, should an exception be
    /// thrown?  If false, then null is returned.
    /// </param>
    /// <returns>
    /// A <see cref="DynamicComObject"/> instance, or null if
    /// <paramref name="throwOnError"/> was false and there was an error.
    /// </returns>
    public static object Create(string progID, bool throwOnError = true)
    {
        // With throwOnError false, an unknown ProgID gives a null type and therefore a null
        // result.
        var type = Type.GetTypeFromProgID(progID, throwOnError);
        if (type == null)
        {
            return null;
        }
        return new DynamicComObject(
            Activator.CreateInstance(type)
        );
    }

    /// <summary>
    /// Creates a <see cref="DynamicComObject"/> instance for the specified
    /// class identifier.
    /// </summary>
    /// <param name="clsid">
    /// The class identifier to create.
    /// </param>
    /// <param name="throwOnError">
    /// If there is an error creating this object, should an exception be
    /// thrown?  If false, then null is returned.
    /// </param>
    /// <returns>
    /// A <see cref="DynamicComObject"/> instance, or null if
    /// <paramref name="throwOnError"/> was false and there was an error.
    /// </returns>
    public static object Create(Guid clsid, bool throwOnError = true)
    {
        // With throwOnError false, an unknown class identifier gives a null type and therefore a
        // null result.
        var type = Type.GetTypeFromCLSID(clsid, throwOnError);
        if (type == null)
        {
            return null;
        }
        return new DynamicComObject(
            Activator.CreateInstance(type)
        );
    }

    #endregion

    #region DynamicObject overrides

    /// <summary>
    /// Performs the binding of the dynamic member get operation.
    /// </summary>
    /// <param name="binder">
    /// Provides information about the dynamic object to bind.
    /// </param>
    /// <param name="result">
    /// When this method returns, contains the bound instance member.
    /// </param>
    /// <returns>
    /// True if the operation is successful; false if the result is
    /// indeterminate.
    /// </returns>
    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
        // Properties are read by name through reflection with no arguments. Failures surface as
        // exceptions from InvokeMember, never as a false return.
        result = WrapIfRequired(
            NativeObject.GetType().InvokeMember(
                binder.Name,
                BindingFlags.GetProperty,
                Type.DefaultBinder,
                NativeObject,
                []));
        return true;
    }

    /// <summary>
    /// Performs the binding of the dynamic indexed get operation.
    /// </summary>
    /// <param name="binder">
    /// Provides information about the dynamic object to bind.
    /// </param>
    /// <param name="indexes">
    /// The array of arguments for the dynamic index operation, if any.
    /// </param>
    /// <param name="result">
    /// When this method returns, contains the result of the dynamic index
    /// operation.
    /// </param>
    /// <returns>
    /// True if the operation is successful; false if the result is
    /// indeterminate.
    /// </returns>
    public override bool TryGetIndex(
        GetIndexBinder binder,
        object[] indexes,
        out object result)
    {
        // Indexing is mapped to a property named "Item", the conventional default member of COM
        // collections. The index values are forwarded as given.
        result = WrapIfRequired(
            NativeObject.GetType().InvokeMember(
                "Item",
                BindingFlags.GetProperty,
                Type.DefaultBinder,
                NativeObject,
                indexes));
        return true;
    }

    /// <summary>
    /// Performs the binding of the dynamic member set operation.
    /// </summary>
    /// <param name="binder">
    /// Provides information about the dynamic object to bind.
    /// </param>
    /// <param name="value">
    /// The value to set.
    /// </param>
    /// <returns>
    /// True if the operation is successful; false if the result is indeterminate.
    /// </returns>
    public override bool TrySetMember(SetMemberBinder binder, object value)
    {
        // Unwrap a DynamicComObject value so the property receives the underlying COM object
        // rather than the .NET wrapper.
        NativeObject.GetType().InvokeMember(
            binder.Name,
            BindingFlags.SetProperty,
            Type.DefaultBinder,
            NativeObject,
            [value is DynamicComObject dynamicComObject
                ? dynamicComObject.NativeObject
                : value]);
        return true;
    }

    /// <summary>
    /// Consolidates the dynamic invoke member operation.
    /// </summary>
    /// <param name="binder">
    /// Provides information about the dynamic object to bind.
    /// </param>
    /// <param name="args">
    /// The array of arguments.
    /// </param>
    /// <param name="result">
    /// When this method returns, contains the result of the dynamic method.
    /// </param>
    /// <returns>
    /// True if the operation is successful; false if the result is indeterminate.
    /// </returns>
    public override bool TryInvokeMember(
        InvokeMemberBinder binder,
        object[] args,
        out object result)
    {
        // Wrapped arguments are replaced in place in the binder's args array, so the caller's
        // array holds the unwrapped native objects afterwards. A null args array is passed
        // straight on to InvokeMember.
        if (args != null)
        {
            for (var i = 0; i != args.Length; ++i)
            {
                if ((args[i] as DynamicComObject) is { } dynamicComObject)
                {
                    args[i] = dynamicComObject.NativeObject;
                }
            }
        }
        // Methods are called by name through reflection, and a COM object result is wrapped for
        // further dynamic use.
        result = WrapIfRequired(
            NativeObject.GetType().InvokeMember(
                binder.Name,
                BindingFlags.InvokeMethod,
                Type.DefaultBinder,
                NativeObject,
                args));
        return true;
    }

    #endregion
}
