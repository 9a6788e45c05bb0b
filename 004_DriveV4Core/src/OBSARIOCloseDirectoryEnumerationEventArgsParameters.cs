/*
 * Holds the values of a close-directory-enumeration event args object as settable properties, and
 * rebuilds a new args instance from them in ToArgs. Unlike the other parameter classes here, it
 * derives from EventArgsParameters.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOCloseDirectoryEnumerationEventArgsParameters : EventArgsParameters
{
    public OBSARIOCloseDirectoryEnumerationEventArgsParameters()
    {
    }

    public OBSARIOCloseDirectoryEnumerationEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and a null argument throws
        // NullReferenceException when DirectoryContext is read.
        var args = (OBSARIOConnect.OBSARIOCloseDirectoryEnumerationEventArgs)obj;
        
        DirectoryContext = args.DirectoryContext;
        DirectoryName = args.DirectoryName;
        EnumerationContext = args.EnumerationContext;
        ResultCode = args.ResultCode;
    }
    
    public nint DirectoryContext { get; set; }
    public string DirectoryName { get; set; }
    public nint EnumerationContext { get; set; }
    public int ResultCode { get; set; }
    
    public OBSARIOConnect.OBSARIOCloseDirectoryEnumerationEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOCloseDirectoryEnumerationEventArgs();
        args.DirectoryContext = DirectoryContext;
        // The explicit type argument names the same type that inference picks on the next line, so
        // both calls behave alike.
        TestHelper.SetPrivateField<OBSARIOConnect.OBSARIOCloseDirectoryEnumerationEventArgs>(args, "_DirectoryName", DirectoryName);
        TestHelper.SetPrivateField(args, "_EnumerationContext", EnumerationContext);
        args.ResultCode = ResultCode;
        return args;
    }
}
