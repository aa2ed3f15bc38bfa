/*
 * Exposes one Queue<object> through IQueue, with each member forwarding to it; Peek and Dequeue on
 * an empty queue throw InvalidOperationException as Queue<T> does, so check IsEmpty first.
 */
using System.Collections;
using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.Garratia
{
	public class WrappedQueue : IQueue
	{
		public void Enqueue(object thing)
		{
			m_queue.Enqueue(thing);
		}
		public object Peek()
		{
			return m_queue.Peek();
		}
		public object Dequeue()
		{
			return m_queue.Dequeue();
		}
		public bool IsEmpty
		{
			get { return m_queue.Count == 0; }
		}
		public void Clear()
		{
			m_queue.Clear();
		}
		public void TrimExcess()
		{
			m_queue.TrimExcess();
		}
		public int Count
		{
			get { return m_queue.Count; }
		}
		Queue<object> m_queue = new Queue<object>();
	}
}
