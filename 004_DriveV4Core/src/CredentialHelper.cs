/*
 * Stores, reads and deletes generic credentials in the Windows Credential Manager through the
 * Advapi32 CredWriteW, CredReadW and CredDeleteW functions, keyed by a target name, with the
 * secret kept as UTF-16 bytes in the credential blob. Reading wraps the buffer from CredRead in
 * CriticalCredentialHandle so CredFree runs when it is disposed; writing allocates unmanaged
 * strings and frees them in a finally block.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace DriveV4.Core
{
    public static class CredentialHelper
    {
        #region Definitions
        /// <summary>
        /// <a href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa374788.aspx">Credential structure definition</a>
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeCredential
        {
            /// <summary>
            /// These fields must keep this order and these types, since sequential layout makes the
            /// marshaled struct match the native credential record field for field.
            /// </summary>
            public uint Flags;
            public CredentialType Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public FILETIME LastWritten;
            public uint CredentialBlobSize;
            public IntPtr CredentialBlob;
            public uint Persist;
            public uint AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;
        }
        #endregion

        #region Externals
        /// <summary>
        /// SetLastError lets WriteCredential read the error code through Marshal.GetLastWin32Error;
        /// the W entry points with CharSet.Unicode pass names as UTF-16.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CredDeleteW")]
        private static extern bool CredDelete(string targetName, CredentialType type, int flags);

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CredReadW")]
        private static extern bool CredRead(string targetName, CredentialType type, int flags, out IntPtr credentialPtr);

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CredWriteW")]
        private static extern bool CredWrite([In] ref NativeCredential credential, [In] uint flags);

        /// <summary>
        /// Frees the buffer CredRead returned; it is called only from
        /// CriticalCredentialHandle.ReleaseHandle.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool CredFree([In] IntPtr buffer);
        #endregion

        /// <summary>
        /// <a href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa374804.aspx">Reading credential from Windows credential manager</a>
        /// </summary>
        /// <param name="target">Target to read from</param>
        /// <param name="secret">Secret</param>
        public static bool TryReadCredential(string target, [NotNullWhen(true)] out string? secret)
        {
            if (CredRead(target, CredentialType.Generic, 0, out IntPtr credentialPtr))
            {
                using CriticalCredentialHandle critCred = new CriticalCredentialHandle(credentialPtr);
                NativeCredential cred = critCred.GetNativeCredential();
                // The blob is copied into a managed string before the handle frees the buffer; its
                // size is in bytes at 2 per UTF-16 char, e.g. a 6-byte blob gives 3 characters. A
                // null blob gives false.
                secret = cred.CredentialBlob != IntPtr.Zero ? Marshal.PtrToStringUni(cred.CredentialBlob, (int)cred.CredentialBlobSize / 2) : null;
                return secret != null;
            }

            secret = null;
            return false;
        }


        /// <summary>
        /// <a href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa375188.aspx">Writing credential to Windows credential manager</a>
        /// </summary>
        /// <param name="target">Target name</param>
        /// <param name="secret">Secret</param>
        public static void WriteCredential(string target, string secret)
        {
            // The UTF-16 byte count serves both the size check and CredentialBlobSize: a
            // 1,280-character secret is 2,560 bytes and passes, while 1,281 characters throws.
            byte[] byteArray = Encoding.Unicode.GetBytes(secret);
            if (byteArray.Length > 512 * 5)
                throw new ArgumentOutOfRangeException(nameof(secret), "The secret length is up to 2560 bytes.");

            // The three unmanaged strings allocated here are freed below; the blob size counts
            // only the secret's bytes, not the trailing null the allocation adds.
            NativeCredential cred = new NativeCredential()
            {
                AttributeCount = 0,
                Attributes = IntPtr.Zero,
                Comment = IntPtr.Zero,
                CredentialBlob = Marshal.StringToCoTaskMemUni(secret),
                CredentialBlobSize = (uint)byteArray.Length,
                Persist = (uint)2,
                TargetAlias = IntPtr.Zero,
                TargetName = Marshal.StringToCoTaskMemUni(target),
                Type = CredentialType.Generic,
                UserName = Marshal.StringToCoTaskMemUni(Environment.UserName)
            };

            try
            {
                // The Win32 error code is read right after the failed call and placed in the
                // exception message.
                if (!CredWrite(ref cred, 0))
                    throw new Exception($"CredWrite failed with the error code {Marshal.GetLastWin32Error()}.");
            }
            finally
            {
                // Runs whether CredWrite succeeded or threw, so none of the three allocations
                // stays behind.
                Marshal.FreeCoTaskMem(cred.TargetName);
                Marshal.FreeCoTaskMem(cred.CredentialBlob);
                Marshal.FreeCoTaskMem(cred.UserName);
            }
        }

        /// <summary>
        /// <a href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa374787.aspx">Deleting a credential from Windows credential manager</a>
        /// </summary>
        /// <param name="target">Target name</param>
        public static bool DeleteCredential(string target)
        {
            // Returns the native result as is; the reason for a false result is not read.
            return CredDelete(target, CredentialType.Generic, 0);
        }

        #region Helper classes
        /// <summary>
        /// Through the base class, a handle of zero or -1 counts as invalid, so a null pointer
        /// never reaches CredFree.
        /// </summary>
        sealed class CriticalCredentialHandle : Microsoft.Win32.SafeHandles.CriticalHandleZeroOrMinusOneIsInvalid
        {
            public CriticalCredentialHandle(IntPtr preexistingHandle)
            {
                SetHandle(preexistingHandle);
            }

            public NativeCredential GetNativeCredential()
            {
                if (IsInvalid)
                {
                    throw new InvalidOperationException("Invalid CriticalHandle!");
                }
                // The copied struct's pointer fields still point into the native buffer and are
                // usable only until this handle is released.
                return (NativeCredential)Marshal.PtrToStructure(handle, typeof(NativeCredential))!;
            }

            protected override bool ReleaseHandle()
            {
                if (IsInvalid)
                {
                    return false;
                }
                CredFree(handle);
                // Marking the handle invalid after CredFree makes any later call see IsInvalid and
                // return false instead of freeing again.
                SetHandleAsInvalid();
                return true;
            }
        }
        #endregion
    }
}
