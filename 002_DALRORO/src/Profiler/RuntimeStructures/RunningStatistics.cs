using DALRORO.Profiler.RuntimeStructures;
using System;

namespace DALRORO.Profiler.RuntimeStructures
{
	/// <summary>
	/// Keeps the running mean and variance in constant memory, using Welford's update on a count, a
	/// sum and two moments.
	/// </summary>
	class RunningStatistics {        
	   		int m_n; 					
			int m_sum;
	        double m_oldM, m_newM, m_oldS, m_newS;

	        /// <summary>
	        /// Clears all Statistics.
	        /// </summary>
			public void Clear(){
	            // Only the count and sum are reset. The next Push sees m_n == 1 and reseeds both
	            // moments, and Mean and Variance return 0 until then.
	            m_n = 0;
	            m_sum = 0;
	        }
	
	        /// <summary>
	        /// Pushes Value.
	        /// </summary>
	        /// <param name="x">Pushed value</param>
	        public void Push(int x) {
				m_n=m_n+1;
				m_sum=m_sum+x;
	            if (m_n == 1) {
	                m_oldM = m_newM = x;
	                m_oldS = 0.0;
	            }else {
	                // Example: pushing 2, 4 and 6 gives means 2, 3 and 4 and m_newS values 0, 2
	                // and 8, so Variance = 8 / 2 = 4.
	                m_newM = m_oldM + (x - m_oldM)/m_n;
	                m_newS = m_oldS + (x - m_oldM)*(x - m_newM);
	                m_oldM = m_newM; 
	                m_oldS = m_newS;
	            }
	        }
	
			/// <summary>
	        /// Returns the NumDataValues.
	        /// </summary>
	        public int NumDataValues {
	            get { return m_n; }
	        }
	
			/// <summary>
	        /// Returns the Sum
	        /// </summary>
	        public double Sum {
	            get { return m_sum; }
	        }
	
	        /// <summary>
	        /// Returns the mean
	        /// </summary>
	        public double Mean {
				get { return (m_n > 0) ? m_newM : 0.0; }
			
	        }
	
	        /// <summary>
	        /// Returns the variance
	        /// </summary>
	        public double Variance {
				// This is the sample variance with an n - 1 divisor. It is 0 until two values have
				// been pushed.
				get { return ( (m_n > 1) ? m_newS/(m_n - 1) : 0.0 ); }
	        }
	
	        /// <summary>
	        /// Returns the StandardDeviation
	        /// </summary>
	        public double StandardDeviation {
	            get { return Math.Sqrt( Variance ); }
	        }
	
	    }
}
