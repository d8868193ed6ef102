namespace Owen.ProgrammableRelay
{
	/// <summary>
	/// Тип значения переменной ПР
	/// </summary>
	public enum VariableType
	{
		Bool,
		Int,
		Real,
	}
}
