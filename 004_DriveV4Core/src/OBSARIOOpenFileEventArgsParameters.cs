/*
 * Copies the eleven values of an open-file event args object into settable properties. ToArgs
 * writes them back onto a newly created args instance. Attributes here is an int, whereas the
 * enumeration and file-info classes use long for it.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOOpenFileEventArgsParameters
{
    public OBSARIOOpenFileEventArgsParameters()
    {
    }

    public OBSARIOOpenFileEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // first read.
        var args = (OBSARIOConnect.OBSARIOOpenFileEventArgs)obj;
        
        Attributes = args.Attributes;
        DesiredAccess = args.DesiredAccess;
        FileContext = args.FileContext;
        FileInfo = args.FileInfo;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        NTCreateDisposition = args.NTCreateDisposition;
        NTDesiredAccess = args.NTDesiredAccess;
        ResultCode = args.ResultCode;
        ShareMode = args.ShareMode;
    }
    
    public int Attributes { get; set; }
    public int DesiredAccess { get; set; }
    public nint FileContext { get; set; }
    public long FileInfo { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public int NTCreateDisposition { get; set; }
    public int NTDesiredAccess { get; set; }
    public int ResultCode { get; set; }
    public int ShareMode { get; set; }
    
    public OBSARIOConnect.OBSARIOOpenFileEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOOpenFileEventArgs();

        // Only FileContext, HandleContext and ResultCode are assigned through properties. The
        // other eight values go to TestHelper.SetPrivateField under string field names, which must
        // match the args type's member names exactly because the compiler does not check them.
        TestHelper.SetPrivateField(args, "_Attributes", Attributes);
        TestHelper.SetPrivateField(args, "_DesiredAccess", DesiredAccess);
        args.FileContext = FileContext;
        TestHelper.SetPrivateField(args, "_FileInfo", FileInfo);
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        TestHelper.SetPrivateField(args, "_NTCreateDisposition", NTCreateDisposition);
        TestHelper.SetPrivateField(args, "_NTDesiredAccess", NTDesiredAccess);
        args.ResultCode = ResultCode;
        TestHelper.SetPrivateField(args, "_ShareMode", ShareMode);
        
        return args;
    }
}
