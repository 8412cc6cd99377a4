/*
 * Singleton list of letters that stay in the current syllable when they end it; they are also
 * checked against the following vowel, and each read returns a fresh list.
 */
using System.Collections.Generic;

namespace Reader.Functional.Processors.Hyphenation
{
	public class Unsplittables
	{
		private static Unsplittables instance = new Unsplittables();

		private Unsplittables()
		{

		}

		public static Unsplittables Instance { get { return instance; } }

		public List<string> List { get { return new List<string>(new string[] { "й", "ы", "ъ", "ь" }); } }
	}
}
