/*
 * Copies the six values of a set-file-size event args object into settable properties. ToArgs
 * builds a new args instance from them, so the requested Size can be altered before rebuilding.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOSetFileSizeEventArgsParameters
{
    public OBSARIOSetFileSizeEventArgsParameters()
    {
    }

    public OBSARIOSetFileSizeEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // first read.
        var args = (OBSARIOConnect.OBSARIOSetFileSizeEventArgs)obj;

        FileContext = args.FileContext;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        ResultCode = args.ResultCode;
        Size = args.Size;
    }
    
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public int ResultCode { get; set; }
    public long Size { get; set; }
    
    public OBSARIOConnect.OBSARIOSetFileSizeEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOSetFileSizeEventArgs();

        args.FileContext = FileContext;
        // FileName, HandleInfo and Size are set by string field name through TestHelper. The other
        // three are set through properties.
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        args.ResultCode = ResultCode;
        TestHelper.SetPrivateField(args, "_Size", Size);
        return args;
    }
}
