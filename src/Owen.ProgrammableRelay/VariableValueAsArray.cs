using System.Collections.Generic;

namespace Owen.ProgrammableRelay
{
	/// <summary>
	/// Значение переменной-массива во время симуляции
	/// </summary>
	public sealed class VariableValueAsArray
	{
		/// <summary>
		/// Значения элементов
		/// </summary>
		public IReadOnlyList<object?> Value { get; }

		public VariableValueAsArray(object?[] value) => Value = value;
	}
}
