using Callisto.Controls;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;
using Reader.Functional.Processors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Data.Html;
namespace Nornelin.Search
{
    /// <summary>
    /// Searches book content for a text
    /// </summary>
    public class SeekManager
    {
        /// <summary>
        /// Event raised when results are found
        /// </summary>
        public event EventHandler<SeekArgs> ResultsFound;

        /// <summary>
        /// Handlers run on the thread-pool thread used by Find, not on the UI thread.
        /// </summary>
        private void OnResultsFound(object sender, SeekArgs e)
        {
            if (ResultsFound != null)
                ResultsFound(sender, e);
        }

        /// <summary>
        /// Document content for the current file
        /// </summary>
        private PartialContentItemCollection Content { get; set; }

        /// <summary>
        /// Starts searching for results
        /// </summary>
        /// <param name="text">Text to be found</param>
        /// <param name="content">Book content</param>
        public async void Find(string text, PartialContentItemCollection content)
        {
            Content = content;
            // The scan runs off the calling thread; Find returns at the first await, and results
            // arrive only through ResultsFound.
            await Task.Run(() => 
            {
                StartFindingList(text);
            });
        }

        /// <summary>
        /// Trims found result to certain length
        /// </summary>
        /// <param name="textToTrim">Text that needs to be trimmed</param>
        /// <param name="foundTextStartIndex">First occurence of the text which needs to be searched</param>
        /// <param name="textToSelect">The text that needs to be found</param>
        /// <returns>Trimmed result containing total text and selectable text</returns>
        private SearchResult TrimResult(string textToTrim, int foundTextStartIndex, string textToSelect)
        {
            //The already found text in the text that needs to be trimmed is located at the center of the text
            //Starting characters for selection (i.e. 50 characters before selectable text)
            int startingCharacters = 50;

            //End characters for selection (i.e. 50 characters after last occurence of selectable text)
            int endCharacters = 50;

            //Trimming whole content 
            int startIndex = (foundTextStartIndex - startingCharacters) < 0 ? 0 : foundTextStartIndex - startingCharacters;
            // Both bounds are clamped to the text. For example, a match of length 5 at index 120
            // gives startIndex 70 and endIndex 175, a snippet of 105 characters.
            int endIndex = ((foundTextStartIndex + textToSelect.Length) + endCharacters) > (textToTrim.Length - 1) ? textToTrim.Length - 1 : (foundTextStartIndex + textToSelect.Length) + endCharacters;

            //After trimming the text will be (50 characters before chosen text) + chosen text + (50 characters after last occurence of chosen text)
            textToTrim = textToTrim.Substring(startIndex, endIndex - startIndex);

            //Last index 
            string[] words = textToTrim.Split(' ');
            // The last word is dropped only when it begins past the match plus the trailing
            // context, because it may have been cut mid-word.
            if (endCharacters + textToSelect.Length < textToTrim.LastIndexOf(words[words.Length - 1])) 
            {
                textToTrim = textToTrim.Remove(textToTrim.LastIndexOf(words[words.Length - 1]));
            }

            //First index
            if (startIndex > 0 && words[0].Length + 1 < endCharacters)
            {
                // The first word and its following space are removed when shorter than the leading
                // context, because it may have been cut mid-word.
                textToTrim = textToTrim.Remove(0, words[0].Length + 1);
            }

            return new SearchResult { SelectedText = textToSelect, Text = textToTrim };
           
        }

        /// <summary>
        /// Builds a valid result content data and calculates the first occurence of the chosen text to be searched
        /// </summary>
        /// <param name="currentIndex">Current iterator's index of content</param>
        /// <param name="results">Book content</param>
        /// <param name="textToSelect">Text that needs to be trimmed</param>
        /// <returns>Returns the trimmed search result</returns>
        private SearchResult BuildResult(int currentIndex, PartialContentItemCollection results, string textToSelect)
        {
            // Surrounding items are joined with single spaces to form the context text.
            StringBuilder sbr = new StringBuilder();

            //Iterate 
            int startIndex = currentIndex - 10 >= 0 ? currentIndex - 10 : 0;
            // The window covers up to 10 items on each side of the hit, with both ends inclusive
            // and clamped to the collection, so at most 21 items are joined.
            int endIndex = currentIndex + 10 < results.Count ? currentIndex + 10 : results.Count - 1;
            for (int counter = startIndex; counter <= endIndex; counter++)
            {
                // Items whose content cannot be read as a string are skipped, so the window keeps
                // only readable text.
                try
                {
                    sbr.Append(results[counter].GetContent<string>().Trim());
                    sbr.Append(" ");
                }
                catch { }
            }

            //Due to incorrect formatting issues and/or lack of paragraphs, the text that needs to be trimmed
            //might not be at the center of the text
            //Calculate the first occurence of the selectable text
            string textToTrim = sbr.ToString();
            // This comparison ignores case, as the item search does.
            int foundTextStartIndex = textToTrim.IndexOf(textToSelect, StringComparison.OrdinalIgnoreCase);
            if (foundTextStartIndex == -1)
            {
                // When the phrase spans items differently than it appears in the joined text,
                // trimming starts from the beginning of the text.
                foundTextStartIndex = 0;
            }

            return TrimResult(textToTrim, foundTextStartIndex, textToSelect);
        }

        /// <summary>
        /// Finds all results for provided text
        /// </summary>
        /// <param name="parameter">Text to be found</param>
        private void StartFindingList(object parameter)
        {
            string text = (string)parameter;
            SeekArgs result = new SeekArgs { SearchResults = new Dictionary<int, SearchResult>() };

            //Splitting the string so search can be made per word
            string[] charactersToEscape = text.Split(new string[] { " " }, StringSplitOptions.None);
            for (int i = 0; i < Content.Count; i++)
            {
                try
                {
                    // The first word must begin a text item. Each following word must begin the
                    // next consecutive item.
                    if (Content[i].ItemType == ContentType.Text && Content[i].GetContent<string>().Trim().StartsWith(charactersToEscape[0], StringComparison.OrdinalIgnoreCase))
                    {
                        //If parameter text has more than one word
                        bool isComplex = true;
                        int incrementalPtr = 1;
                        for (int counter = 1; counter < charactersToEscape.Length; counter++)
                        {
                            // When the content ends before every word is checked, the remaining
                            // words are not compared and the hit is still kept.
                            if (incrementalPtr + i < Content.Count)
                            {
                                if (!Content[incrementalPtr + i].GetContent<string>().Trim().StartsWith(charactersToEscape[counter], StringComparison.OrdinalIgnoreCase))
                                {
                                    isComplex = false;
                                    break;
                                }
                                else
                                {
                                    incrementalPtr++;
                                    continue;
                                }
                            }
                        }
                        // Results are keyed by the index of the item where the phrase starts, so
                        // each start is reported once.
                        if (isComplex && !result.SearchResults.ContainsKey(i))
                            result.SearchResults.Add(i, BuildResult(i, Content, text));
                    }
                }
                catch
                {
                }
            }

            //Results have been found, raise event
            OnResultsFound(this, result);
        }
    }
}
