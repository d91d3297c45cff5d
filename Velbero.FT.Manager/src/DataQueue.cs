/*
 * A first-in, first-out queue of byte arrays over a non-generic Queue. Enqueue, Dequeue and Peek
 * take the queue's SyncRoot lock. Errors come back as false or null instead of exceptions.
 */
using System.Collections;

namespace Velbero.FT.Manager
{
    public class DataQueue
    {
        Queue mQueue;

        public DataQueue()
        {
            mQueue = new Queue();
        }

        public int Count
        {
            get { return mQueue.Count; }
        }

        /// <summary>
        /// True when Count is above zero.
        /// </summary>
        public bool HasData
        {
            get
            {
                if (mQueue.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Queue accepts null, and a queued null later comes out of Dequeue looking the same as an
        /// empty queue.
        /// </summary>
        public bool Enqueue(byte[] pData)
        {
            try
            {
                lock (mQueue.SyncRoot)
                {
                    mQueue.Enqueue(pData);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


        public byte[] Dequeue()
        {
            try
            {
                // The count is read outside the lock. If the queue empties between this check and
                // the Dequeue, the exception is caught and null returned.
                if (mQueue.Count == 0)
                    return null;

                byte[] _data;

                lock (mQueue.SyncRoot)
                {
                    _data = (byte[])mQueue.Dequeue();
                }

                return _data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the oldest entry without removing it, or null when empty.
        /// </summary>
        public byte[] Peek()
        {
            try
            {
                if (mQueue.Count == 0)
                    return null;

                byte[] _data;

                lock (mQueue.SyncRoot)
                {
                    _data = (byte[])mQueue.Peek();
                }

                return _data;
            }
            catch
            {
                return null;
            }
        }

        public void Clear()
        {
            mQueue.Clear();
        }



    }
}
