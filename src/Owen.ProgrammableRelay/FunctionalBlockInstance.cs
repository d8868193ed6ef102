using System.Collections.Generic;

namespace Owen.ProgrammableRelay
{
	/// <summary>
	/// Экземпляр ФБ в программе: его переменные, в которых блок хранит своё состояние
	/// </summary>
	public sealed class FunctionalBlockInstance
	{
		readonly BaseVariable[] variables;

		public FunctionalBlockInstance(params BaseVariable[] variables) => this.variables = variables;

		/// <summary>
		/// Возвращает переменные экземпляра по порядку
		/// </summary>
		public IReadOnlyList<BaseVariable> GetVariables() => variables;
	}
}
