/*
 * Singleton list of lowercase Cyrillic vowels used to find syllable boundaries; matching is by
 * exact string, so uppercase letters do not count.
 */
using System.Collections.Generic;

namespace Reader.Functional.Processors.Hyphenation
{
	public class Vowels
	{
		private static Vowels instance = new Vowels();

		private Vowels()
		{
		}

		public static Vowels Instance { get { return instance; } }

		public List<string> List { get { return new List<string>(new string[] { "а", "е", "ё", "и", "о", "у", "ы", "э", "ю", "я" }); } }
	}
}
