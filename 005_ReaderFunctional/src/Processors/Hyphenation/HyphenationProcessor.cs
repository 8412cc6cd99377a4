/*
 * Splits Cyrillic words into syllables using simple letter-class rules, and uses those syllables
 * to hyphenate text that is too wide. SplitInSyllables scans the letters and closes a syllable
 * each time a second vowel appears. DispatchConsonants then uses the Prefixes, Suffixes and
 * Unsplittables lists to decide which consonants move to the next syllable. Hyphenate measures
 * growing syllable tails on a text block to find where to break, and SplitInHyphens merges
 * one-letter syllables into the next one.
 */
using System.Collections.Generic;
using System.Linq;
using Reader.Shared.Objects;

namespace Reader.Functional.Processors.Hyphenation
{
	public class HyphenationProcessor
	{
		public string[] Hyphenate(FrameworkElementXaml contentBlock, double excessiveWidth)
		{
			string content = contentBlock.Value;
			string[] words = this.SplitInSyllables(content);
			string startText = "";
			string hyphenatedText = words.Length > 1 ? "" : content;
			int breakingPoint = 0;
			if (words.Length > 1)
			{
				// Syllables are prepended from the end until the measured width of the tail
				// reaches excessiveWidth; the block's Value is overwritten at each step and ends
				// up holding the tail.
				for (int i = words.Length - 1; i > -1; i--)
				{
					breakingPoint = i;
					hyphenatedText = words[i] + hyphenatedText;

					contentBlock.Value = hyphenatedText;
					contentBlock.ResetComputedSize();

					if (contentBlock.GetComputedSize().Width >= excessiveWidth)
					{
						break;
					}
				}
			}

			// The syllables before the break form the head; with breakingPoint 0 the head is empty
			// and all the text stays in the tail.
			for (int i = 0; i < breakingPoint; i++)
			{
				startText += words[i];
			}

			// Returns head and tail; a non-blank head gets a trailing '-' unless it already ends
			// with one.
			return new[]
			{
				startText.Trim().Length > 0 ? (!startText.EndsWith("-") ? startText + "-" : startText) : "",
				hyphenatedText
			};
		}

		public string[] SplitInHyphens(string word)
		{
			string[] syllables = this.SplitInSyllables(word);

			if (syllables.Length == 1)
			{
				return new string[] { word };
			}

			List<string> hyphens = new List<string>();
			string startHyphen = "";
			foreach (string syllable in syllables)
			{
				// Periods, commas, question marks, exclamation marks and hyphens are ignored when
				// judging length, so 'а,' counts as one letter.
				string aClearSyllable = RemoveSymbols(syllable);
				// Syllables of at most one letter are held back and prepended to the next longer
				// syllable.
				if (aClearSyllable.Length > 1)
				{
					hyphens.Add(startHyphen + syllable);
					startHyphen = "";
				}
				else
				{
					startHyphen += syllable;
				}
			}

			// A short syllable at the end joins the part before it.
			if (startHyphen.Length > 0)
			{
				if (hyphens.Count > 0)
					hyphens[hyphens.Count - 1] += startHyphen;
				else
					hyphens.Add(startHyphen);
			}

			return hyphens.ToArray();
		}

		private string RemoveSymbols(string syllable)
		{
			return syllable.Replace(".", "").Replace(",", "").Replace("?", "").Replace("!", "").Replace("-", "");
		}

		public string[] SplitInSyllables(string word)
		{
			char[] letters = word.ToCharArray();

			List<string> syllables = new List<string>();
			int vowelsCount = 0;
			int consonantsCount = 0;

			string syllable = "";
			foreach (char letter in letters)
			{
				// Only the exact lowercase letters in Vowels count as vowels, and consonants are
				// counted only after the first vowel, so leading consonants stay in the first
				// syllable.
				if (this.IsVowel(letter))
				{
					vowelsCount++;
				}
				else if (vowelsCount > 0)
				{
					consonantsCount++;
				}

				// A second vowel closes the current syllable, and the consonants moved by
				// DispatchConsonants plus this vowel start the next one: 'мама' closes 'мам' at
				// the second 'а', gives 'ма' and moves 'м', and ends as 'ма', 'ма'.
				if (vowelsCount > 1)
				{
					DispatchedSyllable dispatchedSyllable = DispatchConsonants(syllable, consonantsCount, syllables.Count, letter.ToString());

					syllables.Add(dispatchedSyllable.RemainingSyllable);
					syllable = dispatchedSyllable.LastConsonant + letter;
					vowelsCount = 1;
					consonantsCount = 0;
				}
				else
				{
					syllable += letter;
				}
			}
			// The last open syllable is always added, so an empty word or one without vowels
			// yields a single syllable.
			syllables.Add(syllable);

			return syllables.ToArray();
		}

		private DispatchedSyllable DispatchConsonants(string syllable, int consonantsCount, int sillablesCount, string nextVowel)
		{
			string lastConsonant = "";

			// With no consonants between the vowels the syllable stays whole, and the next
			// syllable starts with the vowel alone.
			if (consonantsCount > 0)
			{
				lastConsonant = syllable[syllable.Length - 1].ToString();
				int consonantsCountAfterPrefix = this.ConsonantsCountAfterPrefix(syllable);
				int lettersCountInSuffix = this.AreSuffix(syllable, nextVowel);

				// A final letter from Unsplittables stays in the current syllable, and nothing
				// moves.
				if (Unsplittables.Instance.List.Contains(lastConsonant.ToLower()))
				{
					lastConsonant = "";
				}
				else if (sillablesCount == 0 && Prefixes.Instance.List.Contains(syllable.ToLower()) && !Unsplittables.Instance.List.Contains(nextVowel.ToLower()))
				{
					// In the first syllable, text equal to a listed prefix keeps all its letters,
					// unless the next vowel is in Unsplittables.
					lastConsonant = "";
				}
				else if (sillablesCount == 0 && consonantsCountAfterPrefix > 0)
				{
					// A first syllable that starts with a prefix hands the letters after that
					// prefix to the next syllable.
					lastConsonant = syllable.Substring(syllable.Length - consonantsCountAfterPrefix);
					syllable = syllable.Remove(syllable.Length - consonantsCountAfterPrefix, consonantsCountAfterPrefix);
				}
				else if (lettersCountInSuffix > 0)
				{
					// When a listed suffix ends with the next vowel, its letters before that vowel
					// move to the next syllable; for a three-letter suffix, two letters move.
					lastConsonant = syllable.Substring(syllable.Length - lettersCountInSuffix);
					syllable = syllable.Remove(syllable.Length - lettersCountInSuffix, lettersCountInSuffix);
				}
				else
				{
					// By default only the last consonant moves to the next syllable.
					syllable = syllable.Remove(syllable.Length - 1, 1);
				}
			}

			return new DispatchedSyllable
			{
				LastConsonant = lastConsonant,
				RemainingSyllable = syllable
			};
		}

		private int ConsonantsCountAfterPrefix(string syllable)
		{
			IEnumerable<string> result = Prefixes.Instance.List.Where(prefix => syllable.ToLower().StartsWith(prefix));
			if (result.Count() > 0)
			{
				// Matching uses the lowercased syllable, and the first prefix in list order wins,
				// so 'пре' is tried before 'пред'.
				return syllable.ToLower().Replace(result.ElementAt(0), "").Length;
			}

			return 0;
		}

		private int AreSuffix(string syllable, string nextVowel)
		{
			IEnumerable<string> result = Suffixes.Instance.List.Where(suffix => (syllable.ToLower() + nextVowel.ToLower()).EndsWith(suffix));
			if (result.Count() > 0)
			{
				// The matched length minus one, since the suffix's last letter is the next vowel
				// itself.
				return result.ElementAt(0).Length - 1;
			}

			return 0;
		}

		private bool IsVowel(char letter)
		{
			if (Vowels.Instance.List.Contains(letter.ToString()))
			{
				return true;
			}

			return false;
		}

		private class DispatchedSyllable
		{
			public string LastConsonant { get; set; }
			public string RemainingSyllable { get; set; }
		}
	}
}
