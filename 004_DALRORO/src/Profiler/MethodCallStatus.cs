using System;
using System.Collections.Generic;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Encapsulate the accumulation of 'time spent' and 'over how many calls' for one edge
    /// in the call-graph.
    /// </summary>
    internal class MethodCallStatus
    {
        /// <summary>
        /// Calls to this edge.
        /// </summary>
        public int Calls;

        /// <summary>
        /// Time spent on the call.
        /// </summary>
        public int Elapsed;

        /// <summary>
        /// The caller in this edge.
        /// </summary>
        public readonly MethodInfo Caller;

        /// <summary>
        /// Create a new call status for <code>caller</code>.
        /// This stores no state yet and is used as a 'template' in bookkeeping.
        /// </summary>
        /// <param name="caller">The caller of the edge.</param>
        public MethodCallStatus(MethodInfo caller)
        {
            Caller = caller;
            Calls = 0;
            Elapsed = 0;
        }

        /// <summary>
        /// Comparer method for list-sorting methods by status values.
        /// Order by higher elapsed time first.
        /// </summary>
        /// <param name="c1">Compare to <code>c2</code>.</param>
        /// <param name="c2">Compare with <code>c1</code>.</param>
        /// <returns>A negative value if <code>c1</code> has a higher elapsed time than <code>c2</code>.</returns>
        public static int CompareByElapsed(MethodCallStatus c1, MethodCallStatus c2)
        {
            // Subtracting is used for descending order, for example 50 - 80 = -30 puts c1 with 80
            // first. Very large opposite values could overflow.
            return c2.Elapsed - c1.Elapsed;
        }

        /// <summary>
        /// Format this status for final output.
        /// </summary>
        public String FormatStatusAttr(MethodInfo method)
        {
            // The name comes from NameXMLSafe because it is inserted inside single-quoted
            // attribute values.
            return String.Format("calls='{0}' totaltime='{1}' handle='{2}' name='{3}'", Calls, Elapsed, method.Handle, method.NameXMLSafe);
        }
    }
}
