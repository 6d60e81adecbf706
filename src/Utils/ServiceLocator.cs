/*
 * Holds services in a registry that creates them lazily. Add records which concrete type serves a
 * requested type. Get creates that type once with its parameterless constructor and returns the
 * same instance afterwards. Remove drops both the registration and any created instance.
 */
using System;
using System.Collections.Generic;

namespace TeslRebornPlugin.Utils;

public class ServiceLocator
{
    private readonly Dictionary<Type, object> _services = [];
    private readonly Dictionary<Type, Type> _registrations = [];
    
    public static ServiceLocator Instance { get; private set; } = new ServiceLocator();

    public void Add<T>() where T : class, new()
    {
        // Registering again replaces the mapping but not an instance already created by Get.
        _registrations[typeof(T)] = typeof(T);
    }

    public void Add<TService, TImplementation>() where TImplementation : class, TService, new()
    {
        _registrations[typeof(TService)] = typeof(TImplementation);
    }

    public void Remove<T>()
    {
        _services.Remove(typeof(T));
        _registrations.Remove(typeof(T));
    }

    public T Get<T>()
    {
        if (_services.TryGetValue(typeof(T), out var service))
        {
            return (T)service;
        }

        if (_registrations.TryGetValue(typeof(T), out var implementationType))
        {
            // The new() constraint on Add guarantees the parameterless constructor Activator
            // needs.
            var instance = Activator.CreateInstance(implementationType);
            
            _services[typeof(T)] = instance;
            
            return (T)instance;
        }
        
        // Requesting a type that was never registered, or was removed, throws.
        throw new Exception($"Service of type {typeof(T)} is not registered.");
    }    
}
