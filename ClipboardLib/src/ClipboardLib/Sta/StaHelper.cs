/*
 * Runs a subclass's Work or Clear on a new background thread in a single-threaded apartment, which
 * Windows Forms clipboard calls need. A failed call is retried once after a one-second pause
 * unless DontRetryWorkOnFailed is set, and a second failure is swallowed.
 */
using System;
using System.Threading;

namespace ClipboardLib.Sta
{
	abstract class StaHelper
	{
		private readonly ManualResetEvent _complete = new ManualResetEvent(false);

		public bool DontRetryWorkOnFailed { get; set; }

		protected abstract void Work();
		protected abstract void Clear();

		public void Go()
		{
			Thread thread = new Thread(DoWork) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public void Reset()
		{
			Thread thread = new Thread(DoClear) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public void WaitForCompletion()
		{
			_complete.WaitOne();
		}

		private void DoWork()
		{
			try
			{
				try
				{
					_complete.Reset();
					Work();
				}
				catch (Exception)
				{
					if (DontRetryWorkOnFailed) throw;

					Thread.Sleep(1000); Work();
				}
			}
			catch (Exception)
			{
				// An exception left on this background thread would end the process.
			}
			finally
			{
				// Set in finally even when both attempts fail, so WaitForCompletion returns once
				// the thread ends, whatever the outcome.
				_complete.Set(); 
			}
		}

		private void DoClear()
		{
			try
			{
				try
				{
					_complete.Reset();
					Clear();
				}
				catch (Exception)
				{
					if (DontRetryWorkOnFailed) throw;

					Thread.Sleep(1000); Clear();
				}
			}
			catch (Exception)
			{
				// An exception left on this background thread would end the process.
			}
			finally
			{
				_complete.Set(); 
			}
		}

	}
}
