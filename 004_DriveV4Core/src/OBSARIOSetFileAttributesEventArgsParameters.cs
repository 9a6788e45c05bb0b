/*
 * Captures the ten values of a set-file-attributes event args object, the new attributes and four
 * timestamps among them, as settable properties. ToArgs creates a new args instance and writes
 * each value back.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOSetFileAttributesEventArgsParameters
{
    public OBSARIOSetFileAttributesEventArgsParameters()
    {
    }

    public OBSARIOSetFileAttributesEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // Attributes read.
        var args = (OBSARIOConnect.OBSARIOSetFileAttributesEventArgs)obj;

        Attributes = args.Attributes;
        // DateTime values are copied. A parameterless-constructed instance carries
        // DateTime.MinValue in all four time properties until they are set.
        ChangeTime = args.ChangeTime;
        CreationTime = args.CreationTime;
        FileContext = args.FileContext;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        LastAccessTime = args.LastAccessTime;
        LastWriteTime = args.LastWriteTime;
        ResultCode = args.ResultCode;
    }
    
    public int Attributes { get; set; }
    public DateTime ChangeTime { get; set; }
    public DateTime CreationTime { get; set; }
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public DateTime LastAccessTime { get; set; }
    public DateTime LastWriteTime { get; set; }
    public int ResultCode { get; set; }

    public OBSARIOConnect.OBSARIOSetFileAttributesEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOSetFileAttributesEventArgs();

        // Seven values, namely attributes, the four times, FileName and HandleInfo, go through
        // TestHelper.SetPrivateField under string field names the compiler does not check. Only
        // FileContext, HandleContext and ResultCode are assigned through properties.
        TestHelper.SetPrivateField(args, "_Attributes", Attributes);
        TestHelper.SetPrivateField(args, "_ChangeTime", ChangeTime);
        TestHelper.SetPrivateField(args, "_CreationTime", CreationTime);
        args.FileContext = FileContext;
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        TestHelper.SetPrivateField(args, "_LastAccessTime", LastAccessTime);
        TestHelper.SetPrivateField(args, "_LastWriteTime", LastWriteTime);
        args.ResultCode = ResultCode;
        
        return args;
    }
}
