/*
 * Mirrors all 22 values of a directory-enumeration event args object. These cover the directory
 * being listed, the entry found, its times, sizes and ids, and the enumeration flags. The object
 * constructor copies every property out of a received instance. ToArgs creates a new instance and
 * writes each value back onto it. This lets a caller read an enumeration step, alter the entry it
 * reports, and get an args object carrying the altered values.
 */
using OBSARIOConnect = callback.OBSARIOConnect;

namespace DriveV4.Core;

public class OBSARIOEnumerateDirectoryEventArgsParameters
{
    public OBSARIOEnumerateDirectoryEventArgsParameters()
    {
    }

    public OBSARIOEnumerateDirectoryEventArgsParameters(object obj)
    {
        // A wrong type throws InvalidCastException, and a null argument throws
        // NullReferenceException on the AllocationSize read.
        var args = (OBSARIOConnect.OBSARIOEnumerateDirectoryEventArgs)obj;

        AllocationSize = args.AllocationSize;
        Attributes = args.Attributes;
        CaseSensitive = args.CaseSensitive;
        // DateTime is a value type, so the times are copied. Instances from the parameterless
        // constructor hold DateTime.MinValue here, null for the strings and zero or false
        // elsewhere.
        ChangeTime = args.ChangeTime;
        CreationTime = args.CreationTime;
        DirectoryContext = args.DirectoryContext;
        DirectoryName = args.DirectoryName;
        EnumerationContext = args.EnumerationContext;
        FileFound = args.FileFound;
        FileId = args.FileId;
        FileName = args.FileName;
        HandleContext = args.HandleContext;
        HandleInfo = args.HandleInfo;
        LastAccessTime = args.LastAccessTime;
        LastWriteTime = args.LastWriteTime;
        Mask = args.Mask;
        ReparseTag = args.ReparseTag;
        RequestedInfo = args.RequestedInfo;
        Restart = args.Restart;
        ResultCode = args.ResultCode;
        ShortFileName = args.ShortFileName;
        Size = args.Size;
    }
    
    public long AllocationSize { get; set; }
    public long Attributes { get; set; }
    public bool CaseSensitive { get; set; }
    public DateTime ChangeTime { get; set; }
    public DateTime CreationTime { get; set; }
    public nint DirectoryContext { get; set; }
    public string DirectoryName { get; set; }
    public nint EnumerationContext { get; set; }
    public bool FileFound { get; set; }
    public long FileId { get; set; }
    public string FileName { get; set; }
    public nint HandleContext { get; set; }
    public long HandleInfo { get; set; }
    public DateTime LastAccessTime { get; set; }
    public DateTime LastWriteTime { get; set; }
    public string Mask { get; set; }
    public long ReparseTag { get; set; }
    public int RequestedInfo { get; set; }
    public bool Restart { get; set; }
    public int ResultCode { get; set; }
    public string ShortFileName { get; set; }
    public long Size { get; set; }
    
    public OBSARIOConnect.OBSARIOEnumerateDirectoryEventArgs ToArgs()
    {
        var args = new OBSARIOConnect.OBSARIOEnumerateDirectoryEventArgs();

        // Fourteen values are assigned through properties. The other eight (CaseSensitive,
        // DirectoryName, FileName, HandleInfo, Mask, RequestedInfo, Restart, ShortFileName) go
        // through TestHelper.SetPrivateField under string field names. The compiler does not check
        // those names, so a renamed member in the args type is not caught at build time.
        args.AllocationSize = AllocationSize;
        args.Attributes = Attributes;
        TestHelper.SetPrivateField(args, "_CaseSensitive", CaseSensitive);
        args.ChangeTime = ChangeTime;
        args.CreationTime = CreationTime;
        args.DirectoryContext = DirectoryContext;
        TestHelper.SetPrivateField(args, "_DirectoryName", DirectoryName);
        args.EnumerationContext = EnumerationContext;
        args.FileFound = FileFound;
        args.FileId = FileId;
        TestHelper.SetPrivateField(args, "_FileName", FileName);
        args.HandleContext = HandleContext;
        TestHelper.SetPrivateField(args, "_HandleInfo", HandleInfo);
        args.LastAccessTime = LastAccessTime;
        args.LastWriteTime = LastWriteTime;
        TestHelper.SetPrivateField(args, "_Mask", Mask);
        args.ReparseTag = ReparseTag;
        TestHelper.SetPrivateField(args, "_RequestedInfo", RequestedInfo);
        TestHelper.SetPrivateField(args, "_Restart", Restart);
        args.ResultCode = ResultCode;
        TestHelper.SetPrivateField(args, "_ShortFileName", ShortFileName);
        args.Size = Size;
        return args;
    }
}
