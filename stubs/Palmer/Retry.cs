// Stand-in for the Palmer retry library, which cannot be had here; written from the app's ApiClient, the only caller:
// Retry.On<TException>().For(n).AndOn<TOther>().For(m)...With(context => ...).Value
// With runs the action at once; each listed exception type (or a subclass) has its own number of retries. Any other
// exception, or one whose retries are spent, reaches the caller.
using System;
using System.Collections.Generic;

namespace Palmer
{
    public static class Retry
    {
        public static RetryCondition On<TException>() where TException : Exception
        {
            return new RetryCondition().AndOn<TException>();
        }
    }

    public class RetryCondition
    {
        private readonly List<Type> exceptionTypes = new List<Type>();
        private readonly List<int> retries = new List<int>();

        public RetryCondition AndOn<TException>() where TException : Exception
        {
            exceptionTypes.Add(typeof(TException));
            retries.Add(0);
            return this;
        }

        /// <summary>Number of retries for the exception type named last.</summary>
        public RetryCondition For(int times)
        {
            retries[retries.Count - 1] = times;
            return this;
        }

        public RetryResult<T> With<T>(Func<RetryContext, T> action)
        {
            var context = new RetryContext();
            var used = new int[exceptionTypes.Count];
            while (true)
            {
                try
                {
                    return new RetryResult<T>(action(context));
                }
                catch (Exception ex)
                {
                    int i = exceptionTypes.FindIndex(t => t.IsInstanceOfType(ex));
                    if (i < 0 || used[i] >= retries[i])
                        throw;
                    used[i]++;
                }
            }
        }
    }

    /// <summary>Handed to each attempt; the caller reads nothing from it.</summary>
    public class RetryContext
    {
    }

    public class RetryResult<T>
    {
        internal RetryResult(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
