using System;
using System.Collections.Generic;
using System.Threading;
using Dazzle.DB;

namespace Dazzle
{
    /// <summary>
    /// Jobs run one at a time on a single background thread, the most recently asked for first.
    /// </summary>
    public sealed class BackgroundJobList
    {
        public static readonly BackgroundJobList Instance = new BackgroundJobList();

        readonly LinkedList<KeyValuePair<string, Action>> queue = new LinkedList<KeyValuePair<string, Action>>();
        Thread worker;

        BackgroundJobList()
        {
        }

        /// <summary>
        /// Puts the job at the front of the low priority queue. A key already queued is moved to
        /// the front, keeping its first action, and is not queued twice.
        /// </summary>
        public void AddToLowPriorityQueueOrReorder(string key, Action action)
        {
            lock (queue)
            {
                for (LinkedListNode<KeyValuePair<string, Action>> node = queue.First; node != null; node = node.Next)
                {
                    if (node.Value.Key == key)
                    {
                        queue.Remove(node);
                        queue.AddFirst(node);
                        return;
                    }
                }

                queue.AddFirst(new KeyValuePair<string, Action>(key, action));
                if (worker == null)
                {
                    worker = new Thread(Run) { IsBackground = true, Name = "BackgroundJobList" };
                    worker.Start();
                }
                else
                    Monitor.Pulse(queue);
            }
        }

        void Run()
        {
            while (true)
            {
                KeyValuePair<string, Action> job;
                lock (queue)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(queue);
                    job = queue.First.Value;
                    queue.RemoveFirst();
                }

                try
                {
                    job.Value();
                }
                catch (Exception e)
                {
                    Tracer.Misc.Error(e, "Background job {0}", job.Key);
                }
            }
        }
    }
}
