/*
 * Holds the sixteen values of a get-file-info event args object as settable properties. These
 * cover existence, ids, sizes, attributes, times, names and the result code. The object
 * constructor copies them out of a received instance. ToArgs writes them onto a new instance, so a
 * file description can be captured, edited and turned back into args.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOGetFileInfoEventArgsParameters
{
    public OBSARIOGetFileInfoEventArgsParameters()
    {
    }

    public OBSARIOGetFileInfoEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and null throws NullReferenceException on the
        // first property read.
        var args = (OBSARIOConnect.OBSARIOGetFileInfoEventArgs)obj;

        AllocationSize = args.AllocationSize;
        Attributes = args.Attributes;
        ChangeTime = args.ChangeTime;
        CreationTime = args.CreationTime;
        // FileExists is copied like the rest. Nothing here ties it to the other fields, so a
        // caller may set contradicting values.
        FileExists = args.FileExists;
        FileId = args.FileId;
        FileName = args.FileName;
        HardLinkCount = args.HardLinkCount;
        LastAccessTime = args.LastAccessTime;
        LastWriteTime = args.LastWriteTime;
        RealFileName = args.RealFileName;
        ReparseTag = args.ReparseTag;
        RequestedInfo = args.RequestedInfo;
        ResultCode = args.ResultCode;
        ShortFileName = args.ShortFileName;
        Size = args.Size;
    }
    
    public long AllocationSize { get; set; }
    public long Attributes { get; set; }
    public DateTime ChangeTime { get; set; }
    public DateTime CreationTime { get; set; }
    public bool FileExists { get; set; }
    public long FileId { get; set; }
    public string FileName { get; set; }
    public int HardLinkCount { get; set; }
    public DateTime LastAccessTime { get; set; }
    public DateTime LastWriteTime { get; set; }
    public string RealFileName { get; set; }
    public long ReparseTag { get; set; }
    public int RequestedInfo { get; set; }
    public int ResultCode { get; set; }
    public string ShortFileName { get; set; }
    public long Size { get; set; }
    
    public OBSARIOConnect.OBSARIOGetFileInfoEventArgs ToArgs()
    {
        // Only FileName and RequestedInfo use TestHelper.SetPrivateField. The other fourteen are
        // assigned directly through properties.
        var args = new OBSARIOConnect.OBSARIOGetFileInfoEventArgs();

        args.AllocationSize = AllocationSize;
        args.Attributes = Attributes;
        args.ChangeTime = ChangeTime;
        args.CreationTime = CreationTime;
        args.FileExists = FileExists;
        args.FileId = FileId;
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HardLinkCount = HardLinkCount;
        args.LastAccessTime = LastAccessTime;
        args.LastWriteTime = LastWriteTime;
        args.RealFileName = RealFileName;
        args.ReparseTag = ReparseTag;
        // The explicit type argument is the same type inference picks in the _FileName call above.
        TestHelper.SetPrivateField<OBSARIOConnect.OBSARIOGetFileInfoEventArgs>(args, "_RequestedInfo", RequestedInfo);
        args.ResultCode = ResultCode;
        args.ShortFileName = ShortFileName;
        args.Size = Size;
        return args;
    }
}
