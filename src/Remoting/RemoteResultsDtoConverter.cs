/*
 * Lets IRemoteResults<T> values cross the remoting boundary by delegating to the IResults<T>
 * converter and rewrapping its result. TryGetDtoType maps IRemoteResults<T> to IResults<T> and
 * asks the inner converter, and ToDto passes straight through. FromDto rebuilds an IResults<T> and
 * wraps it in RemotingRemoteResults<T>, which forwards every member.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core;
using Telvonex.Remoting.Common;
using Telvonex.Remoting.Plugins;
using WindowsClientApi.Common;

namespace CA.Core.Remoting
{
	/// <summary>
	/// This converter handles proper marshalling of IRemoteResults types.
	/// </summary>
	internal class RemoteResultsDtoConverter : IDtoConverter
	{
		private readonly IResultsDtoConverter resultsConverter;


		public RemoteResultsDtoConverter(IResultsDtoConverter resultsConverter)
		{
			this.resultsConverter = resultsConverter;
		}


		/// <summary>
		/// For example, IRemoteResults&lt;int&gt; is looked up as IResults&lt;int&gt;. Any other
		/// type returns null.
		/// </summary>
		public Type TryGetDtoType(Type originalType)
		{
			if (IsRemoteResultsType(originalType))
			{
				var resultsType = ToResultsType(originalType);
				return resultsConverter.TryGetDtoType(resultsType);
			}

			return null;
		}


		public object ToDto(object originalObject, Type originalType, DataContext context)
		{
			return resultsConverter.ToDto(originalObject, originalType, context);
		}


		public object FromDto(object dtoObject, Type originalType, DataContext context)
		{
			var resultsInstance = resultsConverter.FromDto(dtoObject, originalType, context);
			var innerType = GetInnerType(originalType);

			// ToRemotingResults is passed as a method group together with the inner type, because
			// T is only known at runtime.
			return Generic.Invoke<DataContext, object, object>(ToRemotingResults<object>, context, resultsInstance)
				.GenericType(innerType);
		}


		private static object ToRemotingResults<T>(DataContext dataContext, object resultsInstance)
		{
			return new RemotingRemoteResults<T>((IResults<T>) resultsInstance);
		}


		private static Type ToResultsType(Type remoteResultsType)
		{
			var innerType = GetInnerType(remoteResultsType);
			return typeof(IResults<>).MakeGenericType(innerType);
		}


		/// <summary>
		/// Takes the first generic argument, for example int from IRemoteResults&lt;int&gt;.
		/// </summary>
		private static Type GetInnerType(Type type)
		{
			return type.GetGenericArguments()[0];
		}


		private static bool IsRemoteResultsType(Type originalType)
		{
			return originalType.IsGenericType &&
			       originalType.GetGenericTypeDefinition() == typeof(IRemoteResults<>);
		}

		/// <summary>
		/// Adapter that exposes an IResults&lt;T&gt; as IRemoteResults&lt;T&gt; without adding any
		/// behavior.
		/// </summary>
		private class RemotingRemoteResults<T> : IRemoteResults<T>
		{
			private readonly IResults<T> results;


			public RemotingRemoteResults(IResults<T> results)
			{
				this.results = results;
			}


			public long TaskChainLength => results.TaskChainLength;


			public void Post(T result)
			{
				results.Post(result);
			}


			public Task WhenPostedAsync(CancellationToken ct = default(CancellationToken))
			{
				return results.WhenPostedAsync(ct);
			}
		}
	}
}
