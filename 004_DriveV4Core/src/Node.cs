/*
 * Defines Node, an immutable record for one file or folder of a workspace drive, serialized with
 * both MemoryPack and System.Text.Json. Paths use backslash separators. The constructors strip a
 * trailing backslash from ParentDirectory unless it is the root \, and FullPath joins it with
 * Name, so Depth counts the non-empty segments; for example, \docs\a.txt has depth 2. The public
 * constructors give a fresh UUIDv7 id and set Attributes from the node type, while the
 * parameterless one serves deserialization.
 */
using MemoryPack;
using System;
using System.Text.Json.Serialization;

namespace DriveV4.Core;

/// <summary>
/// ワークスペースドライブ上のファイルシステムツリーを構成する基本単位。
/// </summary>
[MemoryPackable(SerializeLayout.Explicit)]
public partial record Node
{

    /// <summary>ドライブのルートパス</summary>
    [MemoryPackIgnore]
    static readonly string RootName = @"\";

    /// <summary>ノードの一意識別子 (UUIDv7)</summary>
    [MemoryPackOrder(0)]
    public Guid NodeId
    {
        get; init;
    }
    /// <summary>ノードの種別 (Folder / File)</summary>
    [MemoryPackOrder(1)]
    public NodeType NodeType
    {
        get; init;
    }
    /// <summary>ドライブ上の名前</summary>
    [MemoryPackOrder(2)]
    public string Name
    {
        get; init;
    }
    /// <summary>親ディレクトリのパス</summary>
    [MemoryPackOrder(3)]
    public string ParentDirectory
    {
        get; init;
    }
    /// <summary>親ノードの ID (ルートノードは null)</summary>
    [MemoryPackOrder(4)]
    public Guid? ParentNodeId
    {
        get; init;
    }
    /// <summary>作成日時(UTC)</summary>
    [MemoryPackOrder(5)]
    public DateTime CreationTime
    {
        get; init;
    }
    /// <summary>最終アクセス日時(UTC)</summary>
    [MemoryPackOrder(6)]
    public DateTime LastAccessTime
    {
        get; init;
    }
    /// <summary>最終更新日時(UTC)</summary>
    [MemoryPackOrder(7)]
    public DateTime LastWriteTime
    {
        get; init;
    }
    /// <summary>メタデータ変更日時(UTC)</summary>
    [MemoryPackOrder(8)]
    public DateTime ChangeTime
    {
        get; init;
    }
    /// <summary>ファイルサイズ (バイト)</summary>
    [MemoryPackOrder(9)]
    public long Size
    {
        get; init;
    }
    /// <summary>割り当てサイズ (バイト)</summary>
    [MemoryPackOrder(10)]
    public long AllocationSize
    {
        get; init;
    }
    /// <summary>Win32 ファイル属性</summary>
    [MemoryPackOrder(11)]
    public System.IO.FileAttributes Attributes
    {
        get; init;
    }
    /// <summary>サーバ側のタイムスタンプ</summary>
    [MemoryPackOrder(12)]
    public DateTime? ServerTimestamp
    {
        get; init;
    }
    /// <summary>ドライブ上のタイムスタンプ</summary>
    [MemoryPackOrder(13)]
    public long DriveTimestamp
    {
        get; init;
    }
    /// <summary>一時ファイルかどうか</summary>
    [MemoryPackOrder(14)]
    public bool IsTemporaryFile
    {
        get; init;
    }
    /// <summary>閲覧権限</summary>
    [MemoryPackOrder(15)]
    public bool ViewPermission
    {
        // The three permission flags start true under every constructor, including the
        // deserialization one, until a serialized or initialized value replaces them.
        get; init;
    } = true;
    /// <summary>編集権限</summary>
    [MemoryPackOrder(16)]
    public bool EditPermission
    {
        get; init;
    } = true;
    /// <summary>管理者権限</summary>
    [MemoryPackOrder(17)]
    public bool AdminPermission
    {
        get; init;
    } = true;
    /// <summary>ファイルウイルススキャンステータス</summary>
    [MemoryPackOrder(18)]
    public VirusScanStatus VirusScanStatus
    {
        get; init;
    }
    /// <summary>ファイル保護ステータス</summary>
    [MemoryPackOrder(19)]
    public FileProtectedStatus FileProtected
    {
        get; init;
    }
    /// <summary>ファイルハッシュ (フォルダの場合は null)</summary>
    [MemoryPackOrder(20), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public String? FileHash
    {
        get; init;
    }
    /// <summary>ノードステータス</summary>
    [MemoryPackOrder(21)]
    public NodeStatus NodeStatus
    {
        get; init;
    }
    /// <summary>ノード同期ステータス</summary>
    [MemoryPackOrder(22)]
    public NodeSyncStatus NodeSyncStatus
    {
        get; init;
    }
    /// <summary>ワーク/スペースドライブID</summary>
    [MemoryPackOrder(23)]
    public Guid? DriveId
    {
        get; init;
    }
    /// <summary>
    /// Chains to the private constructor with a fresh UUIDv7 id from Guid.CreateVersion7, so every
    /// node built this way gets a new identity.
    /// </summary>
    public Node(String name, NodeType nodeType, String parentDirectory, Guid? parentNodeId) : this(Guid.CreateVersion7(), name, nodeType, parentDirectory, parentNodeId)
    {

    }
    /// <summary>
    /// A node with no parent, as the root is.
    /// </summary>
    public Node(String name, NodeType nodeType) : this(name, nodeType, null!, null)
    {
    }
    /// <summary>
    /// Sets identity, name, type, parent and attributes together. Permissions, times, sizes and
    /// statuses keep their defaults until set through an init accessor or an object initializer.
    /// </summary>
    private Node(Guid id, String name, NodeType nodeType, String parentDirectory, Guid? parentNodeId)
    {
        NodeId = id;
        Name = name;
        NodeType = nodeType;
        // Keeps the root \ as it is but strips trailing backslashes otherwise, so \docs\ becomes
        // \docs and FullPath gives \docs\a rather than a doubled separator. A null parent, as from
        // the parentless constructor, stays null, and FullPath then returns just Name.
        ParentDirectory = parentDirectory == RootName ? parentDirectory : parentDirectory?.TrimEnd('\\');
        // Folders get Directory and every other type gets Normal. Other flags, such as the Hidden
        // flag that the Hidden property tests, need a with-expression or an initializer.
        Attributes = nodeType == NodeType.Folder?System.IO.FileAttributes.Directory : System.IO.FileAttributes.Normal;
        ParentNodeId = parentNodeId;
    }
    /// <summary>
    /// デシリアライズ用のパラメータなしコンストラクタ。
    /// MemoryPack・System.Text.Json 双方で必要。
    /// </summary>
    [MemoryPackConstructor]
    public Node()
    {
    }


    /// <summary>ノードのフルパスを取得する</summary>
    [MemoryPackIgnore]
    public string FullPath =>
        !string.IsNullOrEmpty(ParentDirectory) ?
            ParentDirectory != RootName ? ParentDirectory + '\\' + Name :
                RootName + Name : Name;
    /// <summary>ファイル属性が Hidden かどうか</summary>
    [MemoryPackIgnore]
    public bool Hidden => (Attributes & System.IO.FileAttributes.Hidden) != 0;
    /// <summary>フルパスの階層数</summary>
    [MemoryPackIgnore]
    public int Depth => FullPath.Split('\\', StringSplitOptions.RemoveEmptyEntries).Length;
}
