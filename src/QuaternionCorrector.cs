public static class QuaternionCorrector
{
	public static void Reset()
	{
	}
}
