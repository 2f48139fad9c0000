/*
 * Static helpers for formatting money, dates, street cred and small numbers, plus a weighted
 * random pick.
 */
using System.Collections.Generic;
using System;
using System.Globalization;

public static class GameUtilities
{
	/// <summary>
	/// Strings for 0 through 199 are built once so that ShortNumberToString can hand them out
	/// without allocating.
	/// </summary>
	static readonly List<string> Numbers;
	static GameUtilities()
	{
		Numbers = new List<string>();
		for (int i = 0; i < 200; i++)
		{
			Numbers.Add(i.ToString());
		}
	}

	public static string FormatMoney(this int amount)
	{
        // N0 with the invariant culture groups thousands with commas and no decimals, so 1234567
        // becomes "$1,234,567".
        return String.Format(CultureInfo.InvariantCulture, "${0:N0}", amount);
    }

    public static string FormatMoneyWithoutSign(int amount)
    {
        return String.Format(CultureInfo.InvariantCulture, "{0:N0}", amount);
    }

    public static string DateToStringLong(DateTime date)
	{
		// The "m" pattern gives the current culture's month and day, followed by the weekday name.
		return date.ToString("m", CultureInfo.CurrentCulture) + ", " + date.ToString("dddd", CultureInfo.CurrentCulture);
	}

	public static string DateToStringShort(DateTime date)
	{
		return date.ToString("m", CultureInfo.CurrentCulture);
	}

	public static string FormatStreetCred(int cred)
	{
		string s = cred.ToString();
		// Only positive values get a plus sign: 5 becomes "+5", while 0 and -3 are unchanged.
		if (cred > 0)
			s = "+" + s;
		return s;
	}

	/// <summary>
	/// Returns an index with probability proportional to its weight. With weights 10, 30, 60 the
	/// sum is 100, and a roll of 25 first falls below the running sum at 40, so it returns 1. If
	/// all weights are zero, the roll is 0, nothing matches, and chances.Length is returned.
	/// </summary>
	public static int GetRandom(params int[] chances)
	{
		int sum = 0;
		foreach (var chance in chances)
			sum += chance;

		int rand = UnityEngine.Random.Range(0, sum);

		int sum2 = 0;
		for (int i = 0; i < chances.Length; i++)
		{
			int chance = chances[i];
			sum2 += chance;
			if (rand < sum2)
				return i;
		}

		return chances.Length;
	}

	public static string ShortNumberToString(int number)
	{
		if (Numbers.Count > number)
			return Numbers[number];

		return number.ToString();
	}
}
