using Owen.ProgrammableRelay;

namespace Simulator
{
	/// <summary>
	/// Размеры значений на ПР
	/// </summary>
	public static class Architecture
	{
		/// <summary>
		/// Возвращает размер значения типа в байтах
		/// </summary>
		public static int SizeOf(VariableType type) => type switch
		{
			VariableType.Real => sizeof(float),
			VariableType.Int => sizeof(uint),
			_ => sizeof(int),
		};
	}
}
