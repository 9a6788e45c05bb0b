using System;
using System.Runtime.InteropServices;

namespace ShellN
{
    /// <summary>
    /// A COM result code (winerror.h). It has the size and layout of the native 32-bit HRESULT, so
    /// PreserveSig methods and P/Invokes can return it directly. Negative values are failures,
    /// zero is S_OK and other non-negative values are success codes such as S_FALSE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct HRESULT : IEquatable<HRESULT>
    {
        public static readonly HRESULT S_OK = new HRESULT(0);
        public static readonly HRESULT E_NOTIMPL = new HRESULT(unchecked((int)0x80004001));
        public static readonly HRESULT E_NOINTERFACE = new HRESULT(unchecked((int)0x80004002));
        public static readonly HRESULT E_FAIL = new HRESULT(unchecked((int)0x80004005));

        private readonly int _value;

        public HRESULT(int value) => _value = value;

        /// <summary>The raw 32-bit code.</summary>
        public int Value => _value;

        /// <summary>True for failure codes (severity bit set, value below zero).</summary>
        public bool IsError => _value < 0;

        /// <summary>True for every success code, S_FALSE included.</summary>
        public bool IsSuccess => _value >= 0;

        /// <summary>True for S_OK only.</summary>
        public bool IsOk => _value == 0;

        /// <summary>True for S_FALSE only.</summary>
        public bool IsFalse => _value == 1;

        /// <summary>
        /// Throws the exception that matches a failure code when <paramref name="throwOnError"/>
        /// is true; success codes never throw. The code is returned either way.
        /// </summary>
        public HRESULT ThrowOnError(bool throwOnError = true)
        {
            if (throwOnError && IsError)
                Marshal.ThrowExceptionForHR(_value);
            return this;
        }

        public static implicit operator int(HRESULT hr) => hr._value;
        public static explicit operator HRESULT(int value) => new HRESULT(value);

        public static bool operator ==(HRESULT left, HRESULT right) => left._value == right._value;
        public static bool operator !=(HRESULT left, HRESULT right) => left._value != right._value;
        public static bool operator ==(HRESULT left, int right) => left._value == right;
        public static bool operator !=(HRESULT left, int right) => left._value != right;
        public static bool operator ==(int left, HRESULT right) => left == right._value;
        public static bool operator !=(int left, HRESULT right) => left != right._value;

        public bool Equals(HRESULT other) => _value == other._value;
        public override bool Equals(object obj) => obj is HRESULT hr && Equals(hr);
        public override int GetHashCode() => _value;
        public override string ToString() => "0x" + _value.ToString("X8");
    }

    /// <summary>
    /// HRESULT values from winerror.h.
    /// </summary>
    public static class HRESULTS
    {
        public static readonly HRESULT S_OK = HRESULT.S_OK;
        public static readonly HRESULT E_NOINTERFACE = HRESULT.E_NOINTERFACE;
        public static readonly HRESULT E_INVALIDARG = new HRESULT(unchecked((int)0x80070057));
        /// <summary>HRESULT_FROM_WIN32(ERROR_CANCELLED).</summary>
        public static readonly HRESULT ERROR_CANCELLED = new HRESULT(unchecked((int)0x800704C7));
    }

    /// <summary>
    /// Window message numbers (winuser.h).
    /// </summary>
    public static class Constants
    {
        public const int WM_INITMENUPOPUP = 0x0117;
    }

    /// <summary>
    /// Sizes from the shell headers (shlobj.h, windef.h).
    /// </summary>
    public static class Shlobj
    {
        public const int MAX_PATH = 260;
    }
}
