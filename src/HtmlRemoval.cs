/*
 * Extension method that drops each character from a '<' through the next '>', so "a<b>c" gives
 * "ac"; an unmatched '<' drops everything after it.
 */
using UnityEngine;

public static class HtmlRemoval
{
	public static string StripTags(this string source)
	{
		char[] array = new char[source.Length];
		int arrayIndex = 0;
		bool inside = false;

		for (int i = 0; i < source.Length; i++)
		{
			char let = source[i];
			if (let == '<')
			{
				inside = true;
				continue;
			}
			if (let == '>')
			{
				inside = false;
				continue;
			}
			if (!inside)
			{
				array[arrayIndex] = let;
				arrayIndex++;
			}
		}
		return new string(array, 0, arrayIndex);
	}
}
