/*
 * Records, for each profiled method, how often and for how long it was called from each calling
 * method, and which thread call stacks currently have it open. Every mutating member locks the
 * instance. Runtime's snapshot code takes the same monitor on each method before it reads Total
 * and CurrentActiveCalls and calls ListProfileStatus, so a report sees consistent numbers. A timed
 * call is expected to pair OnMethodEnter with OnMethodLeave for the same ThreadCallStack, while
 * pseudo methods only count calls through OnMethodEnterLeave.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DALRORO.Profiler
{
    /// <summary>
    /// Holds information about a method and the methods calling it. Some methods are really fake methods,
    /// let's call them pseudo methods, and are used to carry more information that we need. For pseudo
    /// methods only the calls are tracked. Every calling method gets an entry in the m_CalledBy table.
    /// </summary>
    class MethodInfo
    {
		/// <summary>
		/// Built with the private constructor, so these have handle 0 and null tables. They act as
		/// marker callers: NoMethod is filtered out of listings, and TotalMethod names the
		/// aggregate that Total returns.
		/// </summary>
		public static readonly MethodInfo NoMethod = new MethodInfo("[none]");
		public static readonly MethodInfo TotalMethod = new MethodInfo("[total]");

        /// <summary>
        /// Keyed by the caller's object reference, since no equality override is defined here;
        /// entries are created on first use and are only zeroed, never removed, by
        /// ClearProfileStatus.
        /// </summary>
        readonly IDictionary<MethodInfo, MethodCallStatus> m_CalledBy;
        /// <summary>
        /// Holds one entry per open call, newest first; a thread re-entering the method adds its
        /// stack again, so recursion shows up as duplicate entries.
        /// </summary>
        readonly List<ThreadCallStack> m_ActiveCalls;

        public readonly String Name;
        public readonly Int32 Handle;

        public Int32 RecursionCount;
        public Boolean HideAtRuntime;

        public MethodInfo(String name, Int32 handle)
        {
            Name = name;
            Handle = handle;
            m_CalledBy = new Dictionary<MethodInfo, MethodCallStatus>(s_CallsDefaultCount);
            m_ActiveCalls = new List<ThreadCallStack>();
        }
        public override string ToString()
        {
            return "{" + Name + "," + Handle + "}";
        }
        public String NameXMLSafe
        {
            get
            {
                return Name
                    .Replace("<", "&lt;")
                    .Replace(">", "&gt;")
                    .Replace("'", "&apos;");
            }
        }
        MethodInfo(String name)
        {
            Name = name;
            Handle = 0;
        }
        public Int32 CurrentActiveCalls
        {
            get { return m_ActiveCalls.Count; }
        }
        /// <summary>
        /// Called when a method is entered
        /// </summary>
        public void OnMethodEnter(ThreadCallStack tcs)
        {
            // Prevent other thread from changing status while we are doing this
            lock (this)
            {
                // An existing entry for this stack means the method is already open on this
                // thread, so the call is recursive: A calling A calling A raises RecursionCount by
                // 2.
                if (m_ActiveCalls.Contains(tcs))
                {
                    RecursionCount++;
                }
                m_ActiveCalls.Insert(0, tcs);
            }
        }
        /// <summary>
        /// Called when a method is left
        /// </summary>
        public void OnMethodLeave(ThreadCallStack tcs, MethodInfo caller, Int32 elapsed)
        {
            lock (this)
            {
                MethodCallStatus status;
                if (!m_CalledBy.TryGetValue(caller, out status))
                {
                    status = new MethodCallStatus(caller);
                    m_CalledBy.Add(caller, status);
                }
                status.Calls++;
                status.Elapsed += elapsed;
                // List.Remove drops the first match, which is the newest entry because
                // OnMethodEnter inserts at index 0.
                m_ActiveCalls.Remove(tcs);
            }
        }
        /// <summary>
        /// Closes an open call without recording any caller statistics.
        /// </summary>
        public void OnMethodLeave(ThreadCallStack tcs)
        {
            lock (this)
            {
                m_ActiveCalls.Remove(tcs);
            }
        }
        /// <summary>
        /// For pseudo methods we only track calls
        /// </summary>
        public void OnMethodEnterLeave(MethodInfo caller)
        {
            lock (this)
            {
                MethodCallStatus status;
                if (!m_CalledBy.TryGetValue(caller, out status))
                {
                    status = new MethodCallStatus(caller);
                    m_CalledBy.Add(caller, status);
                }
                status.Calls++;
            }
        }
        public void ClearProfileStatus()
        {
            lock (this)
            {
                foreach (MethodCallStatus info in m_CalledBy.Values)
                {
                    info.Calls = 0;
                    info.Elapsed = 0;
                }
                RecursionCount = 0;
            }
        }
        public void ListProfileStatus(TextWriter writer)
        {
            lock (this)
            {
                writer.WriteLine("<method handle='{0}' name='{1}'>", Handle, NameXMLSafe);
                MethodCallStatus[] statusList = new MethodCallStatus[m_CalledBy.Count];

                m_CalledBy.Values.CopyTo(statusList, 0);
                Array.Sort(statusList, MethodCallStatus.CompareByElapsed);
                foreach (MethodCallStatus status in statusList)
                {
                    // Zero-call entries remain after a clear and are skipped, as are calls
                    // attributed to NoMethod.
                    if ((status.Calls != 0) && !ReferenceEquals(status.Caller, NoMethod))
                    {
                        writer.WriteLine("<called-by {0}/>",
                            status.FormatStatusAttr(status.Caller));
                    }
                }
                writer.WriteLine("</method>");
            }
        }
        /// <summary>
        /// Sums every caller entry, NoMethod included, without taking the lock itself. For example,
        /// callers with 3 calls and 40 elapsed, and 2 calls and 10 elapsed, give Calls 5 and
        /// Elapsed 50.
        /// </summary>
        internal MethodCallStatus Total
        {
            get
            {
                MethodCallStatus total = new MethodCallStatus(TotalMethod);
                foreach (MethodCallStatus status in m_CalledBy.Values)
                {
                    total.Calls += status.Calls;
                    total.Elapsed += status.Elapsed;
                }
                return total;
            }
        }

        /// <summary>
        /// Initial capacity for each m_CalledBy dictionary.
        /// </summary>
        static int s_CallsDefaultCount = 5;
    }
}
