/*
 * Debug check that the calling thread is in a single-threaded apartment, naming the caller's frame
 * on failure.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Ellemex.Framework.Picker.DataModel
{
    [SuppressMessage("Microsoft.Design", "CA1724:TypeNamesShouldNotMatchNamespaces")]   
    internal static class VerifyCall
    {
        /// <summary>
        /// Calls are removed from non-DEBUG builds, arguments included.
        /// </summary>
        [Conditional("DEBUG")]
        public static void OnSTAThread()
        {
            Trace.Assert(Thread.CurrentThread.GetApartmentState() == ApartmentState.STA,
                         "Call must be made on STA thread.", TraceHelper.GetCallFrame(1, 2));
        }
    }
}
