using System.Collections.Generic;

namespace ValnoVia.Net
{
	// `count` queues of one channel (e.g. sent and received messages); Pop answers the oldest pushed item of any queue
	public class KChannel<T> where T : class
	{
		protected Queue<KeyValuePair<long, T>>[] queues;
		protected long seq;

		public KChannel(int count)
		{
			queues = new Queue<KeyValuePair<long, T>>[count];
			for (int i = 0; i < count; i++) queues[i] = new Queue<KeyValuePair<long, T>>();
		}

		public void Push(T item, int queueId)
		{
			lock (queues) {
				queues[queueId].Enqueue(new KeyValuePair<long, T>(seq++, item));
			}
		}

		public T Pop()
		{
			lock (queues) {
				Queue<KeyValuePair<long, T>> oldest = null;
				foreach (var q in queues) {
					if (q.Count > 0 && (oldest == null || q.Peek().Key < oldest.Peek().Key)) oldest = q;
				}
				return oldest == null ? null : oldest.Dequeue().Value;
			}
		}
	}
}
