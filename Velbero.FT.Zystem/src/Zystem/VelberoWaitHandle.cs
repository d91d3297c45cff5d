using System;
using System.Threading ;

namespace Velbero.FT.Zystem
{
	/// <summary>
	/// Summary description for WaitHandle.
	/// </summary>
	public class VelberoWaitHandle :IDisposable
	{
		private TimerCallback mTimerCallback;
		private Timer mTimer;
		private ManualResetEvent mReset;

		private bool mThreadSuccess=false;
		
		private bool mIsDisposed = false ;

	

		public VelberoWaitHandle()
		{
		}

		#region IDisposable Members

		/// <summary>
		/// mReset exists only after WaitOne has run; before that there is no event to close.
		/// </summary>
		public void Dispose()
		{
			mIsDisposed  = true ;

			if(mTimer  != null)
				mTimer.Dispose();
			
			if(mReset != null)
				mReset.Close();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Invokes a wait of the threads invoking the wait-handle till the event
		/// is set or time-out happens
		/// </summary>
		/// <param name="timeout"></param>
		public bool WaitOne(int timeout)
		{
			try
			{
				mThreadSuccess = false;

				// Setting the disposed to safe-state
				mIsDisposed = false;

				// The event is made, and the one before it closed, before the timer starts, so even
				// a zero timeout finds it.
				if(mReset != null)
					mReset.Close();
				mReset = new ManualResetEvent(false);

				mTimerCallback = new TimerCallback(TimerElapsed);
				// Fires once after timeout milliseconds; the period is infinite, so there is no
				// repeat.
				mTimer = new Timer(mTimerCallback, null, timeout, Timeout.Infinite);

				mReset.WaitOne();

				return mThreadSuccess;
			}

			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Releases the wait and marks the thread as success
		/// </summary>
		public void Set()
		{
			try
			{
				mThreadSuccess = true;
				mTimer.Dispose();
				mReset.Set();
			}

			catch
			{
			}
		}

		/// <summary>
		/// Releases the WaitHandle with thread marked as failure
		/// </summary>
		public void Reset()
		{
			try
			{
				mThreadSuccess = false;
				mTimer.Dispose();
				mReset.Set();
			}

			catch
			{
			}
		}

		/// <summary>
		/// Restarts the WaitHandle without closing the thread.
		/// </summary>
		public void Close()
		{
			try{
				mThreadSuccess = false;
				mTimer.Dispose();
				mReset.Close();
				mReset = new ManualResetEvent(false);
			}
			catch{}
		}


		/// <summary>
		/// Runs on a timer thread; after Dispose it only releases the timer and leaves the event
		/// alone.
		/// </summary>
		private void TimerElapsed(Object state)
		{
			if(!mIsDisposed)
			{
				mThreadSuccess = false;
				mReset.Set();
			}

			if(mTimer != null)
				mTimer.Dispose();
		}

		#endregion


	}
}
