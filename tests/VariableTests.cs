/*
 * Moves values between variables and the stack: scalars and arrays through LOAD and STORE, array
 * elements through an index on the stack, instance variables from outside, and a conditional save
 * with a tolerance.
 */
using Owen.ProgrammableRelay;
using Simulator.Properties;
using System;
using Xunit;

namespace Simulator.Tests
{
	/// <summary>
	/// Задачи 1, 2, 17, 18: переменные, элементы массивов, переменные ФБ извне, условное сохранение
	/// </summary>
	public class VariableTests
	{
		[Fact]
		public void LoadAndStore_ScalarAndArrayVariables()
		{
			var minuend = Vm.Variable(1, VariableType.Int, 7u);
			var subtrahend = Vm.Variable(2, VariableType.Int, 5u);
			var difference = new BaseVariable(3, VariableType.Int);
			// SUB takes the lower cell minus the top one, so 7 - 5 = 2 is stored.
			new ProgramCode().Run(FB.LOAD, minuend).Run(FB.LOAD, subtrahend).Run(FB.SUB).Run(FB.STORE, difference);
			Assert.Equal(2u, difference.ValueSimulator);

			var source = Vm.IntArray(10, 4, 5, 6);
			var target = Vm.IntArray(20, 0, 0, 0);
			var program = new ProgramCode().Run(FB.LOAD, source);
			// LOAD of an array pushes one cell per element and leaves element 0 on top.
			Assert.Equal(new uint[] { 4, 5, 6 }, program.Cells());
			program.Run(FB.STORE, target);
			Assert.Empty(program.Cells());
			// STORE pops all three cells and updates both the element variables and the array's
			// own value.
			Assert.Equal(new object[] { 4u, 5u, 6u }, ((VariableValueAsArray)target.ValueSimulator).Value);
			Assert.Equal(6u, target.Elements[2].ValueSimulator);
		}

		[Fact]
		public void Load_WrongArgumentCount_Throws()
		{
			var exception = Assert.Throws<ArgumentException>(() => new ProgramCode().Run(FB.LOAD));
			Assert.Equal(Resources.InvalidArgumentCount, exception.Message);
		}

		[Fact]
		public void RLoadAndRSave_ElementByIndexFromStack()
		{
			var array = Vm.IntArray(1, 4, 5, 6);
			var program = new ProgramCode().Push(1).Run(FB.RLOAD, array);
			Assert.Equal(5u, program.PopUInt());
			// RSAVE takes the index 2 from the lower cell and the value 9 from the top, then
			// updates element 2 and the array value.
			program.Push(2, 9).Run(FB.RSAVE, array);
			Assert.Equal(9u, array.Elements[2].ValueSimulator);
			Assert.Equal(new object[] { 4u, 5u, 9u }, ((VariableValueAsArray)array.ValueSimulator).Value);
		}

		[Fact]
		public void WrfbThenRefb_And_LoadextThenSaveext()
		{
			var instance = new FunctionalBlockInstance(new BaseVariable(0, VariableType.Int), new BaseVariable(1, VariableType.Real));
			var program = new ProgramCode().Push(2.5f).Run(FB.WRFB, instance, 1);
			// WRFB pops 2.5f into variable 1 of the instance and marks it as set from outside;
			// REFB then pushes it back.
			Assert.True(instance.GetVariables()[1].IsSettingOutside);
			Assert.Equal(2.5f, program.Run(FB.REFB, instance, 1).PopReal());

			var source = Vm.IntArray(1, 4, 5, 6);
			var target = Vm.IntArray(10, 0, 0, 0);
			program.Push(0x10).Run(FB.LOADEXT, 0, source).Push(0x10).Run(FB.SAVEEXT, target);
			Assert.Empty(program.Cells());
			Assert.Equal(new object[] { 4u, 5u, 6u }, ((VariableValueAsArray)target.ValueSimulator).Value);
			Assert.Equal(5u, target.Elements[1].ValueSimulator);
		}

		[Fact]
		public void Ssav_RealWithinToleranceIsNotWritten()
		{
			var variable = Vm.Variable(1, VariableType.Real, 1f);
			var program = new ProgramCode().Push(1.05f, 0, 0.1f).Run(FB.SSAV, variable);
			// 1.05f differs from 1f by 0.05, below the 0.1 on top, so the variable keeps 1f; 1.5f
			// differs by 0.5 and is written.
			Assert.Equal(1f, variable.ValueSimulator);
			program.Push(1.5f, 0, 0.1f).Run(FB.SSAV, variable);
			Assert.Equal(1.5f, variable.ValueSimulator);
			// Each SSAV call leaves one 0 cell behind.
			Assert.Equal(new uint[] { 0, 0 }, program.Cells());
		}
	}
}
