using System.Collections.Generic;
using System.Linq;

namespace Owen.ProgrammableRelay
{
	/// <summary>
	/// Переменная-массив: тип её шаблона - тип элементов, значение - <see cref="VariableValueAsArray"/> значений элементов
	/// </summary>
	public class DeviceArrayVariable : BaseVariable
	{
		/// <summary>
		/// Переменные элементов массива
		/// </summary>
		public IReadOnlyList<BaseVariable> Elements { get; }

		public DeviceArrayVariable(int id, VariableType valueType, params BaseVariable[] elements)
			: base(id, valueType)
		{
			Elements = elements;
			SetSimulationValue(new VariableValueAsArray(elements.Select(e => e.ValueSimulator).ToArray()));
		}
	}
}
