/*
 * Collects IFile items into batches and hands each batch to a populate callback. A batch is sent
 * when 100 items have gathered or when a timer fires every 300 ms, so consumers get files in
 * chunks. Add, Flush, the timer and Dispose all share the list under one lock, and Dispose stops
 * the timer and sends any remainder.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellemex.Framework.Picker.DataModel
{
    internal sealed class FileCache : IDisposable
    {
        private const Int32 CacheSize = 100;
        private const Int32 FlushWaitTime = 300;

        private Timer flushTimer;
        private PopulateCallback callback;
        private Object lockObject = new Object();

        private List<IFile> files = new List<IFile>(CacheSize);

        internal FileCache(PopulateCallback callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; it sends whatever has gathered since the last
        /// batch.
        /// </summary>
        private void FlusherThread(Object obj)
        {
            Flush();
        }

        internal void Flush()
        {
            lock (lockObject)
            {
                // An empty list is never passed to the callback.
                if (files.Count > 0)
                {
                    callback(files);
                    // A new list replaces the one handed over, so later adds don't change the
                    // batch the callback received.
                    files = new List<IFile>(CacheSize);
                }
            }
        }

        internal void Add(IFile file)
        {
            lock (lockObject)
            {
                // The timer starts on the first Add. It first fires 300 ms later and then every
                // 300 ms.
                if (flushTimer == null)
                {
                    flushTimer = new Timer(FlusherThread, null,
                        FlushWaitTime, FlushWaitTime);
                }
                files.Add(file);
                if (files.Count == CacheSize)
                {
                    callback(files);
                    files = new List<IFile>(CacheSize);
                }
            }
        }

        public void Dispose()
        {
            lock (lockObject)
            {
                if (flushTimer != null)
                {
                    flushTimer.Dispose();
                    flushTimer = null;
                }
                // Monitor locks are reentrant, so Flush can take the same lock this method already
                // holds.
                Flush();
            }
        }
    }
}
