/*
 * Queue of untyped objects with enqueue, peek, dequeue, emptiness and count, plus Clear and
 * TrimExcess.
 */
namespace Zalmevik.Garratia
{
    public interface IQueue
    {
        void Enqueue(object thing);

        object Peek();

        object Dequeue();

        bool IsEmpty { get; }

        void Clear();

        void TrimExcess();

        int Count { get; }
    }
}
