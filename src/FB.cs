namespace Simulator
{
	/// <summary>
	/// Обозначения ФБ виртуальной машины ПР для симулятора
	/// </summary>
	public enum FB
	{
		LOAD, STORE, RLOAD, RSAVE, SSLOAD, LOADB,
		TOBIT, FIRST_BIT, FTOL, LTOF,
		AND2, NOT, OR2, XOR,
		ADD, ADDFL, SUB, SUBFL, MUL, MULFL, DIVI, DIVFL, MOD, POWFL,
		LSHIFT, RSHIFT, SWAP, DUP, DROP, EXTR, PUTB, DECOD, CODE, ABSFL,
		EQ, GT, GTFL, SEL,
		RS, SR, Dtrig, Rtrig, Ftrig,
		CTU, CTUDL, TP, BLINK, TOF, TON, PERMASK,
		WRFB, REFB, ПИД, ПИДРег,
		SELINC, SSAV, STS, CALL, URET, URETFB,
		LOADEXT, SAVEEXT, SGET, SPUT, MULTIPUSH, MULTIDROP,
	}

	/// <summary>
	/// Действие ФБ над стеком программы
	/// </summary>
	public delegate void FunctionalBlock(ProgramCode program, object[] args);
}
