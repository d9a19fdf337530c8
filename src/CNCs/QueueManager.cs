/*
 * Holds Action callbacks in first-in, first-out order: Add appends one, Pop removes and returns
 * the oldest, and IsEmpty and Contains let callers check the queue before popping or adding.
 */
using System;
using System.Collections;

namespace ZenviTo.CNCs
{
    public class QueueManager
    {
        /// <summary>
        /// This is a non-generic Queue, so Pop casts each item back to Action; it has no locking
        /// here.
        /// </summary>
        private Queue functionsQueue;

        public bool IsEmpty { 
            get { 
                if (functionsQueue.Count == 0) return true; 
                else return false; 
            } 
        }

        public QueueManager()
        {
            functionsQueue = new Queue();
        }

        /// <summary>
        /// Uses delegate equality, so a match needs the same method and target; a fresh lambda with
        /// the same body may not match.
        /// </summary>
        public bool Contains(Action action) {
            if (functionsQueue.Contains(action)) return true;
            else return false;
        }

        /// <summary>
        /// Dequeue throws InvalidOperationException on an empty queue, so check IsEmpty first; a
        /// null passed to Add comes back as null.
        /// </summary>
        public Action Pop()
        {
            return functionsQueue.Dequeue() as Action;
        }

        public void Add(Action function)
        {
            functionsQueue.Enqueue(function);
        }
    }
}
