/*
 * Wraps the can-file-be-deleted event args in a class with plain settable properties. The object
 * constructor copies all six values out of a received args instance. ToArgs does the reverse and
 * builds a fresh args instance from the current values, so the values can be read, changed and
 * turned back into an args object.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOCanFileBeDeletedEventArgsParameters
{
    public OBSARIOCanFileBeDeletedEventArgsParameters()
    {
    }

    public OBSARIOCanFileBeDeletedEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and a null argument throws
        // NullReferenceException on the first property read.
        var args = (OBSARIOConnect.OBSARIOCanFileBeDeletedEventArgs)obj;

        CanBeDeleted = args.CanBeDeleted;
        FileContext = args.FileContext;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        ResultCode = args.ResultCode;
    }
    
    public bool CanBeDeleted { get; set; }
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public int ResultCode { get; set; }
    
    public OBSARIOConnect.OBSARIOCanFileBeDeletedEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOCanFileBeDeletedEventArgs();

        args.CanBeDeleted = CanBeDeleted;
        args.FileContext = FileContext;
        // FileName and HandleInfo are not assigned through properties but handed to
        // TestHelper.SetPrivateField under string field names, which the compiler does not check
        // against the args type.
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        args.ResultCode = ResultCode;
        return args;
    }
}
