namespace CA.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Strongly typed generic delegate-wrapping class for threadsafe caching.
    /// </summary>
    public class Cacheable
    {
        private readonly Delegate targetFunction;
        private readonly Delegate keyFunction;
        /// <summary>
        /// Never evicted: every distinct argument set stays cached for the life of the wrapper.
        /// </summary>
        private readonly Dictionary<object, object> cache = new Dictionary<object, object>();

        private Cacheable(Delegate targetFunction, Delegate keyFunction)
        {
            this.targetFunction = targetFunction;
            this.keyFunction = keyFunction;
        }

        /// <summary>
        /// Create a cacheable version of the provided function with 1 parameter.
        /// </summary>
        /// <typeparam name="T1">Function parameter 1.</typeparam>
        /// <typeparam name="TResult">Result type of the function.</typeparam>
        /// <param name="targetFunction">The targeted function to wrap.</param>
        /// <param name="keyFunction">An optional function to evaluate key.</param>
        /// <returns>A cacheable version of the function.</returns>
        public static Func<T1, TResult> Create<T1, TResult>(Func<T1, TResult> targetFunction, Func<T1, object> keyFunction = null)
        {
            // Each call to Create gets its own cache, so two wrappers around the same function
            // share nothing.
            var cacheable = new Cacheable(targetFunction, keyFunction);

            return t1 => cacheable.GetCachableValue<TResult>(t1);
        }

        /// <summary>
        /// Create a cacheable version of the provided function with 2 parameters.
        /// </summary>
        /// <typeparam name="T1">Function parameter 1.</typeparam>
        /// <typeparam name="T2">Function parameter 2.</typeparam>
        /// <typeparam name="TResult">Result type of the function.</typeparam>
        /// <param name="targetFunction">The targeted function to wrap.</param>
        /// <param name="keyFunction">An optional function to evaluate key.</param>
        /// <returns>A cacheable version of the function.</returns>
        public static Func<T1, T2, TResult> Create<T1, T2, TResult>(Func<T1, T2, TResult> targetFunction, Func<T1, T2, object> keyFunction = null)
        {
            var cacheable = new Cacheable(targetFunction, keyFunction);

            return (t1, t2) => cacheable.GetCachableValue<TResult>(t1, t2);
        }

        /// <summary>
        /// Create a cacheable version of the provided function with 3 parameters.
        /// </summary>
        /// <typeparam name="T1">Function parameter 1.</typeparam>
        /// <typeparam name="T2">Function parameter 2.</typeparam>
        /// <typeparam name="T3">Function parameter 3.</typeparam>
        /// <typeparam name="TResult">Result type of the function.</typeparam>
        /// <param name="targetFunction">The targeted function to wrap.</param>
        /// <param name="keyFunction">An optional function to evaluate key.</param>
        /// <returns>A cacheable version of the function.</returns>
        public static Func<T1, T2, T3, TResult> Create<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> targetFunction, Func<T1, T2, T3, object> keyFunction = null)
        {
            var cacheable = new Cacheable(targetFunction, keyFunction);

            return (t1, t2, t3) => cacheable.GetCachableValue<TResult>(t1, t2, t3);
        }

        /// <summary>
        /// Create a cacheable version of the provided function with 4 parameters.
        /// </summary>
        /// <typeparam name="T1">Function parameter 1.</typeparam>
        /// <typeparam name="T2">Function parameter 2.</typeparam>
        /// <typeparam name="T3">Function parameter 3.</typeparam>
        /// <typeparam name="T4">Function parameter 4.</typeparam>
        /// <typeparam name="TResult">Result type of the function.</typeparam>
        /// <param name="targetFunction">The targeted function to wrap.</param>
        /// <param name="keyFunction">An optional function to evaluate key.</param>
        /// <returns>A cacheable version of the function.</returns>
        public static Func<T1, T2, T3, T4, TResult> Create<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> targetFunction, Func<T1, T2, T3, T4, object> keyFunction = null)
        {
            var cacheable = new Cacheable(targetFunction, keyFunction);

            return (t1, t2, t3, t4) => cacheable.GetCachableValue<TResult>(t1, t2, t3, t4);
        }

        /// <summary>
        /// The target function runs inside the lock, so concurrent callers wait for each other and
        /// a given key is computed at most once; a slow function blocks every other caller of this
        /// wrapper.
        /// </summary>
        private TResult GetCachableValue<TResult>(params object[] args)
        {
            object key;
            object value;

            lock (cache)
            {
                if (!TryGetCachedValue(args, out key, out value))
                {
                    // If the function throws, nothing is stored and the exception surfaces wrapped
                    // in a TargetInvocationException from DynamicInvoke.
                    value = targetFunction.DynamicInvoke(args);
                    cache[key] = value;
                }

                return (TResult)value;
            }
        }

        /// <summary>
        /// With a key function, lookup is a hashed dictionary hit; without one, the argument array
        /// itself is the key and every entry is scanned linearly, comparing element by element.
        /// </summary>
        private bool TryGetCachedValue(object[] args, out object cacheKey, out object value)
        {
            if (keyFunction != null)
            {
                // A key function returning null makes the dictionary lookup throw
                // ArgumentNullException.
                cacheKey = keyFunction.DynamicInvoke(args);
                return this.cache.TryGetValue(cacheKey, out value);
            }

            // Arrays compare by reference in the dictionary, so the linear scan below is what
            // makes equal arguments hit.
            cacheKey = args;

            foreach (var entry in this.cache)
            {
                var candidateKey = entry.Key as object[];

                if (Cacheable.AreEqualArguments(candidateKey, args))
                {
                    value = entry.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }

        private static bool AreEqualArguments(object[] args1, object[] args2)
        {
            if (args1.Length != args2.Length)
            {
                return false;
            }

            for (var i = 0; i < args1.Length; i++)
            {
                // Uses each argument's Equals, so reference types without value equality only
                // match the same instance.
                if (!object.Equals(args1[i], args2[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Strongly typed generic delegate-wrapping class for threadsafe caching with 1 parameter.
    /// </summary>
    /// <typeparam name="T1">Function parameter 1.</typeparam>
    /// <typeparam name="TResult">Result type of the function.</typeparam>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Same type.")]
    public class Cacheable<T1, TResult>
    {
        private readonly Func<T1, TResult> cacheableFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cacheable{T1, TResult}"/> class.
        /// </summary>
        /// <param name="targetFunction">The function to make cacheable.</param>
        /// <param name="keyFunction">An optional function to evaluate key.</param>
        public Cacheable(Func<T1, TResult> targetFunction, Func<T1, object> keyFunction = null)
        {
            // Holds a delegate from Cacheable.Create, so all calls through this instance share one
            // cache and one lock.
            cacheableFunction = Cacheable.Create(targetFunction, keyFunction);
        }

        /// <summary>
        /// Call the cacheable function.
        /// </summary>
        /// <param name="arg1">Function parameter 1.</param>
        /// <returns>Function result.</returns>
        public TResult Call(T1 arg1)
        {
            return cacheableFunction.Invoke(arg1);
        }
    }

    /// <summary>
    /// Strongly typed generic delegate-wrapping class for threadsafe caching with 2 parameters.
    /// </summary>
    /// <typeparam name="T1">Function parameter 1.</typeparam>
    /// <typeparam name="T2">Function parameter 2.</typeparam>
    /// <typeparam name="TResult">Result type of the function.</typeparam>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Same type.")]
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "By design.")]
    public class Cacheable<T1, T2, TResult>
    {
        private readonly Func<T1, T2, TResult> cacheableFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cacheable{T1, T2, TResult}"/> class.
        /// </summary>
        /// <param name="targetFunction">The function to make cacheable.</param>
        /// <param name="keyFunction">An optional function to evaluate key.</param>
        public Cacheable(Func<T1, T2, TResult> targetFunction, Func<T1, T2, object> keyFunction = null)
        {
            cacheableFunction = Cacheable.Create(targetFunction, keyFunction);
        }

        /// <summary>
        /// Call the cacheable function.
        /// </summary>
        /// <param name="arg1">Function parameter 1.</param>
        /// <param name="arg2">Function parameter 2.</param>
        /// <returns>Function result.</returns>
        public TResult Call(T1 arg1, T2 arg2)
        {
            return cacheableFunction.Invoke(arg1, arg2);
        }
    }

    /// <summary>
    /// Strongly typed generic delegate-wrapping class for threadsafe caching with 3 parameters.
    /// </summary>
    /// <typeparam name="T1">Function parameter 1.</typeparam>
    /// <typeparam name="T2">Function parameter 2.</typeparam>
    /// <typeparam name="T3">Function parameter 3.</typeparam>
    /// <typeparam name="TResult">Result type of the function.</typeparam>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Same type.")]
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "By design.")]
    public class Cacheable<T1, T2, T3, TResult>
    {
        private readonly Func<T1, T2, T3, TResult> cacheableFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cacheable{T1, T2, T3, TResult}"/> class.
        /// </summary>
        /// <param name="targetFunction">The function to make cacheable.</param>
        /// <param name="keyFunction">An optional function to evaluate key.</param>
        public Cacheable(Func<T1, T2, T3, TResult> targetFunction, Func<T1, T2, T3, object> keyFunction = null)
        {
            cacheableFunction = Cacheable.Create(targetFunction, keyFunction);
        }

        /// <summary>
        /// Call the cacheable function.
        /// </summary>
        /// <param name="arg1">Function parameter 1.</param>
        /// <param name="arg2">Function parameter 2.</param>
        /// <param name="arg3">Function parameter 3.</param>
        /// <returns>Function result.</returns>
        public TResult Call(T1 arg1, T2 arg2, T3 arg3)
        {
            return cacheableFunction.Invoke(arg1, arg2, arg3);
        }
    }

    /// <summary>
    /// Strongly typed generic delegate-wrapping class for threadsafe caching with 4 parameters.
    /// </summary>
    /// <typeparam name="T1">Function parameter 1.</typeparam>
    /// <typeparam name="T2">Function parameter 2.</typeparam>
    /// <typeparam name="T3">Function parameter 3.</typeparam>
    /// <typeparam name="T4">Function parameter 4.</typeparam>
    /// <typeparam name="TResult">Result type of the function.</typeparam>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Same type.")]
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "By design.")]
    public class Cacheable<T1, T2, T3, T4, TResult>
    {
        private readonly Func<T1, T2, T3, T4, TResult> cacheableFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cacheable{T1, T2, T3, T4, TResult}"/> class.
        /// </summary>
        /// <param name="targetFunction">The function to make cacheable.</param>
        /// <param name="keyFunction">An optional function to evaluate key.</param>
        public Cacheable(Func<T1, T2, T3, T4, TResult> targetFunction, Func<T1, T2, T3, T4, object> keyFunction = null)
        {
            this.cacheableFunction = Cacheable.Create(targetFunction, keyFunction);
        }

        /// <summary>
        /// Call the cacheable function.
        /// </summary>
        /// <param name="arg1">Function parameter 1.</param>
        /// <param name="arg2">Function parameter 2.</param>
        /// <param name="arg3">Function parameter 3.</param>
        /// <param name="arg4">Function parameter 4.</param>
        /// <returns>Function result.</returns>
        public TResult Call(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return this.cacheableFunction.Invoke(arg1, arg2, arg3, arg4);
        }
    }
}
