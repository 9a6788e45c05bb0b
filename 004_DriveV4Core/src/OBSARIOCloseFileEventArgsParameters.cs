/*
 * Captures the six values of a close-file event args object as settable properties. ToArgs writes
 * them back onto a newly created args instance, which includes the PendingDeletion flag.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOCloseFileEventArgsParameters
{
    public OBSARIOCloseFileEventArgsParameters()
    {
    }

    public OBSARIOCloseFileEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // first read.
        var args = (OBSARIOConnect.OBSARIOCloseFileEventArgs)obj;

        FileContext = args.FileContext;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        PendingDeletion = args.PendingDeletion;
        ResultCode = args.ResultCode;
    }
    
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public bool PendingDeletion { get; set; }
    public int ResultCode { get; set; }

    public OBSARIOConnect.OBSARIOCloseFileEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOCloseFileEventArgs();

        args.FileContext = FileContext;
        // FileName, HandleInfo and PendingDeletion are passed by string field name to
        // TestHelper.SetPrivateField. The other three are assigned through properties.
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        TestHelper.SetPrivateField(args, "_PendingDeletion", PendingDeletion);
        args.ResultCode = ResultCode;
        
        return args;
    }
}
