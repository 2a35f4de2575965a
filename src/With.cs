using System;

namespace CA.Core
{
	/// <summary>
	/// Generic class representing optional parameter of a function or value of a local variable.
	/// Class is immutable.
	/// Default parameter value is used when value of <see cref="With{T}"/> was not set.
	/// Implicit operator allows to pass simple values instead of <see cref="With{T}"/> instances.
	/// </summary>
	public struct With<T> : IEquatable<With<T>>
	{
		/// <summary>
		/// default(With&lt;T&gt;) has hasValue false, so Or returns the fallback; that is the state
		/// of an optional parameter the caller did not supply.
		/// </summary>
		private readonly bool hasValue;
		private readonly T value;

		/// <summary>
		/// Returns passed value or if no value was passed with implicit constructor
		/// - returns the default.
		/// </summary>
		/// <param name="otherValue">The value to use with implicit operator instead of default value.</param>
		/// <returns></returns>
		public T Or(T otherValue)
		{
			return hasValue ? value : otherValue;
		}
	
		private With(T value)
		{
			this.value = value;
			hasValue = true;
		}

		/// <summary>
		/// Implicit operator for passing values as parameter instead of <see cref="With{T}"/> instance.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates", Justification = "By design")]
		public static implicit operator With<T>(T value)
		{
			// Every conversion sets hasValue, even for null. Passing null therefore makes Or
			// return null, not the fallback.
			return new With<T>(value);
		}

		public bool Equals(With<T> other)
		{
			// An unset value and a value set to default differ: default(With<int>) is not equal to
			// (With<int>)0.
			return (hasValue == other.hasValue) && Equals(value, other.value);
		}

		public override bool Equals(object obj)
		{
			return obj is With<T> && Equals((With<T>)obj);
		}

		public override int GetHashCode()
		{
			// hasValue is left out of the hash, so unset and set-to-default instances can hash
			// alike. Equal instances still hash equal.
			return (value != null) ? value.GetHashCode() : 0;
		}

		public static bool operator ==(With<T> left, With<T> right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(With<T> left, With<T> right)
		{
			return !(left == right);
		}
	}
}
