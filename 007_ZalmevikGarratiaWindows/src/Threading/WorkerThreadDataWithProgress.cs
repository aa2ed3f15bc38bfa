using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalmevik.Garratia.Windows.Threading
{
    /// <summary>
    /// Strongly typed value object for simple value types.
    /// </summary>
    /// <typeparam name="T">Value type</typeparam>
    /// <remarks>
    /// Inherits <see cref="Threading.WorkerThreadData"/> to support goups of inter-related data that
    /// can share a lock through the base object.
    /// </remarks>
    public class WorkerThreadValueTypeData<T> : WorkerThreadData
    {
        private T m_val;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WorkerThreadValueTypeData() : this(default(T))
        {
        }

        /// <summary>
        /// Constructor.  Sets initial value.
        /// </summary>
        /// <param name="initialValue"></param>
        public WorkerThreadValueTypeData(T initialValue)
        {
            this.m_val = initialValue;
        }

        /// <summary>
        /// Value abstraction.
        /// </summary>
        public T Value
        {
            get
            {
                T val;

                using (ReadLock)
                {
                    val = this.m_val;
                }

                return val;
            }
            set
            {
                using (WriteLock)
                {
                    this.m_val = value;
                }
            }
        }

        /// <summary>
        /// Each conversion takes the read lock on its own, so two conversions can see different
        /// values. A null argument throws NullReferenceException.
        /// </summary>
        public static implicit operator T(WorkerThreadValueTypeData<T> data)
        {
            return data.Value;
        }
    }

    /// <summary>
    /// Thread safe Queue for serializable data classes.  
    /// </summary>
    /// <typeparam name="T">Serializable data class</typeparam>
    public class WorkerThreadDataQueue<T> : WorkerThreadData where T : ISerializable
    {
        private Queue<T> m_queue = new Queue<T>();

        /// <summary>
        /// Thread safe method to add an item to the queue.
        /// </summary>
        /// <param name="value">Serializable data objects</param>
        public void Add(T value)
        {
            using (WriteLock)
            {
                this.m_queue.Enqueue(value);
            }
        }

        /// <summary>
        /// Thread safe method to get an item from the queue.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Get(out T value)
        {
            var result = false;

            // Dequeue changes the queue, so this takes the write lock. Checking Count and
            // dequeuing under one lock keeps another consumer from emptying the queue in between.
            using (WriteLock)
            {
                if (this.m_queue.Count > 0)
                {
                    value = this.m_queue.Dequeue();
                    result = true;
                }
                else
                {
                    // On an empty queue the out value is default(T), which is null for reference
                    // types, and the result is false. Callers must test the return value before
                    // using the item.
                    value = default(T);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Sample data transfer class.
    /// </summary>
    public class WorkerThreadDataWithProgress : WorkerThreadData
    {
        private string m_status;                // Status text from background thread
        private int m_progressMax;              // Max value for progress
        private int m_progressMin;              // Min value for progress
        private int m_progressVal;              // Current value for progress

        /// <summary>
        /// Constructor for WorkerThreadDataWithProgress.  Sets the progress reporting range for use by 
        /// foreground thread.
        /// </summary>
        /// <param name="progressMax">Max value for progress</param>
        public WorkerThreadDataWithProgress(int progressMax)
        {
            // Progress counts from 1. With progressMax 10, ProgressVal starts at 1 and reaches 10
            // after nine calls to CompleteOneInput.
            this.m_progressMin = 1;
            this.m_progressVal = 1;
            this.m_progressMax = progressMax;
        }

        /// <summary>
        /// Max value for progress reporting
        /// </summary>
        public int ProgressMax
        {
            get
            {
                int val;

                using (ReadLock)
                {
                    val = this.m_progressMax;
                }

                return val;
            }
        }

        /// <summary>
        /// Min value for progress reporting
        /// </summary>
        public int ProgressMin
        {
            get
            {
                // Read without a lock because this field is assigned only in the constructor.
                return this.m_progressMin;
            }
        }

        /// <summary>
        /// Progress description string.
        /// </summary>
        public string ProgressStatus
        {
            get
            {
                string val;

                using (ReadLock)
                {
                    val = this.m_status;
                }

                return val;
            }
            set
            {
                using (WriteLock)
                {
                    this.m_status = value;
                }
            }
        }

        /// <summary>
        /// Current value of progress report.
        /// </summary>
        public int ProgressVal
        {
            get
            {
                int val;

                using (ReadLock)
                {
                    val = this.m_progressVal;
                }

                return val;
            }
        }

        /// <summary>
        /// Advances current value of progress report by 1.
        /// </summary>
        public void CompleteOneInput()
        {
            using (WriteLock)
            {
                // The increment reads, adds and stores. Doing it under the write lock keeps
                // concurrent calls from losing counts. Nothing caps it at ProgressMax.
                this.m_progressVal++;
            }
        }
    }
}
