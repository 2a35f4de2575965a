namespace CA.Core.ApplicationSettings;

using System;
using System.Collections.Generic;

/// <summary>
/// Provides access to the registered settings interfaces.
/// </summary>
public static class SettingsService
{
    /// <summary>
    /// Null means not initialized. Reset returns the service to that state.
    /// </summary>
    static Dictionary<Type, object> settings;

    /// <summary>
    /// Initializes access to settings interfaces. Registration of settings interfaces
    /// implementations is specific to each application and needs to be performed before
    /// using <see cref="Get{TInterface}"/> method.
    /// </summary>
    public static void Init()
    {
        // A second Init without Reset is rejected, so earlier registrations cannot be silently
        // dropped.
        if (settings != null)
        {
            throw new InvalidOperationException("SettingsService already initialized.");
        }

        settings = new Dictionary<Type, object>();
    }

    /// <summary>
    /// Gets back SettingsService state to null.
    /// It is intended to be used for test purposes only.
    /// </summary>
    public static void Reset()
    {
        settings = null;
    }

    /// <summary>Registers a settings interface.</summary>
    /// <param name="implementation">
    /// The implementation of the settings interface to register.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// SettingsService not initialized or provided settings interface already registered.
    /// </exception>
    public static void Register<TInterface>(TInterface implementation)
    {
        if (settings == null)
        {
            throw new InvalidOperationException("SettingsService not initialized before first use: " + typeof(TInterface).Name);
        }

        // Keys are the exact interface type. The same object may be registered under several
        // interfaces, but each interface only once.
        if (settings.ContainsKey(typeof(TInterface)))
        {
            throw new InvalidOperationException("Settings type already registered: " + typeof(TInterface).Name);
        }

        // Null is checked after the duplicate check, so a duplicate registration reports the
        // duplicate even when null is passed.
        if (implementation == null)
        {
            throw new ArgumentNullException(nameof(implementation));
        }

        settings[typeof(TInterface)] = implementation;
    }

    /// <summary>
    /// Gets a registered settings interface.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// SettingsService not initialized or provided settings interface not registered yet.
    /// </exception>
    public static TInterface Get<TInterface>()
    {
        if (settings == null)
        {
            throw new InvalidOperationException("SettingsService not initialized before first use: " + typeof(TInterface).Name);
        }

        // An unknown type throws instead of returning default, so callers never receive null.
        if (!settings.ContainsKey(typeof(TInterface)))
        {
            throw new InvalidOperationException("Settings type not registered: " + typeof(TInterface).Name);
        }

        return (TInterface)settings[typeof(TInterface)];
    }
}
