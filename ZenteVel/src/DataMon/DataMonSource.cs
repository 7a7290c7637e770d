/*
 * Keeps a bounded history of data frames, newest first, and renders the newest one as text through
 * a view factory. Add and GetViewAsString take the same lock, so one thread can add frames while
 * another reads them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZenteVel.DataMon
{
    public class DataMonSource : IDataMonSource
    {
        private readonly int _maxCapacity;
        private readonly object _linkedListLock = new Object();
        private readonly LinkedList<DataFrame> _dataFrames = new LinkedList<DataFrame>();
        private readonly IDataMonViewFactory _hmiFactory;

        public DataMonSource(int maxCapacity, IDataMonViewFactory dataViewFactory)
        {
            _maxCapacity = maxCapacity;
            _hmiFactory = dataViewFactory;
        }

        /// <summary>
        /// Returns false for a null frame, or when inserting or pruning throws; the exception
        /// itself is swallowed.
        /// </summary>
        public bool Add(DataFrame frame)
        {
            bool retVal = true;

            if (frame != null)
            {
                try
                {
                    Monitor.Enter(_linkedListLock);
                    _dataFrames.AddFirst(frame);
                    Prune();
                }
                catch
                {
                    retVal = false;
                }
                finally
                {
                    Monitor.Exit(_linkedListLock);
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Called after every single insert, so removing one frame from the tail keeps the count at
        /// most _maxCapacity. With capacity 3, adding D to C,B,A gives D,C,B,A and drops A.
        /// </summary>
        private void Prune()
        {
            if (_dataFrames.Count > _maxCapacity)
            {
                _dataFrames.RemoveLast();
            }
        }

        public string GetViewAsString()
        {
            IDataMonView view = null;

            try
            {
                Monitor.Enter(_linkedListLock);

                if (_dataFrames.Count > 0)
                {
                    view = _hmiFactory.CreateDataMonView(_dataFrames.First.Value);
                }
            }
            finally
            {
                Monitor.Exit(_linkedListLock);
            }

            // The view is built under the lock but rendered after the lock is released. Null means
            // no frame has been added yet.
            if (view == null)
            {
                return null;
            }

            return view.GetViewAsString();
        }

        public DataHandlers.Val GetVal(ConfigSettings.Evaluation.PropertyId property)
        {
            return null;
        }
    }
}
