/*
 * Table-driven checks of stateless blocks: each case pushes its cells with the last one on top,
 * runs one block and expects one result cell with nothing left below it. Two further facts cover
 * constant pushes and the SELINC index check.
 */
using Simulator.Properties;
using System;
using Xunit;

namespace Simulator.Tests
{
	/// <summary>
	/// Задачи 3-9 и 16: блоки, которые вычисляют вершину стека из его ячеек
	/// </summary>
	public class ComputeTests
	{
		/// <summary>
		/// Some expected values worked by hand: AND2 of 12 (1100) and 10 (1010) is 8 (1000); NOT of
		/// 1 flips every bit to 0xFFFFFFFE; DIVI by zero gives 0 instead of throwing; FTOL clamps
		/// -3f to 0 and 1e10f to uint.MaxValue; PUTB of 1, 3, 1 gives 1 | 1&lt;&lt;3 = 9; DECOD 5
		/// gives 1&lt;&lt;5 = 32.
		/// </summary>
		[Theory]
		// 4. Логика
		[InlineData(FB.AND2, new object[] { 12, 10 }, 8)]
		[InlineData(FB.OR2, new object[] { 12, 10 }, 14)]
		[InlineData(FB.XOR, new object[] { 12, 10 }, 6)]
		[InlineData(FB.NOT, new object[] { 1 }, 0xFFFFFFFE)]
		// 5. Целая арифметика: нижняя ячейка с верхней
		[InlineData(FB.ADD, new object[] { 2, 3 }, 5)]
		[InlineData(FB.SUB, new object[] { 7, 5 }, 2)]
		[InlineData(FB.MUL, new object[] { 6, 7 }, 42)]
		[InlineData(FB.DIVI, new object[] { 7, 2 }, 3)]
		[InlineData(FB.DIVI, new object[] { 7, 0 }, 0)]
		[InlineData(FB.MOD, new object[] { 7, 3 }, 1)]
		// 6. Вещественная арифметика
		[InlineData(FB.ADDFL, new object[] { 1.5f, 2f }, 3.5f)]
		[InlineData(FB.SUBFL, new object[] { 5f, 2f }, 3f)]
		[InlineData(FB.MULFL, new object[] { 1.5f, 2f }, 3f)]
		[InlineData(FB.DIVFL, new object[] { 3f, 2f }, 1.5f)]
		[InlineData(FB.POWFL, new object[] { 2f, 3f }, 8f)]
		[InlineData(FB.ABSFL, new object[] { -2.5f }, 2.5f)]
		// 7. Преобразования
		[InlineData(FB.TOBIT, new object[] { 5 }, 1)]
		[InlineData(FB.FIRST_BIT, new object[] { 6 }, 0)]
		[InlineData(FB.FTOL, new object[] { 3.7f }, 3)]
		[InlineData(FB.FTOL, new object[] { -3f }, 0)]
		[InlineData(FB.FTOL, new object[] { 1e10f }, uint.MaxValue)]
		[InlineData(FB.LTOF, new object[] { 7 }, 7f)]
		// 8. Сдвиги и биты
		[InlineData(FB.LSHIFT, new object[] { 3, 2 }, 12)]
		[InlineData(FB.RSHIFT, new object[] { 12, 2 }, 3)]
		[InlineData(FB.EXTR, new object[] { 4, 2 }, 1)]
		[InlineData(FB.PUTB, new object[] { 1, 3, 1 }, 9)]
		[InlineData(FB.DECOD, new object[] { 5 }, 32)]
		[InlineData(FB.CODE, new object[] { 40 }, 5)]
		// 9. Сравнение и выбор
		[InlineData(FB.EQ, new object[] { 4, 4 }, 1)]
		[InlineData(FB.GT, new object[] { 5, 3 }, 1)]
		[InlineData(FB.GTFL, new object[] { 2.5f, 3f }, 0)]
		[InlineData(FB.SEL, new object[] { 0, 10, 20 }, 10)]
		[InlineData(FB.SEL, new object[] { 1, 10, 20 }, 20)]
		[InlineData(FB.SELINC, new object[] { 30, 20, 10, 1, 3 }, 20)]
		// 16. Маска периода: начало, конец, текущее время
		[InlineData(FB.PERMASK, new object[] { 20, 10, 15 }, 1)]
		[InlineData(FB.PERMASK, new object[] { 10, 20, 15 }, 0)]
		public void Block_LeavesResultOnTop(FB fb, object[] cells, object expected)
		{
			var program = new ProgramCode().Push(cells).Run(fb);
			// Vm.Bytes encodes a float expectation as float bytes and any other as a 32-bit
			// unsigned value, so 3.5f is compared bit for bit with a Real result.
			Assert.Equal(Vm.Bytes(expected), program.Stack.PopValue());
			Assert.Empty(program.Cells());
		}

		[Fact]
		public void SsloadAndLoadb_PushConstant()
		{
			var program = new ProgramCode().Run(FB.SSLOAD, new byte[] { 1, 2, 3, 4 }).Run(FB.LOADB, new byte[] { 5, 0, 0, 0 });
			// Cells lists from the top, so LOADB's 5 comes first; SSLOAD's bytes 1, 2, 3, 4 read
			// back through BitConverter on a little-endian machine as 0x04030201.
			Assert.Equal(new uint[] { 5, 0x04030201 }, program.Cells());
			Assert.Equal("C[5 0 0 0]", program.Stack.Peek()!.Description!());
		}

		[Fact]
		public void Selinc_IndexNotBelowCount_Throws()
		{
			// Index 2 with count 2 on top points one past the two values 10 and 20, so SELINC must
			// reject it.
			var exception = Assert.Throws<ArgumentException>(() => new ProgramCode().Push(10, 20, 2, 2).Run(FB.SELINC));
			Assert.Equal(Resources.IndexOutOfRange, exception.Message);
		}
	}
}
