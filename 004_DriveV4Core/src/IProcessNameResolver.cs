namespace DriveV4.Core;

/// <summary>
/// OBSARIO 通知で渡される PID からプロセス名を解決するリゾルバ。
/// 主解決（<c>Process.GetProcessById</c>）の失敗原因を渡し、フォールバック種別から解決できる場合はその名前を返す。
/// いずれの手段でも解決できない場合は <c>null</c>。
/// </summary>
public interface IProcessNameResolver
{
    /// <summary>
    /// primaryFailure is the exception from Process.GetProcessById.
    /// </summary>
    string? Resolve(int processId, Exception primaryFailure);
}
