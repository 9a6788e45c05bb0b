/*
 * Wraps the shell32 SHChangeNotify call to make the Windows shell refresh icons; both public
 * methods send the same association-changed event with no items and the FLUSH flag.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan;

namespace DriveV4.Core;

public class ShellExtensions
{
    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, IntPtr dwItem1, IntPtr dwItem2);

    [Flags]
    private enum SHCNE : uint
    {
        /// <summary>
        /// アイテムまたはフォルダのアイコンに影響する変更があった。dwItem1はIDLIST*、dwItem2は未使用
        /// </summary>
        UPDATEITEM = 0x00002000,

        /// <summary>
        /// フォルダのアイコンに影響する変更があった。dwItem1はIDLIST*、dwItem2は未使用
        /// </summary>
        UPDATEDIR = 0x00001000,

        /// <summary>
        /// ファイルの拡張子の関連付けを変更した
        /// </summary>
        ASSOCCHANGED = 0x08000000,

        /// <summary>
        /// 一般的な製品情報のアイコンへ影響する変更があった
        /// </summary>
        UPDATEIMAGE = 0x00008000,
    }

    [Flags]
    private enum SHCNF : uint
    {
        /// <summary>
        /// dwItem1とdwItem2はIDLIST*
        /// </summary>
        IDLIST = 0x00000000,

        /// <summary>
        /// パスはUnicode
        /// </summary>
        PATHW = 0x00000005,

        /// <summary>
        /// dwItem1とdwItem2はDWORD値を指す
        /// </summary>
        DWORD = 0x00000003,

        /// <summary>
        /// すぐに全イベントを処理する
        /// </summary>
        FLUSH = 0x00001000,

        /// <summary>
        /// 最小時間後に一部のイベントを処理する
        /// </summary>
        FLUSHNOWAIT = 0x00002000,
    }

    public static void UpdateOverlayIcons()
    {
        // An association-changed event with both item pointers zero makes the shell refresh icons
        // broadly, which is how new overlays become visible; FLUSH makes the call return only
        // after the event has been processed.
        SHChangeNotify(SHCNE.ASSOCCHANGED, SHCNF.FLUSH, IntPtr.Zero, IntPtr.Zero);
    }

    public static void UpdateAll()
    {
        // Sends the same event as UpdateOverlayIcons, so callers get a full refresh either way.
        SHChangeNotify(SHCNE.ASSOCCHANGED, SHCNF.FLUSH, IntPtr.Zero, IntPtr.Zero);
    }
}
