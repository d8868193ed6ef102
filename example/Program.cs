using Owen.ProgrammableRelay;
using Simulator;
using System;
using System.Linq;

// Пример: вызывающий код строит программу, заполняет экземпляры ФБ и переменные
// и выполняет каждую инструкцию такта через Methods.Blocks.
// Цепь 1: LOAD вход, TON (экземпляр 0 в генераторе), STORE выход.
// Цепь 2: LOADB 1 (разрешение), LOAD pv, LOAD sp, ПИД, STORE pv - ПИД ведёт pv к уставке.

var input = new BaseVariable(1, VariableType.Bool);
input.SetSimulationValue(new byte[] { 1, 0, 0, 0 });
var output = new BaseVariable(2, VariableType.Bool);
var pv = new BaseVariable(3, VariableType.Real);
var sp = new BaseVariable(4, VariableType.Real);
sp.SetSimulationValue(50f);

var program = new ProgramCode();
// TON: время (тики), прежний вход, время запуска
var ton = new FunctionalBlockInstance(
	new BaseVariable(10, VariableType.Int), new BaseVariable(11, VariableType.Bool), new BaseVariable(12, VariableType.Int));
ton.GetVariables()[0].SetSimulationValue(300u);
program.Generator.Instances.Add(ton);
var elapsed = new CallbackValue<uint>();
Action<uint> onStarted = time => Console.WriteLine($"TON запущен на {time} тиков");
// ПИД: Defaults, Actuator, Hold, Position, Max, Min, Kp, Ki, Kd, Error1, Error2, DT, ACT
var pid = new FunctionalBlockInstance(
	Enumerable.Range(20, 13).Select(id => new BaseVariable(id, VariableType.Real)).ToArray());
pid.GetVariables()[4].SetSimulationValue(100f);
pid.GetVariables()[6].SetSimulationValue(0.1f);
pid.GetVariables()[7].SetSimulationValue(0.5f);
var pidMemory = new byte[16];

void Run(FB block, params object[] args) => Methods.Blocks[block](program, args);

Methods.SetFirstRun(true);
for (var cycle = 1; cycle <= 6; cycle++)
{
	var ticks = (uint)cycle * 100;
	Run(FB.LOAD, input);
	Run(FB.TON, 0, ticks, elapsed, onStarted);
	Run(FB.STORE, output);
	Run(FB.LOADB, new byte[] { 1, 0, 0, 0 });
	Run(FB.LOAD, pv);
	Run(FB.LOAD, sp);
	Run(FB.ПИД, pid, true, pidMemory, ticks);
	Run(FB.STORE, pv);
	Methods.SetFirstRun(false);
	Console.WriteLine($"Такт {cycle}: TON = {output.ValueSimulator} (прошло {elapsed.Argument} из 300 тиков), " +
		$"ПИД: pv = {pv.ValueSimulator:0.##} (уставка {sp.ValueSimulator})");
}
