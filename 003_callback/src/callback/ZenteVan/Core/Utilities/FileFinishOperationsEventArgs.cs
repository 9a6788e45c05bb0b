/*
 * Event arguments carrying one integer result code, set once through an internal constructor.
 */
namespace callback.ZenteVan.Core.Utilities;

public sealed class FileFinishOperationsEventArgs : EventArgs
{
    internal FileFinishOperationsEventArgs(int hr)
    {
        HResult = hr;
    }

    public int HResult { get; }
}
