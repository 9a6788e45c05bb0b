/*
 * Captures the nine values of a read-file event args object as settable properties, and ToArgs
 * builds a new args instance from them.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOReadFileEventArgsParameters
{
    public OBSARIOReadFileEventArgsParameters()
    {
    }

    public OBSARIOReadFileEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // Buffer read.
        var args = (OBSARIOConnect.OBSARIOReadFileEventArgs)obj;

        // Buffer is an nint, so only the address is copied, not the bytes behind it. The wrapper
        // and any args built from it refer to the same memory as the source.
        Buffer = args.Buffer;
        BytesRead = args.BytesRead;
        BytesToRead = args.BytesToRead;
        FileContext = args.FileContext;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        Position = args.Position;
        ResultCode = args.ResultCode;
    }
    
    public nint Buffer { get; set; }
    public long BytesRead { get; set; }
    public long BytesToRead { get; set; }
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public long Position { get; set; }
    public int ResultCode { get; set; }
    
    public OBSARIOConnect.OBSARIOReadFileEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOReadFileEventArgs();

        // BytesRead, FileContext, HandleContext and ResultCode are set through properties. Buffer,
        // BytesToRead, FileName, HandleInfo and Position are set by string field name via
        // TestHelper.
        TestHelper.SetPrivateField(args, "_Buffer", Buffer);
        args.BytesRead = BytesRead;
        TestHelper.SetPrivateField(args, "_BytesToRead", BytesToRead);
        args.FileContext = FileContext;
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        TestHelper.SetPrivateField(args, "_Position", Position);
        args.ResultCode = ResultCode;
        return args;
    }
}
