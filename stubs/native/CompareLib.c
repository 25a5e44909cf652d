/*
 * Stand-in for CompareLib.dll (work in progress).
 */
int CompareLib_GetCompatibleCode(void)
{
	return 4;
}
