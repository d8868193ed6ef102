/*
 * Замена DeviceInternalFunctions_x64.dll - встроенного кода ПИД устройства, которого здесь нет.
 * Это не алгоритм устройства: каждый вызов делает один шаг простого инкрементного ПИД
 * над переменными ФБ, переданными по указателям, и оставляет в них состояние регулятора
 * (Position, Error1, Error2).
 */

/* Индексы parameters[]: переменные ФБ в том порядке, в каком их передают Methods.Pid и Methods.PidReg */
enum { HOLD = 2, POSITION = 3, MAX, MIN, KP, KI, KD, ERROR1, ERROR2, AO_MIN = 14, AO_MAX };

#define F(i) (*(float *)parameters[i])

static float limit(float value, float min, float max)
{
	return value < min ? min : value > max ? max : value;
}

static float step(void **parameters, float pv, float sp, unsigned char enablePid, unsigned char firstRun)
{
	if (firstRun == 0)
		F(ERROR1) = F(ERROR2) = 0;
	if (enablePid == 0 || *(unsigned char *)parameters[HOLD] != 0)
		return F(POSITION);
	float e = sp - pv;
	F(POSITION) = limit(F(POSITION) + F(KP) * (e - F(ERROR1)) + F(KI) * e
		+ F(KD) * (e - 2 * F(ERROR1) + F(ERROR2)), F(MIN), F(MAX));
	F(ERROR2) = F(ERROR1);
	F(ERROR1) = e;
	return F(POSITION);
}

float SimulatePid(void *instanceMemory, void **parameters, float pv, float sp,
	unsigned char enablePid, unsigned char firstRun, unsigned int cTime)
{
	return step(parameters, pv, sp, enablePid, firstRun);
}

float SimulatePidReg(void *instanceMemory, void **parameters, float pv, float sp,
	unsigned char enablePid, unsigned char firstRun, unsigned int cTime)
{
	return limit(step(parameters, pv, sp, enablePid, firstRun), F(AO_MIN), F(AO_MAX));
}
