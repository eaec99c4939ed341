using System;
using System.Threading;
using DALRORO.Profiler;

namespace DALRORO.Examples
{
    /// <summary>
    /// Plays a profiled application: each method calls Private as the injector's code would, with
    /// the handles of names.txt (Main 0, Fibonacci 1, Tick 2, Hidden 3; Hidden is listed in hide.bin).
    /// Run with --wait to keep it running until Enter, so the runtime can be driven remotely.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Private.EnterMethod(int.MaxValue, 0);
            Console.WriteLine("IsProfiled={0} ReportFolder={1}", Runtime.IsProfiled, Runtime.ReportFolder);
            Console.WriteLine("Fibonacci(12)={0}", Fibonacci(12));
            for (int i = 0; i < 5; i++)
            {
                Tick();
            }
            Hidden();
            if (args.Length > 0 && args[0] == "--wait")
            {
                Console.WriteLine("Running; press Enter to end");
                Console.ReadLine();
            }
            Private.LeaveMethod();
            Private.TakeSnapshotAtMain();
        }

        static int Fibonacci(int n)
        {
            Private.EnterMethod(int.MaxValue, 1);
            int result = n < 2 ? n : Fibonacci(n - 1) + Fibonacci(n - 2);
            Private.LeaveMethod();
            return result;
        }

        static void Tick()
        {
            Private.EnterLeaveMethod(int.MaxValue, 2);
        }

        static void Hidden()
        {
            Private.EnterMethod(int.MaxValue, 3);
            Thread.Sleep(20);
            Private.LeaveMethod();
        }
    }
}
