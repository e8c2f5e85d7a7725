/*
 * Rolls a weighted D6, where 1 and 6 each come up 10 percent of the time and 2 to 5 each 20
 * percent, and reports every roll through D6Rolled. When NextD6Roll is set, it supplies the next
 * result once, clamped to 1 to 6, and is then cleared.
 */
using System;
using UnityEngine;

public static class Dice
{
	public static Func<int> NextD6Roll;

	public static event Action<int> D6Rolled;

	public static int D6()
	{
		int num = RollD6();
		if (D6Rolled != null)
		{
			D6Rolled(num);
		}
		return num;
	}

	private static int RollD6()
	{
		if (NextD6Roll != null)
		{
			int num = NextD6Roll();
			num = Mathf.Clamp(num, 1, 6);
			NextD6Roll = null;
			return num;
		}
		int num2 = UnityEngine.Random.Range(0, 100);
		if (num2 < 10)
		{
			return 1;
		}
		if (num2 < 30)
		{
			return 2;
		}
		if (num2 < 50)
		{
			return 3;
		}
		if (num2 < 70)
		{
			return 4;
		}
		if (num2 < 90)
		{
			return 5;
		}
		return 6;
	}
}
