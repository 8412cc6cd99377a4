/*
 * Singleton list of three-letter suffixes, matched against a syllable plus the following vowel;
 * each read builds a fresh list.
 */
using System.Collections.Generic;

namespace Reader.Functional.Processors.Hyphenation
{
	public class Suffixes
	{
		private static Suffixes instance = new Suffixes();

		private Suffixes()
		{

		}

		public static Suffixes Instance { get { return instance; } }

		public List<string> List { get { return new List<string>(new string[] { "ски", "ска", "ско" }); } }
	}
}
