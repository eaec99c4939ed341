using DALRORO.Profiler.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace DALRORO.Profiler
{
	/// <summary>
	/// Holds the profiling data of a single method.
	/// </summary>
	class MethodInfo
	{
		private const int c_CallsDefaultCount = 5;
				
		public readonly string Name;
		public readonly string Parameters;
		public readonly int Handle;
		public bool HideAtRuntime;

		// The following members can be accessed when the profiler.TimerThread is holding the lock
		public readonly IDictionary<MethodInfo, MethodCaller> CalledBy;
		public readonly List<ThreadCallStack> ActiveCalls;
		public int MaxTotalElapsed;
		public int MaxSelfElapsed;
		/// <summary>
		/// Minimums start at Int32.MaxValue so the first recorded time always replaces them.
		/// </summary>
		public int MinTotalElapsed = Int32.MaxValue;
		public int MinSelfElapsed = Int32.MaxValue;

		/// <summary>
		/// These sentinels use the private constructor, which leaves CalledBy and ActiveCalls null.
		/// The members that read those collections throw on them.
		/// </summary>
		public static readonly MethodInfo NoMethod = new MethodInfo("[none]");
		public static readonly MethodInfo TotalMethod = new MethodInfo("[total]");

		public MethodInfo( string name, string parameters, int handle ) {
			Name = name;
			Parameters = parameters;
			Handle = handle;

			// Let the profiler adapt the collection size if it needs to
			CalledBy = new Dictionary<MethodInfo, MethodCaller>( c_CallsDefaultCount );
			ActiveCalls = new List<ThreadCallStack>();
		}

		public override string ToString()
		{
			return string.Format("[{0}{1}, {2}]", Name, Parameters, Handle);
		}

		public string XMLAttrID {
			get {
				// Apostrophes are escaped too, which keeps the single-quoted attributes well
				// formed.
				return string.Format("handle='{0}' name='{1}' param='{2}'", Handle, ContentHelper.EscapeXml(Name), ContentHelper.EscapeXml(Parameters));
			}
		}

		// The programmer can call Methodx.Name but not 'new MethodData( name )'
		private MethodInfo( string name ) {
			Name = name;
			Parameters = "";
			Handle = 0;
		}

		/// <summary>
		/// Returns the number of active method calls
		/// Only valid when holding lock 
		///</summary>
		public int CurrentActiveCalls { get { return ActiveCalls.Count; } }

		public void ClearProfileStatus() {
			// This locks the instance, as ListProfileStatus does.
			lock ( this ) {
				// Clear CalledBy
				foreach ( MethodCaller mc in CalledBy.Values ) {
					// Entries are zeroed, not removed, so the set of known callers survives a
					// clear. ActiveCalls is left untouched.
					mc.Calls = 0;
					mc.Elapsed = 0;
				}
				MinTotalElapsed = Int32.MaxValue;
				MaxTotalElapsed = 0;
				MinSelfElapsed = Int32.MaxValue;
				MaxSelfElapsed = 0;
			}
		}

		public void ListProfileStatus( TextWriter writer ) {
			lock ( this ) {
				writer.WriteLine( "<method {0}>", XMLAttrID );

				// Print CalledBy summary
				MethodCaller[] mcar = new MethodCaller[CalledBy.Count];
				CalledBy.Values.CopyTo( mcar, 0 );
				// The array is sorted by Elapsed, largest first.
				Array.Sort( mcar, MethodCaller.CompareByElapsed );
				foreach ( MethodCaller mc in mcar ) {
					// Callers with no calls and the NoMethod sentinel are left out of the output.
					if ( mc.Calls != 0 && mc.Caller != MethodInfo.NoMethod ) {
						writer.WriteLine( "<called-by {0}/>", mc.FormatStatusAttr( mc.Caller ) );
					}
				}

				writer.WriteLine( "</method>" );
			}
		}

		internal MethodCaller Total
		{
			get
			{
				// The sum covers every caller, including NoMethod, in a fresh object, and takes no
				// lock.
				MethodCaller result = new MethodCaller(MethodInfo.TotalMethod);
				foreach (MethodCaller caller in this.CalledBy.Values)
				{
					result.Calls += caller.Calls; 
					result.Elapsed += caller.Elapsed;
				}

				return result;
			}
		}
	}

	/// <summary>
	/// This class reundantly holds caller information to avoid indirect lookups during profiling
	/// All fields can be accessed when the profiler.TimerThread lock is held.
	/// </summary>
	class MethodCaller
	{
		public long Calls;
		public int Elapsed;
		public readonly MethodInfo Caller;
		
		public MethodCaller(MethodInfo caller)
		{
			Caller = caller;
			Calls = 0;
			Elapsed = 0;
		}

		public string FormatStatusAttr( MethodInfo method ) {
			return string.Format(
				"calls='{0}' totaltime='{1}' {2}", 
				Calls,
				Elapsed,
				method.XMLAttrID
			);
		}

		public static int CompareByElapsed( MethodCaller c1, MethodCaller c2 ) {
			// The reversed arguments give descending order. Elapsed 30, 10 and 20 sorts to 30, 20,
			// 10.
			return c2.Elapsed.CompareTo( c1.Elapsed );
		}
	}
}
