/*
 * Copies a rename-or-move event args object into six settable properties, including the old
 * FileName and the NewFileName. ToArgs rebuilds a new args instance from the current values.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIORenameOrMoveFileEventArgsParameters
{
    public OBSARIORenameOrMoveFileEventArgsParameters()
    {
    }

    public OBSARIORenameOrMoveFileEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // first read.
        var args = (OBSARIOConnect.OBSARIORenameOrMoveFileEventArgs)obj;

        FileContext = args.FileContext;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        NewFileName = args.NewFileName;
        ResultCode = args.ResultCode;
    }
    
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public string NewFileName { get; set; }
    public int ResultCode { get; set; }
    
    public OBSARIOConnect.OBSARIORenameOrMoveFileEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIORenameOrMoveFileEventArgs();
        
        args.FileContext = FileContext;
        // FileName, HandleInfo and NewFileName are set by string field name through TestHelper.
        // The explicit type arguments are what inference would pick.
        TestHelper.SetPrivateField<OBSARIOConnect.OBSARIORenameOrMoveFileEventArgs>(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField<OBSARIOConnect.OBSARIORenameOrMoveFileEventArgs>(args, "_HandleInfo", HandleInfo);
        TestHelper.SetPrivateField<OBSARIOConnect.OBSARIORenameOrMoveFileEventArgs>(args, "_NewFileName", NewFileName);
        args.ResultCode = ResultCode;
        return args;
    }
}
