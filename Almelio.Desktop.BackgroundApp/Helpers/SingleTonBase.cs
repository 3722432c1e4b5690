/*
 * Gives each derived type T one shared instance, created lazily. Instance uses double-checked
 * locking over a volatile field, and the first read builds the object through a nested factory
 * whose static constructor calls T's non-public constructor by reflection. Static fields belong to
 * each closed generic type, so every T has its own lock and its own instance.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    public abstract class SingletonBase<T> where T : class
    {

        static readonly Object _syncRoot = new Object();
        static volatile T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        // The second check under the lock stops a thread that passed the first
                        // check from creating another instance.
                        if (_instance == null)
                            _instance = SingletonFactory.SingletonFactoryInstance;
                    }
                }
                return _instance;
            }

        }

        protected SingletonBase()
        {
        }

        private abstract class SingletonFactory
        {
            internal static readonly T SingletonFactoryInstance;

            static SingletonFactory()
            {
                // Runs once per T, on first access to SingletonFactoryInstance. An exception
                // thrown here surfaces as a TypeInitializationException.
                SingletonFactoryInstance = GetInstance();
            }

            private SingletonFactory()
            {
            }


            private static T GetInstance()
            {
                // The calling thread already holds this lock from Instance, and Monitor locks are
                // reentrant, so taking it again does not block.
                lock (_syncRoot)
                {
                    Type t = typeof(T);
                    try
                    {
                        // Only non-public instance constructors taking no arguments are searched,
                        // so a T with only a public constructor ends in the TypeLoadException
                        // below.
                        return (T)t.InvokeMember(t.Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.InvariantCulture);
                    }
                    catch (MissingMethodException e)
                    {
                        throw new TypeLoadException(
                            string.Format(CultureInfo.CurrentCulture,
                                          "The type '{0}' must have a private constructor to be used in the Singleton pattern.",
                                          t.FullName), e);
                    }
                }
            }

        }

    }
}
