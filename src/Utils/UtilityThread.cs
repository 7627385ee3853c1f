/*
 * Runs queued delegates one at a time, in enqueue order, on one below-normal-priority background
 * thread started with the singleton. The worker waits only when the queue is empty, then drains
 * it, running each delegate outside the lock so that new work can be added meanwhile. With
 * iWakeupNow false, a job enqueued while the worker waits stays queued until a later pulse.
 */
using System.Collections.Generic;
using System.Threading;

namespace PrisaZo.Utils
{
	public class UtilityThread
	{
	    public delegate void WorkDelegate();
	    
		private Thread mUtilityThread;
		private Queue<WorkDelegate> mWorkQueue = new Queue<WorkDelegate>();

		private UtilityThread() 
		{
			mUtilityThread = new Thread(new ThreadStart(Run));
			mUtilityThread.Name = "UtilityThread";
			mUtilityThread.Priority = ThreadPriority.BelowNormal;
			mUtilityThread.IsBackground = true;
			mUtilityThread.Start();
		}

        private static UtilityThread mSingleton = new UtilityThread();
        public static UtilityThread Singleton
        {
            get { return mSingleton; }
        }

		public void Enqueue(WorkDelegate iDelegate, bool iWakeupNow = true) 
		{
			lock(mWorkQueue) 
			{
				mWorkQueue.Enqueue(iDelegate);
				if (iWakeupNow)
					Monitor.Pulse(mWorkQueue);
			}
		}
		
		public void Run() 
		{
			while(true) 
			{
				WorkDelegate current = null;

				lock(mWorkQueue) 
				{
					if (mWorkQueue.Count == 0)
						Monitor.Wait(mWorkQueue);
				}

				while(mWorkQueue.Count > 0) 
				{
					lock(mWorkQueue) 
					{
						current = mWorkQueue.Dequeue();
					}

					current();
				}
			}
		}
	}
}
