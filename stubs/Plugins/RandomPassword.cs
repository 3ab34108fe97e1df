// Stand-in for the RandomPassword helper: a random string of letters and digits.
using System;

public static class RandomPassword
{
	static readonly Random m_Random = new Random();

	public static string Generate(int minLength, int maxLength)
	{
		const string chars = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		char[] text = new char[m_Random.Next(minLength, maxLength + 1)];
		for (int i = 0; i < text.Length; i++)
			text[i] = chars[m_Random.Next(chars.Length)];
		return new string(text);
	}
}
