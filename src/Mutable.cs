namespace CA.Core
{
    using System;
    using System.Linq.Expressions;

    using Telvonex.Core.Contracts;

    /// <summary>
    /// Facilitates editing <see cref="Immutable"/> instances.
    /// </summary>
    /// <typeparam name="TImmutable">The underlying <see cref="Immutable"/> type</typeparam>
    public class Mutable<TImmutable>
    {
        /// <summary>
        /// The decorated Immutable instance
        /// </summary>
        private readonly TImmutable instance;

        /// <summary>
        /// <see cref="Type"/> of the <see cref="Immutable"/> instance
        /// </summary>
        private readonly Type imutableType;

        /// <summary>Initializes a new instance of the <see cref="Mutable{TImmutable}"/> class.</summary>
        public Mutable()
            : this(System.Activator.CreateInstance<TImmutable>())
        {
        }

        /// <summary>Initializes a new instance of the <see cref="Mutable{TImmutable}"/> class.</summary>
        /// <param name="instance">Immutable instance</param>
        internal Mutable(TImmutable instance)
        {
            this.instance = instance;
            // The runtime type is used rather than TImmutable, so properties declared on a derived
            // type can be set; a null instance throws here.
            this.imutableType = this.instance.GetType();
        }

        /// <summary>Decorates an <see cref="Immutable"/> instance with a <see cref="Mutable{TImmutable}"/>.</summary>
        /// <param name="immutableSetter"><see cref="Immutable"/> instance to decorate</param>
        public static implicit operator TImmutable(Mutable<TImmutable> immutableSetter)
        {
            // No copy is made; the caller gets the same instance that later Set calls keep
            // changing.
            return immutableSetter.instance;
        }

        /// <summary>Returns the decorated <see cref="Immutable"/> instance.</summary>
        public TImmutable AsImmutable()
        {
            return this.instance;
        }

        /// <summary>Creates a <see cref="Mutable{TImmutable}"/> instance from an existing <see cref="Immutable"/> instance.</summary>
        /// <param name="immutableInstance"><see cref="Immutable"/> instance</param>
        /// <returns>The decorated <see cref="Immutable"/> instance</returns>
        [Pure]
        public static Mutable<TImmutable> EditOn(TImmutable immutableInstance) => new Mutable<TImmutable>(immutableInstance);

        /// <summary>Sets the specific property of the <see cref="Immutable"/> instance.</summary>
        /// <typeparam name="TValue">Property <see cref="Type"/></typeparam>
        /// <param name="propertyExpression">Property expression</param>
        /// <param name="value">Property value</param>
        /// <returns>The decorated <see cref="Immutable"/> instance with the new property value set</returns>
        public Mutable<TImmutable> Set<TValue>(Expression<Func<TImmutable, TValue>> propertyExpression, TValue value)
        {
            // Only a direct member access such as x => x.Name is accepted; a nested path, a method
            // call or a boxing conversion makes the cast fail.
            var propertyName = ((MemberExpression)propertyExpression.Body).Member.Name;
            // Writes through reflection into the shared instance, so every holder of that instance
            // sees the change; the property needs a setter, which may be private.
            this.imutableType.GetProperty(propertyName).SetValue(this.instance, value);
            // Returning this lets calls chain, e.g. EditOn(item).Set(x => x.A, 1).Set(x => x.B,
            // 2).
            return this;
        }
    }
}
