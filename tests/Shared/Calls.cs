using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DALRORO.Profiler;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALRORO.Tests
{
    /// <summary>
    /// Plays the injected code with the handles of names.txt; Hidden is listed in hide.bin.
    /// Shared by the runtime test projects.
    /// </summary>
    static partial class Calls
    {
        public const int Outer = 0, Recurse = 1, Counted = 2, Hidden = 3, Inner = 4;

        /// <summary>
        /// Outer calls Recurse(3) (which sleeps at the bottom), Counted twice, and Hidden, which calls Inner.
        /// </summary>
        public static void Scenario()
        {
            Private.EnterMethod(int.MaxValue, Outer);
            Recursion(3);
            Private.EnterLeaveMethod(int.MaxValue, Counted);
            Private.EnterLeaveMethod(int.MaxValue, Counted);
            Private.EnterMethod(int.MaxValue, Hidden);
            Private.EnterMethod(int.MaxValue, Inner);
            Thread.Sleep(20);
            Private.LeaveMethod();
            Private.LeaveMethod();
            Private.LeaveMethod();
        }

        static void Recursion(int depth)
        {
            Private.EnterMethod(int.MaxValue, Recurse);
            if (depth > 1)
                Recursion(depth - 1);
            else
                Thread.Sleep(30);
            Private.LeaveMethod();
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Calls and totaltime of the method's called-by entry for the given caller, null if absent.
        /// </summary>
        public static int[] CalledBy(XDocument report, string method, string caller)
        {
            XElement entry = report.Descendants("method").Where(m => (string)m.Attribute("name") == "DALRORO.Tests.Calls." + method)
                .Elements("called-by").FirstOrDefault(c => (string)c.Attribute("name") == "DALRORO.Tests.Calls." + caller);
            return entry == null ? null : new[] { (int)entry.Attribute("calls"), (int)entry.Attribute("totaltime") };
        }
    }
}
