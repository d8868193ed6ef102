namespace Owen.ProgrammableRelay
{
	/// <summary>
	/// Шаблон переменной: её тип значения
	/// </summary>
	public sealed class VariableTemplate
	{
		/// <summary>
		/// Тип значения переменной
		/// </summary>
		public VariableType ValueType { get; }

		public VariableTemplate(VariableType valueType) => ValueType = valueType;
	}

	/// <summary>
	/// Переменная ПР со значением, которое она имеет во время симуляции
	/// </summary>
	public class BaseVariable
	{
		/// <summary>
		/// Номер переменной (V{Id})
		/// </summary>
		public int Id { get; }
		/// <summary>
		/// Шаблон переменной
		/// </summary>
		public VariableTemplate Template { get; }
		/// <summary>
		/// Значение переменной во время симуляции
		/// </summary>
		public object ValueSimulator { get; private set; }
		/// <summary>
		/// Признак того, что значение задано извне (блоком WRFB)
		/// </summary>
		public bool IsSettingOutside { get; set; }

		/// <summary>
		/// Создаёт переменную, хранящую ноль своего типа
		/// </summary>
		public BaseVariable(int id, VariableType valueType)
		{
			Id = id;
			Template = new VariableTemplate(valueType);
			ValueSimulator = VariableValueConverter.Instance.ConvertTo(new byte[4], valueType);
		}

		/// <summary>
		/// Записывает значение, декодируя его из байтов по типу переменной
		/// </summary>
		public void SetSimulationValue(byte[] value) =>
			ValueSimulator = VariableValueConverter.Instance.ConvertTo(value, Template.ValueType);

		/// <summary>
		/// Записывает значение как есть
		/// </summary>
		public void SetSimulationValue<T>(T value) => ValueSimulator = value!;
	}
}
