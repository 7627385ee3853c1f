/*
 * A binary lock built on Monitor over the instance: Lock waits until the lock is free,
 * LockIfAvailable takes it only if it can do so without waiting, and Release frees it and wakes
 * all waiters.
 */
using System.Threading;

namespace PrisaZo.Utils
{
    public class SimpleLock
    {
        private bool mAvailable = true;

        public bool LockIfAvailable()
        {
            lock(this)
            {
                if (mAvailable)
                {
                    mAvailable = false;
                    return true;
                }
                else
                    return false;
            }
        }
        public void Lock()
        {
            lock (this)
            {
                // The lock is not reentrant and has no owner, so the same thread locking twice
                // waits, and any thread may Release.
                while (!mAvailable)
                    Monitor.Wait(this);
                mAvailable = false;
            }
        }
        public void Release()
        {
            lock (this)
            {
                mAvailable = true;
                Monitor.PulseAll(this);
            }
        }
    }
}
