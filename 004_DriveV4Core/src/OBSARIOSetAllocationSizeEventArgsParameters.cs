/*
 * Holds the six values of a set-allocation-size event args object as settable properties. ToArgs
 * writes them onto a new args instance, so the requested size can be changed before rebuilding.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOSetAllocationSizeEventArgsParameters
{
    public OBSARIOSetAllocationSizeEventArgsParameters()
    {
    }

    public OBSARIOSetAllocationSizeEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // AllocationSize read.
        var args = (OBSARIOConnect.OBSARIOSetAllocationSizeEventArgs)obj;

        AllocationSize = args.AllocationSize;
        FileContext = args.FileContext;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        ResultCode = args.ResultCode;
    }
    
    public long AllocationSize { get; set; }
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public int ResultCode { get; set; }
    
    public OBSARIOConnect.OBSARIOSetAllocationSizeEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOSetAllocationSizeEventArgs();

        // AllocationSize, FileName and HandleInfo go through TestHelper.SetPrivateField by string
        // field name. Only FileContext, HandleContext and ResultCode use properties.
        TestHelper.SetPrivateField(args, "_AllocationSize", AllocationSize);
        args.FileContext = FileContext;
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        args.ResultCode = ResultCode;
        return args;
    }
}
