using Owen.ProgrammableRelay;
using System.Linq;
using Xunit;

namespace Simulator.Tests
{
	/// <summary>
	/// Задача 19: ПИД и ПИДРег через функции устройства
	/// </summary>
	public class PidTests
	{
		/// <summary>
		/// Переменные ПИД: Defaults, Actuator, Hold, Position, Max, Min, Kp, Ki, Kd, Error1, Error2, DT, ACT, далее - ПИДРег
		/// </summary>
		static FunctionalBlockInstance Instance(ProgramCode program, int count) =>
			program.Generator.Instances[program.AddInstance(VariableType.Real,
				new object[] { 0, 0, 0, 0, 100, 0, 2, 0.5f }.Concat(Enumerable.Repeat<object>(0, count - 8)).ToArray())];

		/// <summary>
		/// Один такт: разрешение, pv = 20, sp = 30 (на вершине)
		/// </summary>
		static float Cycle(ProgramCode program, FB fb, FunctionalBlockInstance instance, bool enable) =>
			program.Push(1, 20f, 30f).Run(fb, instance, enable, new byte[16], 0u).PopReal();

		[Fact]
		public void Pid_StepsTowardSetPointAndKeepsStateInVariables()
		{
			var program = new ProgramCode();
			var instance = Instance(program, 13);
			// The first-run flag is static and is cleared after the first cycle.
			Methods.SetFirstRun(true);
			var outputs = new float[3];
			for (var i = 0; i < outputs.Length; i++)
			{
				outputs[i] = Cycle(program, FB.ПИД, instance, true);
				Methods.SetFirstRun(false);
			}
			// The outputs rise by 5 each cycle. Position (variable 3) keeps the last output, and
			// Error1 (variable 9) keeps sp - pv = 30 - 20 = 10.
			Assert.Equal(new[] { 25f, 30f, 35f }, outputs);
			Assert.Equal(35f, instance.GetVariables()[3].ValueSimulator);
			Assert.Equal(10f, instance.GetVariables()[9].ValueSimulator);
		}

		[Fact]
		public void PidReg_OutputWithinAOMinAndAOMax()
		{
			var program = new ProgramCode();
			var instance = Instance(program, 33);
			instance.GetVariables()[15].SetSimulationValue(20f);
			Methods.SetFirstRun(true);
			// The output equals the value set in variable 15.
			Assert.Equal(20f, Cycle(program, FB.ПИДРег, instance, true));
		}

		[Fact]
		public void Pid_NotEnabled_PushesZero()
		{
			var program = new ProgramCode();
			// A disabled block pushes 0, consumes its three cells, and uses an instance with no
			// variables.
			Assert.Equal(0f, Cycle(program, FB.ПИД, new FunctionalBlockInstance(), false));
			Assert.Empty(program.Cells());
		}
	}
}
