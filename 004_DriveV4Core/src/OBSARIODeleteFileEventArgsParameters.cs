/*
 * Copies a delete-file event args object into three settable properties, and ToArgs rebuilds a new
 * args instance from them.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIODeleteFileEventArgsParameters
{
    public OBSARIODeleteFileEventArgsParameters()
    {
    }

    public OBSARIODeleteFileEventArgsParameters(object obj)
    {
        var args = (OBSARIOConnect.OBSARIODeleteFileEventArgs)obj;

        FileContext = args.FileContext;
        FileName = args.FileName;
        ResultCode = args.ResultCode;
    }
    
    public nint FileContext { get; set; }
    public string FileName { get; set; }
    public int ResultCode { get; set; }
    
    public OBSARIOConnect.OBSARIODeleteFileEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIODeleteFileEventArgs();
        
        args.FileContext = FileContext;
        // FileName is set by string field name through TestHelper; the compiler cannot check that
        // name.
        TestHelper.SetPrivateField<OBSARIOConnect.OBSARIODeleteFileEventArgs>(args, "_FileName", FileName);
        args.ResultCode = ResultCode;
        return args;
    }
}
