using System;
using System.Collections.Generic;

namespace TELVERIX.Helpers.IOC
{
    /// <summary>
    /// Holds the platform's services, one instance per interface.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> _Singletons = new Dictionary<Type, object>();

        public static void RegisterSingleton<T>(T instance)
        {
            lock (_Singletons)
                _Singletons[typeof(T)] = instance;
        }

        /// <summary>
        /// Throws when nothing was registered for T.
        /// </summary>
        public static T Resolve<T>()
        {
            lock (_Singletons)
                return (T)_Singletons[typeof(T)];
        }
    }
}
