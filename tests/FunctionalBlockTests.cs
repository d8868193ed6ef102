/*
 * Drives stateful blocks cycle by cycle on one ProgramCode, registering each block's state
 * variables with AddInstance and passing the returned index as the block argument. Repeated calls
 * on the same index show that state survives between cycles, and timer cases feed rising tick
 * counts along with callbacks that report elapsed time and each started interval.
 */
using Owen.ProgrammableRelay;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Simulator.Tests
{
	/// <summary>
	/// Задачи 12-15: ФБ, хранящие состояние в переменных своего экземпляра
	/// </summary>
	public class FunctionalBlockTests
	{
		[Fact]
		public void RsSrDtrig_KeepStateInInstance()
		{
			var program = new ProgramCode();
			var rs = program.AddInstance(VariableType.Bool, 0, 0);
			var sr = program.AddInstance(VariableType.Bool, 0, 0);
			var dtrig = program.AddInstance(VariableType.Bool, 0, 0);
			// Сброс под вершиной, установка на вершине
			Assert.Equal(1u, program.Push(0, 1).Run(FB.RS, rs).PopUInt());
			// Both inputs 0 keep the 1 stored by the previous call; on 1, 1 RS gives 0 while SR
			// below gives 1.
			Assert.Equal(1u, program.Push(0, 0).Run(FB.RS, rs).PopUInt());
			Assert.Equal(0u, program.Push(1, 1).Run(FB.RS, rs).PopUInt());
			// Установка под вершиной, сброс на вершине
			Assert.Equal(1u, program.Push(1, 1).Run(FB.SR, sr).PopUInt());
			Assert.Equal(1u, program.Push(0, 0).Run(FB.SR, sr).PopUInt());
			// Установка, D, такт, сброс (на вершине)
			Assert.Equal(1u, program.Push(0, 1, 1, 0).Run(FB.Dtrig, dtrig).PopUInt());
			// The clock is still 1 and D is now 0, yet the output stays 1; the reset on top then
			// clears it and the set input alone restores it.
			Assert.Equal(1u, program.Push(0, 0, 1, 0).Run(FB.Dtrig, dtrig).PopUInt());
			Assert.Equal(0u, program.Push(0, 0, 1, 1).Run(FB.Dtrig, dtrig).PopUInt());
			Assert.Equal(1u, program.Push(1, 0, 0, 0).Run(FB.Dtrig, dtrig).PopUInt());
		}

		[Fact]
		public void RtrigAndFtrig_GiveOneOnTheirEdge()
		{
			var program = new ProgramCode();
			var rtrig = program.AddInstance(VariableType.Bool, 0);
			var ftrig = program.AddInstance(VariableType.Bool, 0);
			var inputs = new[] { 0, 1, 1, 0, 0 };
			// For inputs 0, 1, 1, 0, 0 Rtrig gives 1 only in the cycle where input goes from 0 to
			// 1, Ftrig only where it goes from 1 to 0.
			Assert.Equal(new uint[] { 0, 1, 0, 0, 0 }, inputs.Select(input => program.Cycle(FB.Rtrig, input, rtrig)));
			Assert.Equal(new uint[] { 0, 0, 0, 1, 0 }, inputs.Select(input => program.Cycle(FB.Ftrig, input, ftrig)));
		}

		[Fact]
		public void CtuAndCtudl_Count()
		{
			var program = new ProgramCode();
			var ctu = program.AddInstance(VariableType.Int, 2, 0, 0);
			// Input held at 1 in the second cycle adds nothing, so the output first shows 1 in the
			// fourth cycle, after the second 0-to-1 change.
			Assert.Equal(new uint[] { 0, 0, 0, 1 }, new[] { 1, 1, 0, 1 }.Select(input => program.Cycle(FB.CTU, input, ctu)));
			var ctudl = program.AddInstance(VariableType.Int, 0, 0, 0, 5);
			// Вверх, вниз, загрузка (на вершине)
			Assert.Equal(5u, program.Push(0, 0, 1).Run(FB.CTUDL, ctudl).PopUInt());
			Assert.Equal(6u, program.Push(1, 0, 0).Run(FB.CTUDL, ctudl).PopUInt());
			// Holding the up input for another call keeps 6; only a new up input would count
			// again.
			Assert.Equal(6u, program.Push(1, 0, 0).Run(FB.CTUDL, ctudl).PopUInt());
			Assert.Equal(5u, program.Push(0, 1, 0).Run(FB.CTUDL, ctudl).PopUInt());
		}

		[Fact]
		public void Ton_TurnsOnOnceItsTimeHasPassed()
		{
			var program = new ProgramCode();
			var ton = program.AddInstance(VariableType.Int, 100, 0, 0);
			var elapsed = new CallbackValue<uint>();
			var started = new List<uint>();
			uint Cycle(int input, uint ticks) => program.Cycle(FB.TON, input, ton, ticks, elapsed, (Action<uint>)started.Add);
			Assert.Equal(0u, Cycle(1, 1000));
			// Input rose at 1000, so at 1050 only 50 of the 100 ticks have passed and the output
			// is still 0; it turns on at 1100.
			Assert.Equal(0u, Cycle(1, 1050));
			Assert.Equal(50u, elapsed.Argument);
			Assert.Equal(1u, Cycle(1, 1100));
			Assert.Equal(100u, elapsed.Argument);
			Assert.Equal(1u, Cycle(1, 5000));
			Assert.Equal(0u, Cycle(0, 5100));
			// The start callback runs once, with the full time 100, across all five cycles.
			Assert.Equal(new uint[] { 100 }, started);
		}

		[Fact]
		public void Tof_StaysOnForItsTimeAfterInputFalls()
		{
			var program = new ProgramCode();
			var tof = program.AddInstance(VariableType.Int, 100, 0, 0);
			var elapsed = new CallbackValue<uint>();
			var started = new List<uint>();
			uint Cycle(int input, uint ticks) => program.Cycle(FB.TOF, input, tof, ticks, elapsed, (Action<uint>)started.Add);
			// The first-run flag is set through a static method rather than on this program, so it
			// is switched off again before the next cycle.
			Methods.SetFirstRun(true);
			Assert.Equal(0u, Cycle(0, 50));
			Methods.SetFirstRun(false);
			Assert.Equal(1u, Cycle(1, 60));
			Assert.Equal(1u, Cycle(0, 70));
			Assert.Equal(1u, Cycle(0, 120));
			// The input fell at 70, so at 120 50 of the 100 ticks have passed and the output
			// holds; at 170 the time is up.
			Assert.Equal(50u, elapsed.Argument);
			Assert.Equal(0u, Cycle(0, 170));
			Assert.Equal(new uint[] { 100 }, started);
		}

		[Fact]
		public void Tp_GivesPulseOfItsTime()
		{
			var program = new ProgramCode();
			var tp = program.AddInstance(VariableType.Int, 100, 0, 0, 0);
			var elapsed = new CallbackValue<uint>();
			var started = new List<uint>();
			uint Cycle(int input, uint ticks) => program.Cycle(FB.TP, input, tp, ticks, elapsed, (Action<uint>)started.Add);
			Assert.Equal(1u, Cycle(1, 1000));
			// The pulse outlasts the input: the output is still 1 at 1050 and ends at 1100, 100
			// ticks after the rise.
			Assert.Equal(1u, Cycle(0, 1050));
			Assert.Equal(50u, elapsed.Argument);
			Assert.Equal(0u, Cycle(0, 1100));
			Assert.Equal(0u, Cycle(0, 1200));
			Assert.Equal(new uint[] { 100 }, started);
		}

		[Fact]
		public void Blink_AlternatesWhileInputIsOn()
		{
			var program = new ProgramCode();
			var blink = program.AddInstance(VariableType.Int, 100, 200, 0, 0);
			var first = new CallbackValue<uint>();
			var second = new CallbackValue<uint>();
			var started = new List<uint>();
			uint Cycle(int input, uint ticks) => program.Cycle(FB.BLINK, input, blink, ticks, first, second, (Action<uint>)started.Add);
			Assert.Equal(0u, Cycle(1, 1000));
			// Output is 0 for the first 100 ticks (1000 to 1100), then 1 for 200 ticks until 1300,
			// with 50 of them passed at 1150.
			Assert.Equal(1u, Cycle(1, 1100));
			Assert.Equal(1u, Cycle(1, 1150));
			Assert.Equal(50u, second.Argument);
			Assert.Equal(0u, Cycle(1, 1300));
			Assert.Equal(0u, Cycle(0, 1400));
			Assert.Equal(0u, first.Argument);
			Assert.Equal(new uint[] { 100, 100, 200 }, started);
		}
	}
}
