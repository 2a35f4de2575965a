/*
 * Defines an empty marker attribute that carries no data or behaviour.
 */
using System;

namespace CA.Core.FeatureToggling
{
	/// <summary>
	/// Applying it to anything other than a class fails to compile.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AcsOnlyAttribute : Attribute
	{
	}
}
