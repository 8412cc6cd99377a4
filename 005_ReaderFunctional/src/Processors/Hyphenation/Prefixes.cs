/*
 * Singleton list of lowercase Cyrillic prefixes checked at a word's start. Each read of List
 * builds a fresh list, and list order decides which prefix matches first.
 */
using System.Collections.Generic;

namespace Reader.Functional.Processors.Hyphenation
{
	public class Prefixes
	{
		private static Prefixes instance = new Prefixes();

		private Prefixes()
		{
		}

		public static Prefixes Instance { get { return instance; } }

		public List<string> List { get { return new List<string>(new string[] { "без", "бес", "рас", "при", "пре", "пред", "ис" }); } }
	}
}
