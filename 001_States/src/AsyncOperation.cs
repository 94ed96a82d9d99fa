/*
 * Turns a callback-style operation into a coroutine. Execute calls Operation and then yields once
 * per frame until the ResultCallback delegate is invoked. Wait does the same loop but never starts
 * Operation. The callback writes into the shared Value and sets done, which ends every loop that
 * is waiting on it.
 */
using System;

using System.Collections;

public delegate void DelegateResult<T>(T result);

public class AsyncOperation<T> where T : class
{
        public Action Operation
        {
                get;
                set;
        }

        public IEnumerator Execute
        {
                get { return GetEnumerator(true); }
        }

        public IEnumerator Wait
        {
                get { return GetEnumerator(false); }
        }

        public DelegateResult<T> ResultCallback
        {
                // Each get builds a new delegate, but all of them write into the same Value, so a
                // later call overwrites data set by an earlier one.
                get{ return new DelegateResult<T>(OperationComplete); }
        }

        public AsyncValue<T> Value
        {
                get;
                private set;
        }

        public AsyncOperation()
        {
                Value = new AsyncValue<T>();
        }

        private void OperationComplete(T data)
        {
                Value.data = data;
                Value.done = true;
        }

        /// <summary>
        /// Because this is an iterator, Operation runs only on the first MoveNext, when the
        /// coroutine starts, not when Execute is read.
        /// </summary>
        private IEnumerator GetEnumerator(bool doOperation)
        {       
                if (doOperation == true)
                {
                        Operation();
                }
                
                while(Value.done == false)
                {
                        yield return null;
                }
        }
}

public class AsyncValue<T1>
{
        public T1 data;
        public bool done;
}
