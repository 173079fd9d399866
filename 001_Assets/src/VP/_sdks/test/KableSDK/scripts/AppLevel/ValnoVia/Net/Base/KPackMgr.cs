/*
 * Base class for turning raw socket bytes into packets. Subclasses implement PackBuffer to parse
 * incoming bytes and queue finished packets with PushPack, while the main loop drains them with
 * PopPack. Push, pop and clear all take one lock because KSocket pushes from its receive thread
 * and pops on Unity's update. When the queue is empty PopPack returns NullPack, which is
 * default(T) unless overridden, and KSocket treats a null as the end of a batch.
 */
using System.Collections.Generic;

namespace ValnoVia.Net{
    public abstract class KPackMgr<T> where T:IKPack {
        protected Queue<T> packs;
        public KPackMgr(int packCacheSize = 10)
        {
            this.packCacheSize = packCacheSize;
            packs = new Queue<T>();
        }
		
        protected int packCacheSize = 10;
        public abstract void PackBuffer(byte[] buffer, int offset, int length);

        public virtual T NullPack()
        {
            return default(T);
        }

        /// <summary>
        /// A null result makes KSocket.Send fall back to the command's own EncodeToSend.
        /// </summary>
        public virtual byte[] EncodeToSend(IKCommand cmd)
        {
            return null;
        }

        public virtual IKPack DecodeByte(byte[] buffer, int offset, int length)
        {
            return null;
        }
        #region do with pack

        private object _lock_ = new object();
        public int packCount
        {
            get { return (packs == null) ? 0 : packs.Count; }
        }

        public void ClearPack()
        {
            lock(_lock_) 
            {
                packs.Clear();
            }
        }

        public T PopPack()
        {
            lock (_lock_)
            {
                if (packCount > 0)
                {
                    return packs.Dequeue();
                }
                else
                {
                    return NullPack();
                }
            }
            
        }

        protected void PushPack(T pack)
        {
            lock (_lock_)
            {
                packs.Enqueue(pack);
            }
        }
        protected void Test()
        {
            T p = PopPack();
            PushPack(p);
        }
        #endregion
    }
}
