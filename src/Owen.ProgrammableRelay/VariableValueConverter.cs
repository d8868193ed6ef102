using System;

namespace Owen.ProgrammableRelay
{
	/// <summary>
	/// Преобразует значения переменных в байты ячейки стека и обратно:
	/// Bool - int 0 или 1, Int - uint, Real - float
	/// </summary>
	public sealed class VariableValueConverter
	{
		/// <summary>
		/// Единственный экземпляр
		/// </summary>
		public static VariableValueConverter Instance { get; } = new();

		/// <summary>
		/// Возвращает байты значения заданного типа
		/// </summary>
		public byte[] ConvertFrom(object value, VariableType type) => type switch
		{
			VariableType.Real => BitConverter.GetBytes(Convert.ToSingle(value)),
			VariableType.Int => BitConverter.GetBytes(Convert.ToUInt32(value)),
			_ => BitConverter.GetBytes(Convert.ToInt32(value)),
		};

		/// <summary>
		/// Возвращает значение заданного типа, декодированное из байтов или приведённое из другого значения
		/// </summary>
		public object ConvertTo(object value, VariableType type)
		{
			if (value is not byte[] bytes)
				return ConvertTo(ConvertFrom(value, type), type);
			return type switch
			{
				VariableType.Real => (object)BitConverter.ToSingle(bytes, 0),
				VariableType.Int => (object)BitConverter.ToUInt32(bytes, 0),
				_ => (object)(BitConverter.ToInt32(bytes, 0) & 1),
			};
		}
	}
}
