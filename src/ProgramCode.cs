using Owen.ProgrammableRelay;
using System;
using System.Collections.Generic;

namespace Simulator
{
	/// <summary>
	/// Генератор программы: экземпляры ФБ, на которые ссылаются инструкции по номеру
	/// </summary>
	public sealed class CodeGenerator
	{
		/// <summary>
		/// Экземпляры ФБ программы
		/// </summary>
		public List<FunctionalBlockInstance> Instances { get; } = new();
	}

	/// <summary>
	/// Исполняемая программа: её стек и генератор
	/// </summary>
	public sealed class ProgramCode
	{
		/// <summary>
		/// Стек виртуальной машины
		/// </summary>
		public StackBuild Stack { get; } = new();
		/// <summary>
		/// Генератор с экземплярами ФБ
		/// </summary>
		public CodeGenerator Generator { get; } = new();

		/// <summary>
		/// Кладёт значение на вершину стека
		/// </summary>
		public void PushStackValue(byte[] value, Func<string>? description = null) =>
			Stack.PushCell(new StackCell(value, description));

		/// <summary>
		/// Кладёт на вершину стека текущее значение переменной
		/// </summary>
		public void PushStackVariable(BaseVariable variable, Func<string> description) =>
			PushStackValue(VariableValueConverter.Instance.ConvertFrom(
				variable.ValueSimulator, variable.Template.ValueType), description);

		/// <summary>
		/// Снимает ячейку с вершины стека
		/// </summary>
		public StackCell PopStackCell() => Stack.Pop();
	}
}
