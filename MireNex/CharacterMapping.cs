using System;
using System.Collections.Generic;
using System.Linq;

namespace MireNex {
    /// <summary>
    /// Maps chars and converts strings that contains chars represented as [&#code,]
    /// </summary>
    public class CharacterMapping {
        /// <summary>
        /// Maps HTML character references such as "&amp;amp;" to the single char they stand for.
        /// </summary>
        private Dictionary<string, char> charMapper;

        /// <summary>
        /// init 
        /// </summary>
        public CharacterMapping() {
            charMapper = new Dictionary<string, char>();
            // Keys are case-sensitive, so "&#xe9;" in lower case is not matched.
            charMapper.Add("&#x20;", ' ');
            charMapper.Add("&#x21;", '!');
            charMapper.Add("&#x22;", '"');
            charMapper.Add("&#x26;", '&');
            charMapper.Add("&#x27;", '\'');
            charMapper.Add("&#x3C;", '<');
            charMapper.Add("&#x3E;", '>');

            charMapper.Add("&#xF4;", 'ô');
            charMapper.Add("&#xF3;", 'ó');
            charMapper.Add("&#xF2;", 'ò');
            charMapper.Add("&#xF6;", 'ö');
            charMapper.Add("&#xE1;", 'á');
            charMapper.Add("&#xE0;", 'à');
            charMapper.Add("&#xE2;", 'â');
            charMapper.Add("&#xE4;", 'ä');
            charMapper.Add("&#xE5;", 'å');
            charMapper.Add("&#xED;", 'í');
            charMapper.Add("&#xE8;", 'è');
            charMapper.Add("&#xE9;", 'é');
            charMapper.Add("&#xD4;", 'Ô');
            charMapper.Add("&#xD5;", 'Õ');
            charMapper.Add("&#xC2;", 'Â');
            charMapper.Add("&#xC1;", 'Á');
            charMapper.Add("&#xC0;", 'À');
            charMapper.Add("&#xC8;", 'È');
            charMapper.Add("&#xC9;", 'É');
            charMapper.Add("&#xCA;", 'Ê');
            charMapper.Add("&#xCC;", 'Ì');
            charMapper.Add("&#xCD;", 'Í');
            charMapper.Add("&#xCE;", 'Î');
            // "&amp;" must be decoded last, or "&amp;lt;" would turn into '<'. Dictionary
            // enumeration order is not guaranteed, so ParseForCharCodesAndReplace does the '&'
            // references in a pass of their own.
            charMapper.Add("&amp;", '&');
            charMapper.Add("&quot;", '"');
            charMapper.Add("&lt;", '<');
            charMapper.Add("&gt;", '>');
        }

        /// <summary>
        /// Replaces spaces with '+' and other special chars with their corespondent html codes.
        /// </summary>
        /// <param name="text">text to replace</param>
        /// <returns>replaced string</returns>
        public static string ReplaceSymbolsToHTMLCode(string text) {
            // '&' is encoded after "'" so the '%' signs just added are left alone; "Tom & Jerry's"
            // becomes "Tom+%26+Jerry%27s".
            return text.Replace(" ", "+").
                Replace("'", "%27").
                Replace("&", "%26");
        }

        /// <summary>
        /// With specified char code returns the corespondent char.
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public char ReplaceChar(string ch) {
            char target;
            if (charMapper.TryGetValue(ch, out target)) {
                return target;
            } else {
                // Unknown codes throw a plain Exception, not KeyNotFoundException.
                throw new Exception("Character symbol undefined.");
            }
        }

        /// <summary>
        /// Parses the string, replaces the mnemonic codes with chars.
        /// </summary>
        /// <param name="text">text to parse</param>
        /// <returns>replaced text entry</returns>
        public string ParseForCharCodesAndReplace(string text) {
            // Unknown references are left in the text as they are.
            foreach (KeyValuePair<string, char> pair in charMapper) {
                if (pair.Value != '&' && text.Contains(pair.Key))
                    text = text.Replace(pair.Key, "" + pair.Value);
            }
            foreach (KeyValuePair<string, char> pair in charMapper) {
                if (pair.Value == '&')
                    text = text.Replace(pair.Key, "&");
            }
            return text;
        }

        /// <summary>
        /// Replaces accented characters in the string with their url codes<br/>
        /// for the IMDB search.
        /// </summary>
        /// <param name="searchStr">string to be worked on</param>
        /// <returns></returns>
        public static string ReplaceCharsInIMDBSearchString(string searchStr) {
            // Percent codes are Latin-1 byte values, for example 'é' becomes "%E9".
            Dictionary<char, string> charKeys = new Dictionary<char, string>();
            // non-capital
            charKeys.Add('á', "%E1");
            charKeys.Add('é', "%E9");
            charKeys.Add('í', "%ED");
            charKeys.Add('ó', "%F3");
            charKeys.Add('ú', "%FA");
            // capital
            charKeys.Add('Á', "%C1");
            charKeys.Add('É', "%C9");
            charKeys.Add('Í', "%CD");
            charKeys.Add('Ó', "%D3");
            charKeys.Add('Ú', "%DA");
            // Replacements never bring back a key char, so the order of the pairs doesn't matter.
            foreach (KeyValuePair<char, string> pair in charKeys) {
                if (searchStr.Contains(pair.Key)) {
                    searchStr = searchStr.Replace("" + pair.Key, pair.Value);
                }
            }
            return searchStr;
        }

    } // end of class line
} // end of namespace line
