/*
 * Every member here either throws CoreException with "Not supported.", returns null or does
 * nothing. HashAlgorithm and KeyedHashAlgorithm are declared in this namespace, so within it they
 * hide the System.Security.Cryptography types of the same name and CryptoTools returns these local
 * types.
 */
using System.Security;
using System.Security.Cryptography;
using nsoftware.core;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    internal abstract class CryptoProvider {

    public static void SetFIPSMode(bool val)
    {
        throw new CoreException("Not supported.");
    }

    public static void SetProvider(object provider) {
        throw new CoreException("Not supported.");
    }

    public static CryptoProvider GetProvider() {
        throw new CoreException("Not supported.");
    }
    public abstract string GetName();
	}

    internal class CryptoTools {
       public static void SetKey(KeyedHashAlgorithm sa, byte[] rgbKey)
       {
       }
       public static HashAlgorithm CreateHash(string algorithm) {
          return null;
       }
       public static KeyedHashAlgorithm CreateHMAC(string algorithm) {
          return null;
       }
    }

    internal abstract class HashAlgorithm {
       internal byte[] ComputeHash(CoreStream stream) {
          return null;
       }
    }

    internal abstract class KeyedHashAlgorithm : HashAlgorithm {
    }
}
