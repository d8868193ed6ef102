/*
 * Checks stack-rearranging and call blocks on small integer stacks, reading each result with Cells
 * from the top down.
 */
using System;
using Xunit;

namespace Simulator.Tests
{
	/// <summary>
	/// Задачи 10 и 11: операции над стеком и вызовы
	/// </summary>
	public class StackTests
	{
		[Fact]
		public void StackBlocks_MoveCopyAndDropCells()
		{
			var program = new ProgramCode().Push(1, 2, 3, 4);
			Assert.Equal(new uint[] { 3, 4, 2, 1 }, program.Run(FB.SWAP).Cells());
			// STS 2, 0, 1 copies cells 0 and 1 over cells 2 and 3; SGET 1 then pushes a copy of
			// cell 1.
			Assert.Equal(new uint[] { 3, 4, 3, 4 }, program.Run(FB.STS, 2, 0, 1).Cells());
			Assert.Equal(new uint[] { 4, 3, 4, 3, 4 }, program.Run(FB.SGET, 1).Cells());
			Assert.Equal(new uint[] { 3, 4, 3, 4 }, program.Run(FB.DROP).Cells());
			Assert.Equal(new uint[] { 0, 0, 3, 4, 3, 4 }, program.Run(FB.MULTIPUSH, 2).Cells());
			Assert.Equal(new uint[] { 4, 3, 4 }, program.Run(FB.MULTIDROP, 3).Cells());
			// SPUT 0 pops the 9 and writes it into cell 0 of the remaining 4, 4, 3, 4, replacing
			// the duplicate.
			program.Run(FB.DUP).Push(9).Run(FB.SPUT, 0);
			Assert.Equal(new uint[] { 9, 4, 3, 4 }, program.Cells());
		}

		[Fact]
		public void CallAndReturns_ShiftStackByTwoCells()
		{
			var program = new ProgramCode().Push(5).Run(FB.CALL);
			Assert.Equal(new uint[] { 0, 0, 5 }, program.Cells());
			Assert.Equal(new uint[] { 5 }, program.Run(FB.URET).Cells());
			Assert.Equal(new uint[] { 5 }, program.Run(FB.CALL).Run(FB.URETFB).Cells());
			Assert.Throws<InvalidOperationException>(() => program.Run(FB.CALL, 1));
		}
	}
}
