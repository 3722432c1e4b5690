/*
 * Wraps an already available value as an IAsyncResult that reports itself as finished and
 * completed synchronously, so the End half of a Begin/End pair can read the value from Data or
 * AsyncState without waiting.
 */
using System;
using System.Threading;

namespace Almelio.Desktop.BackgroundApp.Model
{
    public class CompletedAsyncResult<T> : IAsyncResult
    {
        T data;

        public CompletedAsyncResult(T data)
        { this.data = data; }

        public T Data
        { get { return data; } }

        #region IAsyncResult Members
        public object AsyncState
        { get { return data; } }

        public WaitHandle AsyncWaitHandle
        { get { throw new Exception("The method or operation is not implemented."); } }

        public bool CompletedSynchronously
        { get { return true; } }

        public bool IsCompleted
        { get { return true; } }
        #endregion
    }
}
