/*
 * Carries one progress report to event handlers as two counts: the total amount of work and the
 * work done so far.
 */
using System;
using WindowsShell = callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Utilities
{
    public sealed class FileUpdateProgressEventArgs : EventArgs
    {
        internal FileUpdateProgressEventArgs(int workTotal, int workSoFar)
        {
            WorkTotal = workTotal;
            WorkSoFar = workSoFar;
        }

        public int WorkTotal { get; }
        public int WorkSoFar { get; }
    }
}
