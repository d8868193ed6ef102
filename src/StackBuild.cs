using System;
using System.Collections.Generic;
using System.Linq;

namespace Simulator
{
	/// <summary>
	/// Ячейка стека: значение и его описание
	/// </summary>
	public sealed class StackCell
	{
		/// <summary>
		/// Байты значения
		/// </summary>
		public byte[] Value { get; private set; }
		/// <summary>
		/// Описание того, откуда взято значение
		/// </summary>
		public Func<string>? Description { get; private set; }

		public StackCell(byte[] value, Func<string>? description)
		{
			Value = value;
			Description = description;
		}

		/// <summary>
		/// Возвращает копию ячейки
		/// </summary>
		public StackCell CreateSnapshot() => new(Value, Description);

		/// <summary>
		/// Переписывает в ячейку значение и описание из копии
		/// </summary>
		public void CopyFromSnapshot(StackCell snapshot)
		{
			Value = snapshot.Value;
			Description = snapshot.Description;
		}
	}

	/// <summary>
	/// Стек виртуальной машины ПР
	/// </summary>
	public sealed class StackBuild
	{
		readonly Stack<StackCell> cells = new();

		/// <summary>
		/// Размер ячейки стека в байтах
		/// </summary>
		public int CellSize => 4;

		/// <summary>
		/// Снимает ячейку с вершины
		/// </summary>
		public StackCell Pop() => cells.Pop();

		/// <summary>
		/// Снимает ячейку с вершины и возвращает её значение
		/// </summary>
		public byte[] PopValue() => cells.Pop().Value;

		/// <summary>
		/// Возвращает ячейку с вершины, не снимая её, или <see langword="null"/>, если стек пуст
		/// </summary>
		public StackCell? Peek() => cells.TryPeek(out var cell) ? cell : null;

		/// <summary>
		/// Кладёт значение на вершину
		/// </summary>
		public void PushValue(byte[] value) => PushCell(new StackCell(value, null));

		/// <summary>
		/// Кладёт на вершину копию ячейки
		/// </summary>
		public void PushCell(StackCell cell) => cells.Push(cell.CreateSnapshot());

		/// <summary>
		/// Возвращает ячейки начиная с вершины (индекс 0 - вершина)
		/// </summary>
		public IEnumerable<StackCell> GetCells() => cells;

		/// <summary>
		/// Копирует ячейки с index1 по index2 в ячейки начиная с loadIndex (индексы от вершины)
		/// </summary>
		public void CopyCellsTo(int loadIndex, int index1, int index2)
		{
			var snapshots = cells.Skip(index1).Take(index2 - index1 + 1)
				.Select(cell => cell.CreateSnapshot()).ToList();
			var targets = cells.Skip(loadIndex).Take(snapshots.Count).ToList();
			for (var i = 0; i < targets.Count; i++)
				targets[i].CopyFromSnapshot(snapshots[i]);
		}
	}
}
