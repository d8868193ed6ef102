/*
 * Implements the operations of a stack-based simulator for programmable relay programs. Each FB
 * code is looked up in Blocks and dispatched to a static handler that takes the running
 * ProgramCode and an argument array. A handler pops its operands as byte cells from program.Stack,
 * usually top first, computes, and pushes its result with a lazy label for display. Stateful
 * blocks such as triggers, counters, timers and the PID blocks keep their memory in the variables
 * of a function-block instance, taken from args[0] or found through program.Generator.Instances.
 * They read that memory at the start of every call and write it back before pushing. Timers get
 * the current tick count in args[1] and progress callbacks in later args, and Tof, Pid and PidReg
 * also read the first-cycle flag that SetFirstRun sets.
 */
using Owen.ProgrammableRelay;
using Simulator.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Simulator
{
    /// <summary>
    /// Содержит методы, выполняющие симуляцию виртуальных машин ПР
    /// </summary>
    public static class Methods
    {
		/// <summary>
		/// Вернёт <see langword="true"/> в первом такте симуляции
		/// </summary>
		public static bool FirstRun => first_run;
		/// <summary>
		/// Backing flag for FirstRun, written only through SetFirstRun; Tof uses it to start the
		/// timer as already expired, and the PID blocks pass its negation to the native routine.
		/// </summary>
		static bool first_run;

		/// <summary>
		/// Four zero bytes, pushed as the logical 0 result, as padding cells by MultiPush and Call,
		/// and as the result cell of SaveCs.
		/// </summary>
		public static readonly byte[] NullBytes = new byte[4];
		/// <summary>
		/// Количество тактов, прошедшее за выполнение ФБ
		/// </summary>
		public const uint TimerWorked = 4147200000u;
		/// <summary>
		/// Список выполняемых действий для каждой ФБ, сопоставленных их обозначениям для симулятора
		/// </summary>
		public static Dictionary<FB, FunctionalBlock> Blocks => methods;
		/// <summary>
		/// Built once when the class is first used, so every lookup through Blocks sees the same
		/// handler table.
		/// </summary>
		static Dictionary<FB, FunctionalBlock> methods = Initialize();
		/// <summary>
		/// SSLOAD and LOADB both map to StackLoad, so they act the same in simulation; handlers
		/// declared with params still match the FunctionalBlock signature.
		/// </summary>
		static Dictionary<FB, FunctionalBlock> Initialize() =>
			new Dictionary<FB, FunctionalBlock>()
			{
				{FB.LOAD, Load },
				{FB.STORE, Store},
				{FB.RLOAD, RLoad},
				{FB.RSAVE, RSave},
				{FB.SSLOAD, StackLoad },
				{FB.LOADB, StackLoad },
				/// Битовые
				{ FB.TOBIT, ToBit },
				{ FB.FIRST_BIT, FirstBit },
				/// Преобразования

				{FB.FTOL, FloatToLong},
				{FB.LTOF, LongToFloat },

				/// Логика

				{ FB.AND2, And2 },
				{ FB.NOT, Not },
				{ FB.OR2, Or2 },
				{ FB.XOR, Xor },

				/// Математика

				{ FB.ADD, Add },
				{ FB.ADDFL, AddFloat },
				{ FB.SUB, Sub },
				{ FB.SUBFL, SubFloat },
				{ FB.MUL, Mul },
				{ FB.MULFL, MulFloat },
				{ FB.DIVI, Div },
				{ FB.DIVFL, DivFloat },
				{ FB.MOD, Mod },
				{ FB.POWFL, PowFloat },

				{ FB.LSHIFT, Lshift },
				{ FB.RSHIFT, Rshift },

				/// Стэковые

				{ FB.SWAP, Swap },
				{ FB.DUP, Dup },
				{ FB.DROP, Drop },

				{ FB.EXTR, Extract },
				{ FB.PUTB, Putbit },

				{ FB.DECOD, Decode32 },
				{ FB.CODE, Code32 },
				{ FB.ABSFL, AbsFloat },

				/// Сравнения

				{ FB.EQ, EQ },
				{ FB.GT, GT },
				{ FB.GTFL, GTFloat },
				{ FB.SEL, Sel },

				/// Переключатели

				{ FB.RS, RS },
				{ FB.SR, SR },
				{ FB.Dtrig, Dtrig },

				/// Триггер

				{ FB.Rtrig, Rtrig },
				{ FB.Ftrig, Ftrig },

				/// Счётчики

				{ FB.CTU, Ctu },
				{ FB.CTUDL, Ctud},

				/// Таймер

				{ FB.TP, TP },
				{ FB.BLINK, Blink },
				{ FB.TOF, Tof },
				{ FB.TON, Ton },

				/// Маска периода

				{ FB.PERMASK, PeriodMaskTimer },

				/// Доступ к ФБ

				{ FB.WRFB, WriteToFB },
				{ FB.REFB, ReadFromFb },

				/// ПИД

				{ FB.ПИД, Pid },
				{ FB.ПИДРег, PidReg },

				/// Разное
				{ FB.SELINC, SelI },

				{ FB.SSAV, SaveCs },

				{ FB.STS, StackToStack },

				{ FB.CALL, Call },
				{ FB.URET, ReturnFromFunc },
				{ FB.URETFB, ReturnFromFb },

				{ FB.LOADEXT, LoadFunctionBlockVariableOutside },
				{ FB.SAVEEXT, SaveFunctionBlockVariableOutside },

				{ FB.SGET, SGet },
				{ FB.SPUT, SPut },

				{ FB.MULTIPUSH, MultiPush },
				{ FB.MULTIDROP, MultiDrop },
			};
		/// <summary>
		/// Pushes args[0] zero cells; a count of zero or less pushes nothing. args[0] must be a
		/// boxed int because of the direct cast.
		/// </summary>
		static void MultiPush(ProgramCode program, object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			// The count is unboxed on every iteration, but it is the same value each time.
			for (var i = 0; i < (int)args[0]; i++)
				program.Stack.PushValue(NullBytes);
		}
		/// <summary>
		/// Mirror of MultiPush: removes args[0] cells from the stack and discards them, so
		/// MULTIPUSH n followed by MULTIDROP n leaves the stack as it was.
		/// </summary>
		static void MultiDrop(ProgramCode program, object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			for (var i = 0; i < (int)args[0]; i++)
				program.Stack.Pop();
		}
		/// <summary>
		/// Copies the cell at position args[0] within the enumeration from GetCells onto the top,
		/// leaving the source cell in place.
		/// </summary>
		static void SGet(ProgramCode program, object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			// ElementAt throws when the index is outside the stack, so the program must not
			// address a cell beyond the current depth.
			var cell = program.Stack.GetCells().ElementAt((int)args[0]);
			program.Stack.PushValue(cell.Value);
		}
		/// <summary>
		/// Overwrites the cell at position args[0] with the value popped from the top, so the stack
		/// shrinks by one cell.
		/// </summary>
		static void SPut(ProgramCode program, object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			// The pop happens before the index is applied, so the index counts positions in the
			// stack that is left after the top is gone.
			var value = program.Stack.Pop();
			// The target cell takes a snapshot of the popped cell rather than the cell itself.
			program.Stack.GetCells().ElementAt((int)args[0])
				.CopyFromSnapshot(value.CreateSnapshot());
		}
		/// <summary>
		/// Stores the stack into a variable of another function-block instance; scalars take one
		/// cell, and arrays take one cell per element, with element 0 on top.
		/// </summary>
		static void SaveFunctionBlockVariableOutside(ProgramCode program, object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			// This first cell is dropped unused; LoadFunctionBlockVariableOutside reads an
			// instance number from the same position.
			program.Stack.Pop();
			var variable = (BaseVariable)args[0];
			// Only a DeviceArrayVariable whose simulated value is a VariableValueAsArray takes the
			// per-element path; every other variable gets the single next cell.
			if (variable.ValueSimulator is not VariableValueAsArray array
				|| variable is not DeviceArrayVariable arrayVariable)
			{
				variable.SetSimulationValue(program.Stack.PopValue());
				return;
			}
			// The buffer is sized from the current array value, so the number of popped cells
			// equals the element count held right now.
			var buffer = new Object[array.Value.Count];
			for (var i = 0; i < array.Value.Count; i++)
			{
				// Each element takes a whole cell, unlike Store, which packs several elements into
				// one cell.
				buffer[i] = VariableValueConverter.Instance.ConvertTo(
					program.Stack.PopValue(), arrayVariable.Template.ValueType);
			}
			// The array value and each element variable are both updated, so readers of either one
			// see the same data.
			arrayVariable.SetSimulationValue<VariableValueAsArray>(new(buffer));
			for (var i = 0; i < arrayVariable.Elements.Count; i++)
				arrayVariable.Elements[i].SetSimulationValue<Object>(buffer[i]);
		}
		/// <summary>
		/// Pushes a variable of another function-block instance; it pops the instance number, which
		/// serves only in the display label, and takes the variable from args[1].
		/// </summary>
		static void LoadFunctionBlockVariableOutside(ProgramCode program, object[] args)
		{
			if (args.Length != 2)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			// The instance number goes into labels in hex, padded to four digits; instance 26 and
			// variable 5 give "FB0x001A V5".
			var functionBlockInstance = BitConverter.ToInt32(program.Stack.PopValue(), 0);
			var variable = (BaseVariable)args[1];
			// A non-array value is pushed as a single variable cell through PushStackVariable.
			if (variable.ValueSimulator is not VariableValueAsArray array)
			{
				program.PushStackVariable(variable, () =>
					$"FB0x{functionBlockInstance:X4} V{variable.Id}");
				return;
			}
			// Elements are pushed from last to first, so element 0 ends on top, which is the order
			// SaveFunctionBlockVariableOutside pops them in.
			for (var i = array.Value.Count - 1; i >= 0; i--)
			{
				// A null element is converted as 0, so gaps in the array still produce a cell.
				var bytes = VariableValueConverter.Instance.ConvertFrom(
					array.Value[i] ?? 0, variable.Template.ValueType);
				program.PushStackValue(bytes, () => $"FB0x{functionBlockInstance:X4} V{variable.Id}");
			}
		}

		/// <summary>
		/// Выполняется при инициализации симулятора. Задаёт признак первого такта для методов, которые исполняют последовательность действий
		/// </summary>
		public static void SetFirstRun(bool value) => first_run = value;

		/// <summary>
		/// Кладёт на вершину стека переданную переменную
		/// </summary>
		public static void Load(ProgramCode program, params Object[] args)
		{
			// Every memory-access handler checks the exact argument count first and throws before
			// it touches the stack.
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			var variable = (BaseVariable)args[0];
			// Any variable that is not a DeviceArrayVariable goes on the stack as one variable
			// cell, labelled with its Id.
			if (variable is not DeviceArrayVariable arrayVariable)
			{
				program.PushStackVariable(variable, () => $"V{variable.Id}");
				return;
			}
			// Array elements are packed back to back at their own type size, so several small
			// elements can share one stack cell.
			var bytes = new List<byte>();
			foreach (var element in arrayVariable.Elements)
			{
				var buffer = VariableValueConverter.Instance
					.ConvertFrom(element.ValueSimulator, variable.Template.ValueType);
				bytes.AddRange(buffer);
			}
			var cellSize = program.Stack.CellSize;
			// Pads the packed bytes with zeros to a whole number of cells; three 2-byte elements
			// with 4-byte cells give 6 bytes, padded to 8.
			ComplementToStackCellSize(bytes, cellSize);
			// Walks the chunks from the end, so the first chunk is pushed last and lands on top;
			// with 8 bytes it pushes bytes 4..7 and then bytes 0..3.
			for (var i = bytes.Count - cellSize; i >= 0; i -= cellSize)
			{
				var buffer = bytes.Skip(i).Take(cellSize).ToArray();
				program.PushStackValue(buffer, () => $"V{variable.Id}");
			}
		}

		/// <summary>
		/// Сохраняет значение из стека в переменную
		/// </summary>
		public static void Store(ProgramCode program, params Object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			var variable = (BaseVariable)args[0];
			// As in SaveFunctionBlockVariableOutside, only a DeviceArrayVariable with an array
			// value is unpacked; anything else takes the top cell whole.
			if (variable.ValueSimulator is not VariableValueAsArray array
				|| variable is not DeviceArrayVariable arrayVariable)
			{
				variable.SetSimulationValue(program.Stack.PopValue());
				return;
			}
			var cellSize = program.Stack.CellSize;
			// Uses the size of the first element's type, which assumes a non-empty array whose
			// elements all share one type.
			var elementSize = Architecture.SizeOf(arrayVariable.Elements.First().Template.ValueType);
			// Counts the cells Load would have pushed: three 2-byte elements with 4-byte cells
			// give ceil(6 / 4) = 2 cells.
			var cellsToTake = (int)Math.Ceiling(
				(double)arrayVariable.Elements.Count * elementSize / cellSize);
			var bytes = new List<byte>();
			// The first cell popped is the top one and holds the lowest bytes, so the bytes come
			// back in the order Load packed them.
			for (int i = 0; i < cellsToTake; i++)
			{
				var buffer = program.Stack.PopValue();
				bytes.AddRange(buffer);
			}
			var buffers = new Object[array.Value.Count];
			// Each element is cut from its offset i * elementSize; padding bytes past the last
			// element are ignored.
			for (int i = 0; i < arrayVariable.Elements.Count; i++)
			{
				var buffer = bytes.Skip(i * elementSize).Take(elementSize).ToArray();
				buffers[i] = VariableValueConverter.Instance.ConvertTo(
					buffer, arrayVariable.Template.ValueType);
			}
			// The array value and the element variables are both written, the same way as in
			// SaveFunctionBlockVariableOutside.
			arrayVariable.SetSimulationValue<VariableValueAsArray>(new(buffers));
			for (int i = 0; i < arrayVariable.Elements.Count; i++)
				arrayVariable.Elements[i].SetSimulationValue<Object>(buffers[i]);

		}

		/// <summary>
		/// Сохраняет (в переменной, задающей массив) значение с индексом из стека в массиве
		/// </summary>
		public static void RSave(ProgramCode program, params Object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			var arr = (DeviceArrayVariable?)args[0] ??
				throw new InvalidOperationException();
			// The value to store is on top and is converted to the array's element type before
			// anything else is popped.
			var newValue = VariableValueConverter.Instance.ConvertTo(
				program.Stack.PopValue(), arr.Template.ValueType);
			// The index sits in the cell under the value, so the program pushes the index first
			// and the value second.
			var index = BitConverter.ToInt32(program.Stack.PopValue(), 0);
			var array = arr.ValueSimulator as VariableValueAsArray ??
				throw new InvalidOperationException();
			var arrayValues = new Object[array.Value.Count];
			// Rebuilds the whole array value so the new value replaces only the element at the
			// index; every other element is converted to the element type again.
			for (var i = 0; i < array.Value.Count; i++)
				arrayValues[i] = i == index
					? newValue
					: VariableValueConverter.Instance.ConvertTo(array.Value[i], arr.Template.ValueType);
			// The element variable is written before the array value; an index outside Elements
			// fails here, after both cells have been popped.
			arr.Elements[index].SetSimulationValue<Object>(newValue);
			arr.SetSimulationValue<VariableValueAsArray>(new(arrayValues));
		}

		/// <summary>
		/// Кладёт на вершину стека элемент массива с индексом из стека
		/// </summary>
		public static void RLoad(ProgramCode program, params Object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			var arr = (DeviceArrayVariable?)args[0] ??
				throw new InvalidOperationException();
			// Pops the index and pushes that element as a variable cell; the label is the RLOAD
			// code, not the element's Id.
			var index = BitConverter.ToInt32(program.Stack.PopValue(), 0);
			program.PushStackVariable(arr.Elements[index], () => FB.RLOAD.ToString());
		}

		/// <summary>
		/// Кладёт значение из памяти проекта на стек
		/// </summary>
		public static void StackLoad(ProgramCode program, params Object[] args)
		{
			if (args.Length != 1)
				throw new ArgumentException(Resources.InvalidArgumentCount);
			// An array argument is pushed as-is, and its bytes are listed in the label in decimal;
			// {1,0,0,0} shows as "C[1 0 0 0]".
			if (args[0].GetType().IsArray)
			{
				var index = 0;
				var array = (ICollection)args[0];
				var valuesAsStrings = new string[array.Count];
				// The foreach casts each element to byte, so only arrays whose elements unbox to
				// byte get past this loop.
				foreach (byte arrayElement in array)
					valuesAsStrings[index++] = arrayElement.ToString(CultureInfo.InvariantCulture);
				program.PushStackValue(args[0] as byte[] ??
					throw new InvalidOperationException(),
					() => $"C[{string.Join(" ", valuesAsStrings)}]");
				return;
			}
			program.PushStackValue((byte[])args[0],
				() => $"C[{args[0]}]");
		}

        /// <summary>
		/// Записывает на вершину стека результат логического умножения
		/// того, что лежит на вершине, и того, что ниже
		/// </summary>
		public static void And2(ProgramCode program, params Object[] args)
        {
            // Bitwise AND over the bytes of the top cell; the result has the length of the top
            // cell, so the cell below must be at least that long.
            var first = program.Stack.PopValue();
            var second = program.Stack.PopValue();
            var result = new byte[first.Length];
            for (int i = 0; i < first.Length; i++)
                result[i] = (byte)(first[i] & second[i]);
            program.PushStackValue(result, () => $"{FB.AND2}");
        }

		/// <summary>
		/// Записывает на вершину стека результат логического инверсирования
		/// того, что лежит на вершине
		/// </summary>
		public static void Not(ProgramCode program, params Object[] args)
		{
			var value = program.Stack.PopValue();
			// BitArray flips every bit, so for logic values 0 becomes 0xFFFFFFFF rather than 1;
			// callers that need 0/1 mask with & 1 later.
			var result = new BitArray(value).Not();
			// The bit count divided by 8 restores the byte length of the popped value, e.g. 32
			// bits give 4 bytes.
			byte[] toPush = new byte[result.Count / 8];
			result.CopyTo(toPush, 0);
			program.PushStackValue(toPush, () => $"{FB.NOT}");
		}

		/// <summary>
		/// Записывает на вершину стека результат логического сложения
		/// того, что лежит на вершине, и того, что ниже
		/// </summary>
		public static void Or2(ProgramCode program, params Object[] args)
        {
            var first = program.Stack.PopValue();
            var second = program.Stack.PopValue();
            var result = new byte[first.Length];
            for (int i = 0; i < first.Length; i++)
                result[i] = (byte)(first[i] | second[i]);
            program.PushStackValue(result, () => $"{FB.OR2}");
        }

		/// <summary>
		/// Записывает на вершину стека результат исключающего логического сложения
		/// того, что лежит на вершине, и того, что ниже
		/// </summary>
		public static void Xor(ProgramCode program, params Object[] args)
        {
            var first = program.Stack.PopValue();
            var second = program.Stack.PopValue();
            var result = new byte[first.Length];
            for (int i = 0; i < first.Length; i++)
                result[i] = (byte)(first[i] ^ second[i]);
            program.PushStackValue(result, () => $"{FB.XOR}");
        }

		/// <summary>
		/// Сложить сумму того, что лежит на вершине стека, с тем, что ниже, оставить на вершине
		/// </summary>
		public static void Add(ProgramCode program, Object[] args)
        {
            var first = BitConverter.ToUInt32(program.Stack.PopValue(), 0);
            var second = BitConverter.ToUInt32(program.Stack.PopValue(), 0);
            // Unsigned 32-bit addition, so a sum past uint.MaxValue wraps instead of failing.
            var result = first + second;
			var value = BitConverter.GetBytes(result);
            program.PushStackValue(value, () => $"{FB.ADD}");
		}

		/// <summary>
		/// Сложить сумму того, что лежит на вершине стека, с тем, что ниже, оставить на вершине
		/// </summary>
		public static void AddFloat(ProgramCode program, object[] args)
		{
			var first = BitConverter.ToSingle(program.Stack.PopValue(), 0);
			var second = BitConverter.ToSingle(program.Stack.PopValue(), 0);
			var result = first + second;
			var value = BitConverter.GetBytes(result);
			program.PushStackValue(value, () => $"{FB.ADDFL}");
		}

		/// <summary>
		/// Вычитает разность того, что лежит на вершине стека, и того, что ниже, оставляет на вершине
		/// 
		/// (второе из первого)
		///  
		/// 300 100 sub = 200
		/// </summary>
		public static void Sub(ProgramCode program, Object[] args)
        {
            var first = program.Stack.PopValue();
            var second = BitConverter.ToUInt32(program.Stack.PopValue(), 0);
            // Subtracts the top from the value below; pushing 300 then 100 gives 200, and 100 then
            // 300 wraps to 4294967096.
            var result = second - BitConverter.ToUInt32(first, 0);
            var value = BitConverter.GetBytes(result);
            program.PushStackValue(value, () => $"{FB.SUB}");
        }

		/// <summary>
		/// Вычитает разность того, что лежит на вершине стека, и того, что ниже, оставляет на вершине
		/// 
		/// (второе из первого)
		///  
		/// 300 100 sub = 200
		/// </summary>
		public static void SubFloat(ProgramCode program, object[] args)
		{
			var first = program.Stack.PopValue();
			var second = BitConverter.ToSingle(program.Stack.PopValue(), 0);
			var result = second - BitConverter.ToSingle(first, 0);
			var value = BitConverter.GetBytes(result);
			program.PushStackValue(value, () => $"{FB.SUBFL}");
		}

		/// <summary>
		/// Перемножает между собой то, что лежит на вершине стека, и то, что ниже, оставляет на вершине
		/// </summary>
		public static void Mul(ProgramCode program, Object[] args)
        {
            var first = BitConverter.ToUInt32(program.Stack.PopValue(), 0);
            var second = BitConverter.ToUInt32(program.Stack.PopValue(), 0);
            var result = first * second;
            var value = BitConverter.GetBytes(result);
            program.PushStackValue(value, () => $"{FB.MUL}");
		}

		/// <summary>
		/// Перемножает между собой то, что лежит на вершине стека, и то, что ниже, оставляет на вершине
		/// </summary>
		public static void MulFloat(ProgramCode program, Object[] args)
		{
			var first = program.Stack.PopValue();
			var second = BitConverter.ToSingle(program.Stack.PopValue(), 0);
			var result = second * BitConverter.ToSingle(first, 0);
			var value = BitConverter.GetBytes(result);
			program.PushStackValue(value, () => $"{FB.MULFL}");
		}

		/// <summary>
		/// Делит то, что лежит под вершиной, на то, что на вершине, частное - на вершину
		/// </summary>
		public static void Div(ProgramCode program, Object[] args)
        {
            var divisor = program.Stack.PopValue();
            var dividend = program.Stack.PopValue();
            var divisorUint = BitConverter.ToUInt32(divisor, 0);
            var dividendUint = BitConverter.ToUInt32(dividend, 0);
            // A zero divisor yields 0 instead of an exception; otherwise this is unsigned integer
            // division, so 7 / 2 gives 3.
            var result = divisorUint != 0 ? dividendUint / divisorUint : 0;
            var bytes = BitConverter.GetBytes(result);
            program.PushStackValue(bytes, () => $"{FB.DIVI}");
		}

		/// <summary>
		/// Делит то, что лежит под вершиной, на то, что на вершине, частное - на вершину
		/// </summary>
		public static void DivFloat(ProgramCode program, Object[] args)
		{
			var divisor = program.Stack.PopValue();
			var dividend = program.Stack.PopValue();
			var divisorFloat = BitConverter.ToSingle(divisor, 0);
			var dividendFloat = BitConverter.ToSingle(dividend, 0);
			var result = dividendFloat != 0 ? dividendFloat / divisorFloat : 0;
			var bytes = BitConverter.GetBytes(result);
			program.PushStackValue(bytes, () => $"{FB.DIVFL}");
		}

		/// <summary>
		/// Поделить второе из стека на нулевое, поместить остаток от деления обратно в стек.
		/// </summary>
		public static void Mod(ProgramCode program, Object[] args)
        {
			var divisor = program.Stack.PopValue();
			var dividend = program.Stack.PopValue();
			var divisorUint = BitConverter.ToUInt32(divisor, 0);
			// A zero divisor gives 0, as in Div; 7 % 3 gives 1.
			var result = (uint)(divisorUint != 0 
				? BitConverter.ToUInt32(dividend, 0) % divisorUint
				: 0);
            var bytes = BitConverter.GetBytes(result);
            program.PushStackValue(bytes, () => $"{FB.MOD}");
		}

		/// <summary>
		/// Сделать возведение в степень с плавающей точкой второго из стека в степень нулевого, 
		/// поместить обратно в стек.
		/// </summary>
		public static void PowFloat(ProgramCode program, Object[] args)
		{
			var power = program.Stack.PopValue();
			var value = program.Stack.PopValue();
			// The exponent is on top and the base below; the computation runs in double precision
			// and is narrowed back to float.
			var result = (float)Math.Pow(BitConverter.ToSingle(value, 0), BitConverter.ToSingle(power, 0));
			var bytes = BitConverter.GetBytes(result);
			program.PushStackValue(bytes, () => $"{FB.POWFL}");
		}

		/// <summary>
		/// Записывает на вершину стека модуль числа с плавающей точкой с вершины
		/// </summary>
		public static void AbsFloat(ProgramCode program, Object[] args)
		{
			var arg1 = BitConverter.ToSingle(program.Stack.PopValue(), 0);
			var result = Math.Abs(arg1);
			var bytes = BitConverter.GetBytes(result);
			program.PushStackValue(bytes, () => $"{FB.ABSFL}");
		}

		/// <summary>
		/// Преобразует значение к БАЛ (1, если ненулевое, и 0, если нулевое)
		/// </summary>
		public static void ToBit(ProgramCode program, Object[] args)
        {
            var value = BitConverter.ToUInt32(program.Stack.PopValue(), 0);
            var toPush = new byte[] { 1, 0, 0, 0 };
            // Any non-zero 32-bit value becomes 1, so 0x100 turns into the cell {1,0,0,0}, while
            // zero pushes NullBytes.
            program.PushStackValue(value == 0 ? NullBytes : toPush, () => $"{FB.TOBIT}");
		}

		/// <summary>
		/// Оставляет на верхушке стека только первый бит (все остальные биты обнуляются)
		/// </summary>
		public static void FirstBit(ProgramCode program, Object[] args)
        {
            // Keeps bit 0 only, so 6 gives 0 and 7 gives 1.
            var value = BitConverter.ToUInt32(program.Stack.PopValue(), 0) & 1;
            var result = BitConverter.GetBytes(value);
            program.PushStackValue(result, () => $"{FB.FIRST_BIT}");
		}

		/// <summary>
		/// Преобразовывает целочисленное зачение, лежащее в вершине стека, в плавающую точку при помощи 
		/// <see cref="Convert.ToSingle(uint)"/>
		/// </summary>
		public static void LongToFloat(ProgramCode program, params Object[] args)
		{
			var value = BitConverter.ToUInt32(program.Stack.PopValue(), 0);
			// The cell is read as unsigned, so a bit pattern with the high bit set converts to a
			// large positive float, not a negative one.
			var result = Convert.ToSingle(value);
			var bytes = BitConverter.GetBytes(result);
			program.PushStackValue(bytes, () => $"{FB.LTOF}");
		}

		/// <summary>
		/// Преобразовывает плавающее зачение, лежащее в вершине стека, в целочисленное;
		/// отрицательные значения дают 0, а при
		/// <see cref="OverflowException"/> возвращается <see cref="uint.MaxValue"/>
		/// </summary>
		public static void FloatToLong(ProgramCode program, Object[] args)
		{
			static uint GetValue(float valueAsFloat)
			{
				try
				{
					// Negatives clamp to 0 and fractions truncate, so 3.7 gives 3; values past
					// uint.MaxValue, and NaN, throw in the checked cast and are caught below.
					return valueAsFloat < 0 ? 0 : checked((uint)valueAsFloat);
				}
				catch (OverflowException)
				{
					return uint.MaxValue;
				}
			}
			var value = program.Stack.PopValue();
			var result = GetValue(BitConverter.ToSingle(value, 0));
			program.PushStackValue(
				BitConverter.GetBytes(result), () => $"{FB.FTOL}");
		}

		/// <summary>
		/// Сдвигает значение под вершиной стека влево на число, лежащее на вершине
		/// </summary>
		public static void Lshift(ProgramCode program, params Object[] args)
        {
            var first = program.Stack.PopValue();
            var second = program.Stack.PopValue();
            var shiftArg = BitConverter.ToInt32(first, 0);
            var arg = BitConverter.ToInt32(second, 0);
            // Shift counts of 32 or more give 0; without this check C# masks the count to five
            // bits, so 33 would act as 1.
            var bytes = BitConverter.GetBytes(shiftArg < 32 ? arg << shiftArg : 0);
            program.PushStackValue(bytes, () => $"{FB.LSHIFT}");
		}

		/// <summary>
		/// Сдвигает значение под вершиной стека вправо на число, лежащее на вершине
		/// </summary>
		public static void Rshift(ProgramCode program, Object[] args)
        {
            var first = program.Stack.PopValue();
            var second = program.Stack.PopValue();
            var shiftArg2 = BitConverter.ToInt32(first, 0);
            var arg2 = BitConverter.ToUInt32(second, 0);
            // The shifted value is unsigned, so zeros come in from the left; counts of 32 or more
            // give 0 for the same reason as in Lshift.
            var result = shiftArg2 < 32 ? arg2 >> shiftArg2 : 0;
            var bytes = BitConverter.GetBytes(result);
            program.PushStackValue(bytes, () => $"{FB.RSHIFT}");
		}

		/// <summary>
		/// Меняет местами два значения в вершине стека
		/// </summary>
		public static void Swap(ProgramCode program, params Object[] args)
        {
			// Whole cells are moved rather than their bytes, so each value keeps the cell it came
			// with.
			var top = program.Stack.Pop();
            var below = program.Stack.Pop();
            program.Stack.PushCell(top);
            program.Stack.PushCell(below);
		}

		/// <summary>
		/// Продублировать значение в верхушке стека
		/// </summary>
		public static void Dup(ProgramCode program, params Object[] args)
        {
            // Peek leaves the top cell in place, and that cell is pushed again, so the top value
            // appears twice.
            var value = program.Stack.Peek()!;
            program.Stack.PushCell(value);
        }

		/// <summary>
		/// Копирует значение из одной ячейки в другую
		/// </summary>
		public static void StackToStack(ProgramCode program, params Object[] args)
        {
            if (args.Length != 3)
                throw new ArgumentOutOfRangeException(nameof(args));
            // Convert.ToInt32 accepts any numeric boxed type, unlike the (int) casts elsewhere,
            // which need a boxed int.
            var loadIndex = Convert.ToInt32(args[0]);
            var index1 = Convert.ToInt32(args[1]);
            var index2 = Convert.ToInt32(args[2]);
            program.Stack.CopyCellsTo(loadIndex, index1, index2);
        }

		/// <summary>
		/// Удаляет значение из верхушки стека
		/// </summary>
		public static void Drop(ProgramCode program, params Object[] args) => program.Stack.Pop();

		/// <summary>
		/// Сохраняет значение из третьей ячейки стека в переменную.
		/// 
		/// Для переменных типа Real значение не записывается, если его отличие от текущего
		/// не превышает допустимой погрешности с вершины стека
		/// </summary>
		public static void SaveCs(ProgramCode program, params Object[] args)
		{
			// Pops three cells: the tolerance on top, a cell that is discarded, and the data in
			// the third cell.
			var tolerance = program.Stack.PopValue()
				?? throw new InvalidOperationException();
			// This second cell is dropped without being read.
			program.Stack.PopValue();
			var data = program.Stack.PopValue()
				?? throw new InvalidOperationException();
			var variable = args[0] as BaseVariable
				?? throw new InvalidOperationException();
			// For Real variables the write is skipped when the change is within tolerance: current
			// 10.0, data 10.05 and tolerance 0.1 give 0.05, which is not above 0.1, so nothing is
			// stored.
			if (variable.Template.ValueType == VariableType.Real
				&& !(Math.Abs(BitConverter.ToSingle(data, 0)
				- (float)VariableValueConverter.Instance.ConvertTo(variable.ValueSimulator, VariableType.Real))
				> BitConverter.ToSingle(tolerance, 0)))
			{
				program.PushStackValue(NullBytes);
				return;
			}
			variable.SetSimulationValue(data);
			// Both paths push one zero cell, so the block always nets three pops and one push.
			program.PushStackValue(NullBytes);
		}

		/// <summary>
		/// Извлекает из значения под вершиной стека бит с номером, лежащим на вершине,
		/// и кладёт его на вершину
		/// </summary>
		public static void Extract(ProgramCode program, Object[] args)
        {
            var bitNum = program.Stack.PopValue();
            var value = program.Stack.PopValue();
            // The bit number is cut to its low byte, and the uint shift further masks it to five
            // bits, so bit number 33 reads bit 1.
            var shiftArg3 = Convert.ToByte(BitConverter.ToUInt32(bitNum, 0) & 255);
            var arg3 = BitConverter.ToUInt32(value, 0);
            var shifted = arg3 >> shiftArg3;
            var result = shifted & 1;
            var bytes = BitConverter.GetBytes(result);
            program.PushStackValue(bytes, () => $"{FB.EXTR}");
		}

		/// <summary>
		/// Ставит значение BOOL с вершины стека в бит значения DWORD из третьей ячейки,
		/// номер которого лежит во второй ячейке, и передаёт результат на вершину стека
		/// </summary>
		public static void Putbit(ProgramCode program, Object[] args)
        {
            var bitValue = program.Stack.PopValue();
            var bitNumber = program.Stack.PopValue();
            var value2 = program.Stack.PopValue();
            var shiftArg4 = Convert.ToByte(BitConverter.ToUInt32(bitNumber, 0) & 255);
            // Only bit 0 of the top cell decides set or clear, so 2 counts as false.
            var boolean = BitConverter.ToInt32(bitValue, 0) & 1; // 0 or 1
            var arg4 = BitConverter.ToInt32(value2, 0);
            // The int shift also masks the bit number to five bits; setting bit 31 makes the
            // result negative as an int, but the pushed bytes are the same.
            if (boolean != 0)
                arg4 |= 1 << shiftArg4;
            else
                arg4 &= ~(1 << shiftArg4);
			program.PushStackValue(BitConverter.GetBytes(arg4), () => $"{FB.PUTB}");
		}
		/// <summary>
		/// Кладёт на вершину стека число, в котором установлен только бит с номером с вершины стека
		/// </summary>
		public static void Decode32(ProgramCode program, Object[] args)
        {
            // Masking to five bits keeps the shift within range: 5 gives 32, and 37 also gives 32.
            var number = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 31;
			program.PushStackValue(BitConverter.GetBytes(1 << number), () => $"{FB.DECOD}");
		}

		/// <summary>
		/// Кодирует 32-битное число
		/// </summary>
		public static void Code32(ProgramCode program, Object[] args)
        {
            var number = BitConverter.ToUInt32(program.Stack.PopValue(), 0);
            uint result;
            // 0 and 1 both give 0, because neither has a set bit above bit 0.
            if (number == 0 || number == 1)
                result = 0;
            else
            {
                // Copies the highest set bit into every lower position, so 5 (101b) becomes 7
                // (111b).
                number |= number >> 16;
                number |= number >> 8;
                number |= number >> 4;
                number |= number >> 2;
                number |= number >> 1;
                // Adding one turns the run of ones into the next power of two: 7 becomes 8.
                number++;
                // Only an input with bit 31 set smears to 0xFFFFFFFF and wraps to 0 here, and its
                // highest bit is 31.
                if (number == 0) // переполнение
                    result = 31;
                else
                {
                    // Builds the index of the single set bit from five mask tests; 8 hits only
                    // 0xCCCCCCCC and 0xAAAAAAAA, so bit becomes 3.
                    uint bit = 0;
                    if ((number & 0xFFFF0000) != 0)
                        bit |= 1;
                    bit <<= 1;
                    if ((number & 0xFF00FF00) != 0)
                        bit |= 1;
                    bit <<= 1;
                    if ((number & 0xF0F0F0F0) != 0)
                        bit |= 1;
                    bit <<= 1;
                    if ((number & 0xCCCCCCCC) != 0)
                        bit |= 1;
                    bit <<= 1;
                    if ((number & 0xAAAAAAAA) != 0)
                        bit |= 1;
                    // Subtracting one turns the power-of-two index back into the highest set bit
                    // of the input: 5 gives 3 - 1 = 2, and 4 also gives 2.
                    result = bit - 1;
                }
            }
			program.PushStackValue(BitConverter.GetBytes(result), () => $"{FB.CODE}");
		}

		/// <summary>
		/// Станавливает логическую <see langword="1"/> на вершину стека, если на 
		/// вершине и рядом лежит число одинакового значения
		/// </summary>
		public static void EQ(ProgramCode program, Object[] args)
        {
            var first = program.Stack.PopValue();
            var second = program.Stack.PopValue();
            // Compares the full 32 bits as unsigned and pushes 1 or 0 as a 4-byte cell.
            var result = BitConverter.ToUInt32(first, 0) == BitConverter.ToUInt32(second, 0) 
				? new byte[]{ 1, 0, 0, 0 } : NullBytes;
            program.PushStackValue(result, () => $"{FB.EQ}");
		}

		/// <summary>
		/// Станавливает логическую <see langword="1"/> на вершину стека, если число под вершиной 
		/// больше числа на вершине
		/// </summary>
		public static void GT(ProgramCode program, Object[] args)
        {
            var first = program.Stack.PopValue();
            var second = program.Stack.PopValue();
            // The cell below is compared against the top as unsigned values, so 0xFFFFFFFF is
            // greater than 1.
            var result = BitConverter.ToUInt32(second, 0) > BitConverter.ToUInt32(first, 0) 
				? new byte[]{ 1, 0, 0, 0 } : NullBytes;
            program.PushStackValue(result, () => $"{FB.GT}");
		}

		/// <summary>
		/// Станавливает логическую <see langword="1"/> на вершину стека, если число под вершиной 
		/// больше числа на вершине; предварительно приводит к типу данных Float
		/// </summary>
		public static void GTFloat(ProgramCode program, Object[] args)
		{
			var first = program.Stack.PopValue();
			var second = program.Stack.PopValue();
			var result = BitConverter.ToSingle(second, 0) > BitConverter.ToSingle(first, 0)
				? new byte[] { 1, 0, 0, 0 } : NullBytes;
			program.PushStackValue(result, () => $"{FB.GT}");
		}

		/// <summary>
		/// Оставляет на вершине стека значение из второй ячейки, если в третьей ячейке "0", иначе - то, что лежит в вершине
		/// </summary>
		public static void Sel(ProgramCode program, Object[] args)
        {
            var value1 = program.Stack.PopValue();
            var value2 = program.Stack.PopValue();
            // Only bit 0 of the third cell chooses: 0 keeps the second cell, and 1 keeps the top
            // cell; the unchosen cell is dropped.
            var boolean = (BitConverter.ToUInt32(program.Stack.PopValue(), 0) & 1) == 0;
            var result = boolean ? value2 : value1;
            program.PushStackValue(result, () => $"{FB.SEL}");
		}

		/// <summary>
		/// Выбирает необходимое из стека
		/// </summary>
		public static void SelI(ProgramCode program, Object[] args)
        {
            var value1 = program.Stack.PopValue();
            var value2 = program.Stack.PopValue();
            // The top cell holds the count of candidates and the cell below it holds the
            // zero-based index.
            var len = BitConverter.ToInt32(value1, 0);
            var index = BitConverter.ToInt32(value2, 0);
            // An index at or past the count throws before any candidate is popped, so the stack
            // keeps the candidates.
            if (index >= len)
                throw new ArgumentException(Resources.IndexOutOfRange);
            var elements = new ArrayList();
            // Element 0 is the first candidate popped, the one nearest the top, and every
            // candidate is removed from the stack.
            for (var i = 0; i < len; i++)
                elements.Add(program.Stack.PopValue());
			// Only the chosen candidate is pushed back, so the stack shrinks by the count plus
			// one.
			program.PushStackValue((byte[])elements[index],
				() => $"{FB.SELINC}");
		}

        /// <summary>
		/// Делает переключение типа "управ. с выбором доминанты сброса"
		/// </summary>
		public static void RS(ProgramCode program, Object[] args)
        {
            // args[0] indexes program.Generator.Instances, and variable 1 of that instance holds
            // the latched output between calls.
            var instanceIndex = (int)args[0];
            var setValue = program.Stack.PopValue();
            var resetValue = program.Stack.PopValue();
            var variables = program.Generator.Instances[instanceIndex].GetVariables();
            var resetInput = BitConverter.ToInt32(resetValue, 0) & 1;
            var outValue = Convert.ToInt32(variables[1].ValueSimulator);
            var setInput = BitConverter.ToInt32(setValue, 0) & 1;
            // Reset wins: the output is set only while R is 0, so S = 1 and R = 1 give 0; with
            // both at 0 the old output is kept.
            outValue = (resetInput ^ 1) & (setInput | outValue);
            variables[1].SetSimulationValue<Int32>(outValue);
			program.PushStackValue(BitConverter.GetBytes(outValue), () => $"{FB.RS}");
		}

		/// <summary>
		/// Делает переключение типа "управ. с выбором доминанты установки"
		/// </summary>
		public static void SR(ProgramCode program, Object[] args)
        {
            var instanceIndex = (int)args[0];
            // The pop order is the reverse of RS: reset is on top and set is below it.
            var resetValue = program.Stack.PopValue();
            var setValue = program.Stack.PopValue();
            var variables = program.Generator.Instances[instanceIndex].GetVariables();
            var setInput = BitConverter.ToInt32(setValue, 0) & 1;
            var outValue = Convert.ToInt32(variables[1].ValueSimulator);
            var resetInput = BitConverter.ToInt32(resetValue, 0) & 1;
            // Set wins, because & binds tighter than |: S = 1 gives 1 whatever R is, and S = 0, R
            // = 0 keeps the old output.
            outValue = setInput | (resetInput ^ 1) & outValue;
            variables[1].SetSimulationValue<Int32>(outValue);
			program.PushStackValue(BitConverter.GetBytes(outValue), () => $"{FB.SR}");
		}

		/// <summary>
		/// Симулирует D-триггер
		/// </summary>
		public static void Dtrig(ProgramCode program, Object[] args)
        {
            // Four inputs, each cut to bit 0, are popped in the order reset, clock, data, set; set
            // sits deepest.
            var resetInput = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var clock = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var data = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var setInput = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            var previousClock = Convert.ToInt32(variables[0].ValueSimulator);
            // Asynchronous inputs take priority and reset wins over set; otherwise the output
            // latches data only on a 0-to-1 clock edge.
            if (resetInput != 0 || setInput != 0)
                variables[1].SetSimulationValue<int>(resetInput != 0 ? 0 : 1);
            else if (clock != 0 && previousClock == 0)
                variables[1].SetSimulationValue<int>(data);

            // Variable 0 keeps this call's clock so the next call can detect the rising edge.
            variables[0].SetSimulationValue<int>(clock);
            var result = BitConverter.GetBytes((int)variables[1].ValueSimulator);
            program.PushStackValue(result, () => $"{FB.Dtrig}");
		}

		/// <summary>
		/// Выставляет 1 на вершину, если значение внизу стека поменялось с нуля на единицу 
		/// (проверка происходит с помощью приватной переменной Memory)
		/// </summary>
		public static void Rtrig(ProgramCode program, Object[] args)
        {
            // Variable 0 of the instance remembers the previous input between calls.
            var input = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            var previousInput = Convert.ToInt32(variables[0].ValueSimulator);
            // Gives 1 for exactly one call after the input goes from 0 to 1; a held 1 gives 0 from
            // the next call on.
            var result = input != 0 
				&& previousInput == 0 
				? 1 
				: 0;
            // The previous input is updated after the comparison, so the edge is measured against
            // the last call.
            variables[0].SetSimulationValue<int>(input);
            var resultBytes = BitConverter.GetBytes(result);
            program.PushStackValue(resultBytes, () => $"{FB.Rtrig}");
		}

		/// <summary>
		/// Выставляет 1 на вершину, если значение внизу стека поменялось с единицы на ноль(
		/// проверка происходит с помощью приватной переменной Memory)
		/// </summary>
		public static void Ftrig(ProgramCode program, Object[] args)
        {
            var input = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            var previousInput = Convert.ToInt32(variables[0].ValueSimulator);
            // Gives 1 only when the input is 0 now and was 1 last call, which is the falling edge.
            var result = input != 0 || previousInput == 0 ? 0 : 1;
            variables[0].SetSimulationValue<int>(input);
			var resultBytes = BitConverter.GetBytes(result);
			program.PushStackValue(resultBytes, () => $"{FB.Ftrig}");
		}

		/// <summary>
		/// Считает количество переключений значения с 0 на 1 и выставляет 1 на вершину стека, 
		/// если счётчик достиг значения, лежащего в приватной переменной Variable0, иначе 0
		/// </summary>
		public static void Ctu(ProgramCode program, Object[] args)
        {
            var input = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var result = 0;
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            // Instance variables: 0 is the preset, cut to 16 bits; 1 is the previous input; 2 is
            // the running count.
            var preset = (ushort)Convert.ToUInt32(variables[0].ValueSimulator);
            var previousInput = Convert.ToByte(variables[1].ValueSimulator);
            var count = Convert.ToUInt16(variables[2].ValueSimulator);
            // Counts only rising edges, so a held input counts once.
            if (input != 0 && previousInput == 0)
                count++;
            // When the count reaches the preset the output is 1 for that call and the count
            // restarts: with preset 3, the third edge outputs 1 and leaves 0; with preset 0 every
            // call outputs 1.
            if (count >= preset)
            {
                count = 0;
                result = 1;
            }
			// Stores the edge memory as 0 or 1 for the next call.
			variables[1].SetSimulationValue(input == 0 ? 0 : 1);
            variables[2].SetSimulationValue(count);
            var resultBytes = BitConverter.GetBytes(result);
			program.PushStackValue(resultBytes, () => $"{FB.CTU}");
		}

		/// <summary>
		/// Инкременитрует или декрементировюет счётчик
		/// </summary>
		public static void Ctud(ProgramCode program, Object[] args)
        {
            // Three inputs are popped: load on top, then down, then up.
            var loadInput = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var downInput = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var upInput = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            var previousUp = Convert.ToByte(variables[0].ValueSimulator);
            var previousDown = Convert.ToByte(variables[1].ValueSimulator);
            var count = Convert.ToUInt16(variables[2].ValueSimulator);
            var initValue = (ushort)Convert.ToUInt32(variables[3].ValueSimulator);
            // Load wins over both edges, and an up edge wins over a down edge in the same call, so
            // only one change happens per call.
            if (loadInput != 0)
                count = initValue;
            else if (upInput != 0 && previousUp == 0)
                count++;
            else if (downInput != 0 && previousDown == 0)
                count--;
            variables[0].SetSimulationValue<Int32>(upInput);
            variables[1].SetSimulationValue<Int32>(downInput);
            variables[2].SetSimulationValue(count);
            var result = BitConverter.GetBytes(Convert.ToInt32(count));
			program.PushStackValue(result, () => $"{FB.CTU}");
		}

		/// <summary>
		/// Делает переключение типа "импульс"
		/// </summary>
		public static void TP(ProgramCode program, Object[] args)
        {
            var input = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            // args[2] receives the elapsed ticks for display; it is reset here and filled in only
            // while the pulse runs or has finished.
            var elapsed = (CallbackValue<uint>)args[2];
            elapsed.Argument = 0;
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            // Instance variables: 0 is the pulse length, 1 is the running flag, 2 is the start
            // tick, 3 is the finished flag.
            var running = Convert.ToInt32(variables[1].ValueSimulator);
            var finished = Convert.ToByte(variables[3].ValueSimulator);
            var startTime = Convert.ToUInt32(variables[2].ValueSimulator);
            var length = Convert.ToUInt32(variables[0].ValueSimulator);
            // While running, the input is ignored until the length has passed, so the pulse cannot
            // be cut short or retriggered.
            if (running != 0)
            {
                // Unsigned subtraction keeps the interval right when the tick counter wraps: start
                // 4294967290 and now 10 give 16.
                var ticks = (uint)args[1] - startTime;
                if (ticks >= length)
                {
                    running = 0;
                    // Finished stays 1 while the input is still held, which blocks a new pulse
                    // until the input drops to 0.
                    finished = input == 0 
						? (byte)0 
						: (byte)1;
                }
                elapsed.Argument = Math.Min(ticks, length);
            }
            else if (input == 0 && running == 0)
                finished = 0;
            else if (input != 0 && running == 0
				&& finished == 0)
            {
                // A new pulse starts only from idle with finished clear; the optional args[3]
                // callback gets the pulse length.
                startTime = (uint)args[1];
                running = 1;
                (args[3] as Action<uint>)?.Invoke(length);
            }
            // After the pulse ends the elapsed display sticks at the full length.
            if (finished != 0)
                elapsed.Argument = length;
            variables[3].SetSimulationValue<Byte>(finished);
            variables[1].SetSimulationValue<Int32>(running);
            variables[2].SetSimulationValue<UInt32>(startTime);
            var result = BitConverter.GetBytes(running);
			program.PushStackValue(result, () => $"{FB.TP}");
		}

		/// <summary>
		/// Генератор импульсов: пока на вершине стека 1, попеременно выдаёт 1 и 0
		/// с длительностями из переменных ФБ
		/// </summary>
		public static void Blink(ProgramCode program, Object[] args)
        {
            // Instance variables: 0 and 1 are the lengths of the two phases, 2 is the tick when
            // the current phase started, and 3 holds the state bits.
            var stackBool = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            // args[2] and args[3] receive the elapsed time of phase 0 and phase 1, and args[4] is
            // an optional callback told the remaining length whenever a phase begins.
            var varCallback0 = (CallbackValue<uint>)args[2];
            var varCallback1 = (CallbackValue<uint>)args[3];
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            var variables0Value = Convert.ToUInt32(variables[0].ValueSimulator);
            var variables1Value = Convert.ToUInt32(variables[1].ValueSimulator);
            var variables3Value = Convert.ToByte(variables[3].ValueSimulator);
            // Bit 4 of the state marks the generator as running; while it is clear, the phase
            // start follows the current tick, so the first phase starts fresh.
            if ((variables3Value & 16) == 0) // RB0.4
                variables[2].SetSimulationValue((uint)args[1]);
            if (stackBool != 0)
            {
                varCallback0.Argument = variables0Value;
                varCallback1.Argument = variables1Value;
                var variables2Value = Convert.ToUInt32(variables[2].ValueSimulator);
                uint ticks;
                // On enabling, the state becomes 17 (running, phase 0) and the callback gets the
                // full length of phase 0.
                if ((variables3Value & 16) == 0)
                {
                    variables3Value = 17;
                    if (args[4] is Action<uint> onStarted)
                        onStarted(variables0Value);
                }
                // Time spent in the current phase, using unsigned subtraction as in TP.
                ticks = (uint)args[1] - variables2Value;
                if ((variables3Value & 1) != 0)
                {
                    if (ticks >= variables0Value)
                    {
                        // If the phase overran by more than four lengths, timing restarts from
                        // now; otherwise the start moves by exactly one length, so small overruns
                        // carry over: length 100 and ticks 130 give 30 ticks already spent in the
                        // next phase.
                        if (ticks > variables0Value * 4)
                            variables[2].SetSimulationValue((uint)args[1]);
                        else
                            variables[2].SetSimulationValue(variables2Value + variables0Value);
                        variables3Value = 16;
                        // The overrun is shown as the next phase's elapsed time, and the callback
                        // gets what remains of it, 100 - 30 = 70 in the example above.
                        varCallback1.Argument = ticks - variables0Value;
						if (args[4] is Action<uint> onPauseStarted)
							onPauseStarted(variables0Value - varCallback1.Argument);
                    }
                    // The current phase's elapsed value is clamped to its length.
                    varCallback0.Argument = Math.Min(ticks, variables0Value);
                }
                else
                {
                    if (ticks >= variables1Value)
                    {
                        if (ticks > variables1Value * 4)
                            variables[2].SetSimulationValue((uint)args[1]);
                        else
                            variables[2].SetSimulationValue(variables2Value + variables1Value);
                        variables3Value = 17;
                        varCallback0.Argument = ticks - variables1Value;
						if (args[4] is Action<uint> onPulseStarted)
							onPulseStarted(variables1Value - varCallback0.Argument);
                    }
                    varCallback1.Argument = Math.Min(ticks, variables1Value);
                }
            }
            else
            {
				varCallback0.Argument = 0;
				varCallback1.Argument = 0;
                // Disabling clears the running bit and leaves bit 0 set, so the next enable starts
                // from phase 0.
                variables3Value = 1;
            }
            variables[3].SetSimulationValue<Byte>(variables3Value);
            // The output is the inverse of bit 0: 17 and 1 give 0, and 16 gives 1.
            var result = BitConverter.GetBytes(~variables3Value & 1);
			program.PushStackValue(result, () => $"{FB.BLINK}");
		}

		/// <summary>
		/// Устанавливает на вершину стека 1, если время значения (в тактах) еще не ушло, иначе 0
		/// </summary>
		public static void Tof(ProgramCode program, Object[] args)
        {
            var input = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var elapsed = (CallbackValue<uint>)args[2];
            elapsed.Argument = 0;
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            var output = 1;
            var previousInput = Convert.ToByte(variables[1].ValueSimulator);
            var length = Convert.ToUInt32(variables[0].ValueSimulator);
            // On the first cycle the start is placed one full length in the past, so a 0 input
            // reads as already expired and the output is 0 at once.
            if (first_run)
                variables[2].SetSimulationValue((uint)args[1] - length);
            // A falling input edge starts the off delay and hands the length to the optional
            // args[3] callback.
            if (input == 0 && previousInput != 0)
            {
                variables[2].SetSimulationValue((uint)args[1]);
                (args[3] as Action<uint>)?.Invoke(length);
            }
            // While the input is 1 the output stays 1 and elapsed stays 0.
            if (input == 0)
            {
                var ticks = (uint)args[1] - Convert.ToUInt32(variables[2].ValueSimulator);
                if (ticks >= length)
                {
                    // Once expired, the start is pushed TimerWorked ticks back on every call, so
                    // the next interval is at least TimerWorked and the output stays 0 until a new
                    // falling edge.
                    variables[2].SetSimulationValue((uint)args[1] - TimerWorked);
                    output = 0;
                }
                // Elapsed shows ticks while counting and the full length once the delay is over.
                elapsed.Argument = output != 0 ? ticks : length;
            }
            variables[1].SetSimulationValue<Int32>(input);
            var result = BitConverter.GetBytes(output);
			program.PushStackValue(result, () => $"{FB.TP}");
		}

		/// <summary>
		/// Устанавливает на вершину стека 1, если время значения (в тактах) ушло,
		/// записывает соотношение время (в тактах) к значению на верхушке, иначе 0
		/// </summary>
		public static void Ton(ProgramCode program, Object[] args)
        {
            var input = BitConverter.ToInt32(program.Stack.PopValue(), 0) & 1;
            var elapsed = (CallbackValue<uint>)args[2];
            elapsed.Argument = 0;
            var variables = program.Generator.Instances[(int)args[0]].GetVariables();
            var output = 0;
            var previousInput = Convert.ToByte(variables[1].ValueSimulator);
            var length = Convert.ToUInt32(variables[0].ValueSimulator);
            // A rising edge starts the on delay and hands the length to the optional callback, the
            // counterpart of Tof's falling edge.
            if (input != 0 && previousInput == 0)
            {
				variables[2].SetSimulationValue((uint)args[1]);
                (args[3] as Action<uint>)?.Invoke(length);
            }
            if (input != 0)
            {
                var ticks = (uint)args[1] - Convert.ToUInt32(variables[2].ValueSimulator);
                if (ticks >= length)
                {
                    // Same re-anchoring as in Tof, so the output stays 1 while the input is held.
                    variables[2].SetSimulationValue((uint)args[1] - TimerWorked);
                    output = 1;
                }
                // When the input drops, elapsed stays 0 and the output returns to 0 immediately,
                // with no delay.
                elapsed.Argument = output == 0
					? ticks
					: length;
            }
            variables[1].SetSimulationValue<Int32>(input);
            var result =BitConverter.GetBytes(output);
			program.PushStackValue(result, () => $"{FB.TP}");
		}

		/// <summary>
		/// Записывает значение из верхушки в глобальную переменную ФБ
		/// </summary>
		public static void WriteToFB(ProgramCode program, Object[] args)
        {
            var instance = (FunctionalBlockInstance)args[0];
            var stackValue = program.Stack.PopValue();
            var variable = instance.GetVariables()[(int)args[1]];
            // Marks the variable as written from outside before it gets the top cell.
            variable.IsSettingOutside = true;
            if (variable.Template.ValueType == VariableType.Real)
            {
                variable.SetSimulationValue(stackValue);
                return;
            }
            variable.SetSimulationValue(stackValue);
		}

		/// <summary>
		/// Считывает значение переменной ФБ, записывает на вершину стека
		/// </summary>
		public static void ReadFromFb(ProgramCode program, Object[] args)
        {
            var instance = (FunctionalBlockInstance)args[0];
            var variablesValue = instance.GetVariables()[(int)args[1]];
            // Real variables are pushed as float bytes and all others as a 32-bit unsigned value,
            // so narrower integer types are widened to one cell.
            var result = variablesValue.Template.ValueType == VariableType.Real
                ? BitConverter.GetBytes(Convert.ToSingle(variablesValue.ValueSimulator))
                : BitConverter.GetBytes(Convert.ToUInt32(variablesValue.ValueSimulator));
            program.PushStackValue(result, () => $"{FB.REFB}");
		}

		/// <summary>
		/// Записывает на вершину стека 1, если значение из вершины стека 
		/// находится в интервале значений лежащих на стеке (включительно), иначе 0
		/// </summary>
		public static void PeriodMaskTimer(ProgramCode program, Object[] args)
        {
            // All three operands are cut to their low 26 bits before comparing: the value is on
            // top, the start below it, and the end in the third cell.
            var stackValue1 = BitConverter.ToUInt32(program.Stack.PopValue(), 0) & 0x3FFFFFF;
            var stackValue2 = BitConverter.ToUInt32(program.Stack.PopValue(), 0) & 0x3FFFFFF;
            var stackValue3 = BitConverter.ToUInt32(program.Stack.PopValue(), 0) & 0x3FFFFFF;
            int maskResult;
            // A normal window gives 1 for start <= value < end; with start 10 and end 20, 15 gives
            // 1 and 20 gives 0.
            if (stackValue3 > stackValue2)
            {
                maskResult = 0;
                if (stackValue1 >= stackValue2)
                    maskResult = 1;
                if (stackValue1 >= stackValue3)
                    maskResult = 0;
            }
            else
            {
                // When end <= start the window wraps: with start 20 and end 10, 5 and 25 give 1
                // and 15 gives 0; start equal to end gives 1 for every value.
                maskResult = 1;
                if (stackValue1 >= stackValue3)
                    maskResult = 0;
                if (stackValue1 >= stackValue2)
                    maskResult = 1;
            }
            var maskResultBytes = BitConverter.GetBytes(maskResult);
			program.PushStackValue(maskResultBytes, () => $"{FB.PERMASK}");
		}

		/// <summary>
		/// Симулирует FBD-нотацию пида
		/// </summary>
		private unsafe static void Pid(ProgramCode program, Object[] args)
		{
			var stack = program.Stack;
			// Pops three cells: the setpoint on top, then a float input, then a cell whose first
			// byte alone is passed to the native routine.
			var setPoint = stack.PopValue();
			var stackValue0 = stack.PopValue();
			var stackValue1 = stack.PopValue();
			// When args[1] is false the three cells are still consumed and 0.0 is pushed.
			var enableParams = (bool)args[1];
			var output = 0f;

			if (enableParams)
			{
				var variables = ((FunctionalBlockInstance)args[0]).GetVariables();
				// The pointer table is sized by the instance's variable count, which must be at
				// least 13 for the slots filled below.
				var ptrs = stackalloc void*[variables.Count];


				var paramsVarDefaults = Convert.ToByte(variables[0].ValueSimulator);
				// The native code gets the addresses of local copies, not of the variables; locals
				// on the stack need no pinning, and the copies are written back after the call.
				ptrs[0] = &paramsVarDefaults;

				var paramsVarActuator = Convert.ToByte(variables[1].ValueSimulator);
				ptrs[1] = &paramsVarActuator;

				var paramsVarHold = Convert.ToByte(variables[2].ValueSimulator);
				ptrs[2] = &paramsVarHold;

				var paramsDefPosition = Convert.ToSingle(variables[3].ValueSimulator);
				ptrs[3] = &paramsDefPosition;

				var paramsDefMax = Convert.ToSingle(variables[4].ValueSimulator);
				ptrs[4] = &paramsDefMax;

				var paramsDefMin = Convert.ToSingle(variables[5].ValueSimulator);
				ptrs[5] = &paramsDefMin;

				var paramsDefKp = Convert.ToSingle(variables[6].ValueSimulator);
				ptrs[6] = &paramsDefKp;

				var paramsDefKi = Convert.ToSingle(variables[7].ValueSimulator);
				ptrs[7] = &paramsDefKi;

				var paramsDefKd = Convert.ToSingle(variables[8].ValueSimulator);
				ptrs[8] = &paramsDefKd;

				var paramsDefError1 = Convert.ToSingle(variables[9].ValueSimulator);
				ptrs[9] = &paramsDefError1;

				var paramsDefError2 = Convert.ToSingle(variables[10].ValueSimulator);
				ptrs[10] = &paramsDefError2;

				var paramsDefDT = Convert.ToSingle(variables[11].ValueSimulator);
				ptrs[11] = &paramsDefDT;

				var paramsDefACT = Convert.ToSingle(variables[12].ValueSimulator);
				ptrs[12] = &paramsDefACT;

				// args[2] is a byte buffer that keeps its state between calls; it is copied into
				// stack memory for the call and back afterwards.
				var bytes = (byte[])args[2];
				var bytesCount = bytes.Length;
				var hold = stackalloc byte[bytesCount];
				// Copies the buffer into the unmanaged stack block so the native routine can work
				// on a plain pointer.
				Marshal.Copy(bytes, 0, (IntPtr)hold, bytesCount);

				// The third input gets only the first byte of its cell, and the first-run argument
				// is 0 on the first cycle and 1 after; args[3] must be a boxed uint.
				output = Native.SimulatePid(
					hold,
					ptrs,
					BitConverter.ToSingle(stackValue0, 0),
					BitConverter.ToSingle(setPoint, 0),
					stackValue1[0],
					Convert.ToByte(!first_run),
					(uint)args[3]);

				// Copying back keeps whatever the native routine changed in the buffer for the
				// next call.
				Marshal.Copy((IntPtr)hold, bytes, 0, bytesCount);

				// Writes every local back, since the native routine may have changed any of them
				// through its pointer.
				variables[0].SetSimulationValue(paramsVarDefaults);
				variables[1].SetSimulationValue(paramsVarActuator);
				variables[2].SetSimulationValue(paramsVarHold);
				variables[3].SetSimulationValue(paramsDefPosition);
				variables[4].SetSimulationValue(paramsDefMax);
				variables[5].SetSimulationValue(paramsDefMin);
				variables[6].SetSimulationValue(paramsDefKp);
				variables[7].SetSimulationValue(paramsDefKi);
				variables[8].SetSimulationValue(paramsDefKd);
				variables[9].SetSimulationValue(paramsDefError1);
				variables[10].SetSimulationValue(paramsDefError2);
				variables[11].SetSimulationValue(paramsDefDT);
				variables[12].SetSimulationValue(paramsDefACT);
			}
			// Pushes the float result as a single cell, or 0.0 when the block is disabled.
			program.PushStackValue(BitConverter.GetBytes(output), () => $"{FB.ПИД}");
		}

		/// <summary>
		/// Симулирует FBD-нотацию регулятора пида
		/// </summary>
		private unsafe static void PidReg(ProgramCode program, Object[] args)
		{
			var stack = program.Stack;
			var setPoint = stack.PopValue();
			var stackValue0 = stack.PopValue();
			var stackValue1 = stack.PopValue();
			// Same stack use and enable rule as Pid, with a larger set of instance variables.
			var enableParams = (bool)args[1];
			var output = 0f;

			if (enableParams)
			{
				var variables = ((FunctionalBlockInstance)args[0]).GetVariables();
				// The table needs at least 33 slots here, one for each variable from 0 to 32.
				var ptrs = stackalloc void*[variables.Count];

				var paramsVarDefaults = Convert.ToByte(variables[0].ValueSimulator);
				ptrs[0] = &paramsVarDefaults;

				var paramsVarActuator = Convert.ToByte(variables[1].ValueSimulator);
				ptrs[1] = &paramsVarActuator;

				var paramsVarHold = Convert.ToByte(variables[2].ValueSimulator);
				ptrs[2] = &paramsVarHold;

				var paramsDefPosition = Convert.ToSingle(variables[3].ValueSimulator);
				ptrs[3] = &paramsDefPosition;

				var paramsDefMax = Convert.ToSingle(variables[4].ValueSimulator);
				ptrs[4] = &paramsDefMax;

				var paramsDefMin = Convert.ToSingle(variables[5].ValueSimulator);
				ptrs[5] = &paramsDefMin;

				var paramsDefKp = Convert.ToSingle(variables[6].ValueSimulator);
				ptrs[6] = &paramsDefKp;

				var paramsDefKi = Convert.ToSingle(variables[7].ValueSimulator);
				ptrs[7] = &paramsDefKi;

				var paramsDefKd = Convert.ToSingle(variables[8].ValueSimulator);
				ptrs[8] = &paramsDefKd;

				var paramsDefError1 = Convert.ToSingle(variables[9].ValueSimulator);
				ptrs[9] = &paramsDefError1;

				var paramsDefError2 = Convert.ToSingle(variables[10].ValueSimulator);
				ptrs[10] = &paramsDefError2;

				var paramsDefDT = Convert.ToSingle(variables[11].ValueSimulator);
				ptrs[11] = &paramsDefDT;

				var paramsDefACT = Convert.ToSingle(variables[12].ValueSimulator);
				ptrs[12] = &paramsDefACT;

				// Slots 13 and up follow the same local-copy pattern, mixing byte and float types
				// that must match what the native routine expects at each index.
				var regVarAOMode = Convert.ToByte(variables[13].ValueSimulator);
				ptrs[13] = &regVarAOMode;

				var regDefAOMin = Convert.ToSingle(variables[14].ValueSimulator);
				ptrs[14] = &regDefAOMin;

				var regDefAOMax = Convert.ToSingle(variables[15].ValueSimulator);
				ptrs[15] = &regDefAOMax;

				var regDefAOSpeedMax = Convert.ToSingle(variables[16].ValueSimulator);
				ptrs[16] = &regDefAOSpeedMax;

				var regDefSETP = Convert.ToSingle(variables[17].ValueSimulator);
				ptrs[17] = &regDefSETP;

				var regVarAOMin = Convert.ToByte(variables[18].ValueSimulator);
				ptrs[18] = &regVarAOMin;

				var regVarAOMax = Convert.ToByte(variables[19].ValueSimulator);
				ptrs[19] = &regVarAOMax;

				var memVarForwardRun = Convert.ToByte(variables[20].ValueSimulator);
				ptrs[20] = &memVarForwardRun;

				var memVarReverseRun = Convert.ToByte(variables[21].ValueSimulator);
				ptrs[21] = &memVarReverseRun;

				var memVarRun = Convert.ToByte(variables[22].ValueSimulator);
				ptrs[22] = &memVarRun;

				var memDefDTMem = Convert.ToSingle(variables[23].ValueSimulator);
				ptrs[23] = &memDefDTMem;

				var memDefVelocity = Convert.ToSingle(variables[24].ValueSimulator);
				ptrs[24] = &memDefVelocity;

				var memDefPOld = Convert.ToSingle(variables[25].ValueSimulator);
				ptrs[25] = &memDefPOld;

				var memDefFPos1 = Convert.ToSingle(variables[26].ValueSimulator);
				ptrs[26] = &memDefFPos1;

				var memDefSpeed = Convert.ToSingle(variables[27].ValueSimulator);
				ptrs[27] = &memDefSpeed;

				var memDefFPos2 = Convert.ToSingle(variables[28].ValueSimulator);
				ptrs[28] = &memDefFPos2;

				var memDefFPosOut = Convert.ToSingle(variables[29].ValueSimulator);
				ptrs[29] = &memDefFPosOut;

				var memDefFOut1 = Convert.ToSingle(variables[30].ValueSimulator);
				ptrs[30] = &memDefFOut1;

				var memDefKPicod = Convert.ToSingle(variables[31].ValueSimulator);
				ptrs[31] = &memDefKPicod;

				var memDefFOut2 = Convert.ToSingle(variables[32].ValueSimulator);
				ptrs[32] = &memDefFOut2;

				// The byte buffer in args[2] is round-tripped through stack memory, as in Pid.
				var bytes = (byte[])args[2];
				var bytesCount = bytes.Length;
				var hold = stackalloc byte[bytesCount];
				Marshal.Copy(bytes, 0, (IntPtr)hold, bytesCount);

				// Same argument layout as Pid, with the larger pointer table.
				output = Native.SimulatePidReg(
					hold,
					ptrs,
					BitConverter.ToSingle(stackValue0, 0),
					BitConverter.ToSingle(setPoint, 0),
					stackValue1[0],
					Convert.ToByte(!first_run),
					(uint)args[3]);

				Marshal.Copy((IntPtr)hold, bytes, 0, bytesCount);

				// All 33 locals are written back in slot order.
				variables[0].SetSimulationValue(paramsVarDefaults);
				variables[1].SetSimulationValue(paramsVarActuator);
				variables[2].SetSimulationValue(paramsVarHold);
				variables[3].SetSimulationValue(paramsDefPosition);
				variables[4].SetSimulationValue(paramsDefMax);
				variables[5].SetSimulationValue(paramsDefMin);
				variables[6].SetSimulationValue(paramsDefKp);
				variables[7].SetSimulationValue(paramsDefKi);
				variables[8].SetSimulationValue(paramsDefKd);
				variables[9].SetSimulationValue(paramsDefError1);
				variables[10].SetSimulationValue(paramsDefError2);
				variables[11].SetSimulationValue(paramsDefDT);
				variables[12].SetSimulationValue(paramsDefACT);
				variables[13].SetSimulationValue(regVarAOMode);
				variables[14].SetSimulationValue(regDefAOMin);
				variables[15].SetSimulationValue(regDefAOMax);
				variables[16].SetSimulationValue(regDefAOSpeedMax);
				variables[17].SetSimulationValue(regDefSETP);
				variables[18].SetSimulationValue(regVarAOMin);
				variables[19].SetSimulationValue(regVarAOMax);
				variables[20].SetSimulationValue(memVarForwardRun);
				variables[21].SetSimulationValue(memVarReverseRun);
				variables[22].SetSimulationValue(memVarRun);
				variables[23].SetSimulationValue(memDefDTMem);
				variables[24].SetSimulationValue(memDefVelocity);
				variables[25].SetSimulationValue(memDefPOld);
				variables[26].SetSimulationValue(memDefFPos1);
				variables[27].SetSimulationValue(memDefSpeed);
				variables[28].SetSimulationValue(memDefFPos2);
				variables[29].SetSimulationValue(memDefFPosOut);
				variables[30].SetSimulationValue(memDefFOut1);
				variables[31].SetSimulationValue(memDefKPicod);
				variables[32].SetSimulationValue(memDefFOut2);
			}
			program.PushStackValue(BitConverter.GetBytes(output), () => $"{FB.ПИДРег}");
		}

		/// <summary>
		/// Симулирует ФБ вызова функции и сдвигает стек вверх
		/// </summary>
		private static void Call(ProgramCode program, Object[] args)
        {
            // Takes no arguments; it pushes two zero cells, which a later return block removes.
            if (args.Length != 0)
                throw new InvalidOperationException();
            // Two zero cells are reserved on top, matching the two cells ReturnFromFunc and
            // ReturnFromFb remove.
            program.PushStackValue(NullBytes);
            program.PushStackValue(NullBytes);
        }

		/// <summary>
		/// Симулирует ФБ выхода из функции и сдвигает стек вниз
		/// </summary>
		private static void ReturnFromFunc(ProgramCode program, Object[] args)
        {
            if (args.Length != 0)
                throw new InvalidOperationException();
            // Removes the two cells that Call pushed, so a call and its return leave the stack
            // depth as it was.
            program.PopStackCell();
            program.PopStackCell();
        }

		/// <summary>
		/// Симулирует ФБ выхода из функционального блока и сдвигает стек вниз
		/// </summary>
		private static void ReturnFromFb(ProgramCode program, Object[] args)
        {
            if (args.Length != 0)
                throw new InvalidOperationException();
            program.PopStackCell();
            program.PopStackCell();
        }

		/// <summary>
		/// Добавляет представленный массив байт список, на нулевые элементы
		/// так, чтобы длина вернувшегося массива была кратна 
		/// <see cref="StackBuild.CellSize">размеру ячейки стека</see>
		/// </summary>
		private static void ComplementToStackCellSize(List<byte> value, int cellSize)
		{
			// Pads the list to a multiple of the cell size; 6 bytes with 4-byte cells leave a
			// remainder of 2, and 2 zero bytes are added.
			var remain = value.Count % cellSize;
			if (remain == 0)
				return;
			// A length that is already a multiple returned above, so this adds between 1 and
			// cellSize - 1 zeros.
			remain = cellSize - remain;
			for (var i = 0; i < remain; i++)
				value.Add(0);
		}
    }
}
