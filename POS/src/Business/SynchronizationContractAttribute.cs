using POS.Data;
using Shark.Components;
using Shark.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
	/// <summary>
	/// Declares a type of data to be synchronized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class SynchronizationContractAttribute : SharkComponentAttribute
	{
		/// <summary>
		/// Maps each data type to its identifier; Get(Type) goes through it.
		/// </summary>
		static Dictionary<Type, DataTypes> Lookup = new Dictionary<Type, DataTypes>();

		/// <summary>
		/// Holds one operator instance per identifier, created at registration.
		/// </summary>
		static Dictionary<DataTypes, SynchronizedEntityOperator> Operators = new Dictionary<DataTypes, SynchronizedEntityOperator>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SynchronizationContractAttribute"/> class.
		/// </summary>
		/// <param name="dataTypeIdentifier">Binds the specified data type with a unique identifieder.</param>
		/// <param name="dataType">The data type to be synchronized which also implemented <see cref="IUniqueID"/>.</param>
		/// <param name="operatorType">The type used to perform operations on the specified data type.</param>
		public SynchronizationContractAttribute(DataTypes dataTypeIdentifier, Type dataType, Type operatorType)
		{
			if (dataType == null || dataType.IsAbstract)
				throw new InvalidOperationException();

			if (operatorType == null || operatorType.IsAbstract)
				throw new InvalidOperationException();


			// Registering the same type or identifier again replaces the earlier entry.
			lock (Lookup)
				Lookup[dataType] = dataTypeIdentifier;
			// The operator type needs a public parameterless constructor. A type not derived from
			// SynchronizedEntityOperator is stored as null, so Get returns null for it.
			lock (Operators)
				Operators[dataTypeIdentifier] = operatorType.GetConstructor(new Type[0]).Invoke(new object[0]) as SynchronizedEntityOperator;
		}

		/// <summary>
		/// Gets all registered data types.
		/// </summary>
		public static DataTypes[] RegisteredDataTypeIdentifiers
		{
			get
			{
				// Returns a copy, so callers may iterate while registration goes on.
				lock (Operators)
					return Operators.Keys.ToArray();
			}
		}

		/// <summary>
		/// Gets the operator attached with specified synchronized entity type.
		/// </summary>
		/// <param name="dataTypeIdentifier">The synchronized entity unique identifier.</param>
		/// <returns>Returns operator attached to the synchonized entity.</returns>
		public static SynchronizedEntityOperator Get(DataTypes dataTypeIdentifier)
		{
			lock(Operators)
				return Operators.ContainsKey(dataTypeIdentifier) ? Operators[dataTypeIdentifier] : null;
		}

		/// <summary>
		/// Gets the operator attached with specified synchronized entity type.
		/// </summary>
		/// <param name="dataType">The type of synchronized entity.</param>
		/// <returns>Returns operator attached to the synchonized entity.</returns>
		public static SynchronizedEntityOperator Get(Type dataType)
		{
			// Lookup is held while Operators is taken; keep that order anywhere both are locked.
			lock(Lookup)
                return Lookup.ContainsKey(dataType) ? Get(Lookup[dataType]) : null;
        }

		/// <summary>
		/// Gets the operator attached with specified synchronized entity type.
		/// </summary>
		/// <typeparam name="T">The type of synchronized entity.</typeparam>
		/// <returns>Returns operator attached to the synchonized entity.</returns>
		public static SynchronizedEntityOperator Get<T>()
        {
            return Get(typeof(T));
		}
	}
}
