/*
 * Holds one service instance per type on a GameObject kept across scene loads, handing each out by
 * the type it was registered under.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Code.DI
{
    public class DIContainer : MonoBehaviour
    {
        private readonly Dictionary<Type, object> _services = new();
        
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
        
        /// <summary>
        /// Keyed by T, not the runtime type; a repeated T keeps the first instance and only logs.
        /// </summary>
        public void Register<T>(T service)
        {
            var type = typeof(T);

            if (!_services.TryAdd(type, service))
            {
                Debug.LogWarning($"Service {type} is already registered.");
            }
        }
        
        public T Resolve<T>()
        {
            var type = typeof(T);

            if (_services.TryGetValue(type, out var service))
            {
                return (T)service;
            }

            throw new Exception($"Service {type} not found.");
        }
    }
}
