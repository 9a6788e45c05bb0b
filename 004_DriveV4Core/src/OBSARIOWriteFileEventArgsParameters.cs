/*
 * Captures the nine values of a write-file event args object as settable properties, and ToArgs
 * rebuilds a new args instance from them.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOWriteFileEventArgsParameters
{
    public OBSARIOWriteFileEventArgsParameters()
    {
    }

    public OBSARIOWriteFileEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // Buffer read.
        var args = (OBSARIOConnect.OBSARIOWriteFileEventArgs)obj;

        // Buffer is an nint, so only the address is copied, not the data behind it. Any args built
        // by ToArgs points at the same memory as the source.
        Buffer = args.Buffer;
        BytesToWrite = args.BytesToWrite;
        BytesWritten = args.BytesWritten;
        FileContext = args.FileContext;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        Position = args.Position;
        ResultCode = args.ResultCode;
    }
    
    public nint Buffer { get; set; }
    public long BytesToWrite { get; set; }
    public long BytesWritten { get; set; }
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public long Position { get; set; }
    public int ResultCode { get; set; }
    
    public OBSARIOConnect.OBSARIOWriteFileEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOWriteFileEventArgs();

        // BytesWritten, FileContext, HandleContext and ResultCode are assigned through properties.
        // Buffer, BytesToWrite, FileName, HandleInfo and Position go to TestHelper.SetPrivateField
        // by string field name.
        TestHelper.SetPrivateField(args, "_Buffer", Buffer);
        TestHelper.SetPrivateField(args, "_BytesToWrite", BytesToWrite);
        args.BytesWritten = BytesWritten;
        args.FileContext = FileContext;
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        TestHelper.SetPrivateField(args, "_Position", Position);
        args.ResultCode = ResultCode;
        return args;
    }
}
