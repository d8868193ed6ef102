using Owen.ProgrammableRelay;
using System;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Simulator.Tests
{
	/// <summary>
	/// Запуск ФБ над стеком программы, как это делает вызывающий код
	/// </summary>
	static class Vm
	{
		/// <summary>
		/// Байты ячейки: float как Real, остальное как 32-битное целое
		/// </summary>
		public static byte[] Bytes(object value) => value is float real
			? BitConverter.GetBytes(real)
			: BitConverter.GetBytes(unchecked((uint)Convert.ToInt64(value)));

		/// <summary>
		/// Кладёт на стек значения по порядку (последнее - на вершину)
		/// </summary>
		public static ProgramCode Push(this ProgramCode program, params object[] values)
		{
			// The last value ends up on top.
			foreach (var value in values)
				program.Stack.PushValue(Bytes(value));
			return program;
		}

		public static ProgramCode Run(this ProgramCode program, FB fb, params object[] args)
		{
			// Methods keeps static state such as the first-run flag, so this assembly runs its
			// tests without parallelization.
			Methods.Blocks[fb](program, args);
			return program;
		}

		/// <summary>
		/// Один такт блока с одним входом: возвращает его выход
		/// </summary>
		public static uint Cycle(this ProgramCode program, FB fb, int input, params object[] args) =>
			program.Push(input).Run(fb, args).PopUInt();

		/// <summary>
		/// Reads the cell back with the same byte order Bytes wrote it.
		/// </summary>
		public static uint PopUInt(this ProgramCode program) => BitConverter.ToUInt32(program.Stack.PopValue(), 0);

		public static float PopReal(this ProgramCode program) => BitConverter.ToSingle(program.Stack.PopValue(), 0);

		/// <summary>
		/// Целые значения ячеек стека начиная с вершины
		/// </summary>
		public static uint[] Cells(this ProgramCode program) =>
			program.Stack.GetCells().Select(cell => BitConverter.ToUInt32(cell.Value, 0)).ToArray();

		/// <summary>
		/// Добавляет в генератор экземпляр ФБ с переменными одного типа и заданными значениями; возвращает его номер
		/// </summary>
		public static int AddInstance(this ProgramCode program, VariableType type, params object[] values)
		{
			// Variable ids are positions 0..n-1, so the same ids repeat across instances.
			program.Generator.Instances.Add(new FunctionalBlockInstance(
				values.Select((value, i) => Variable(i, type, value)).ToArray()));
			// Instances are only ever appended, so the last index stays valid.
			return program.Generator.Instances.Count - 1;
		}

		public static BaseVariable Variable(int id, VariableType type, object value)
		{
			var variable = new BaseVariable(id, type);
			variable.SetSimulationValue(VariableValueConverter.Instance.ConvertTo(value, type));
			return variable;
		}

		/// <summary>
		/// Element ids follow the array's id: IntArray(10, ...) gives elements 11, 12, 13.
		/// </summary>
		public static DeviceArrayVariable IntArray(int id, params uint[] values) =>
			new(id, VariableType.Int, values.Select((value, i) => Variable(id + 1 + i, VariableType.Int, value)).ToArray());
	}
}
