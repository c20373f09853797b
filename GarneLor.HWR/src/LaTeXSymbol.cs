/*
 * Converts LaTeX commands that the formula display cannot draw into their Unicode characters, and
 * flags text that uses commands with no usable substitute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarneLor.HWR
{
    internal class LaTeXSymbol
    {
        //后台可以接受，但是前台无法公式的符号
        public static readonly Dictionary<string, string> Symbols = new Dictionary<string, string>() {
            { "\\oiint", "∯" },
            { "\\oiiint", "∰" },
            { "\\textperthousand", "‰" },
            { "\\iddots", "⋰" },
            { "\\ae", "æ"} ,
            { "\\copyright", "©"} ,
            { "\\llbracket", "⟦"} ,
            { "\\oe", "œ" },
            { "\\texteuro", "€" },
            { "\\fint", "⨏" },
            { "\\rrbracket", "⟧" } ,
            { "\\mapsfrom", "⟻" },
            { "\\textwon", "₩" } ,
            { "\\lightning", "↯" } ,
            { "\\not \\models", "⊭" },
            { "\\not |", "⩘" },
            { "\\textregistered", "®" },
            { "\\parr", "⅋" },
            { "\\female", "♀" },
            { "\\male" ,"♂" },
            { "\\leftmoon" ,"☾" },
            { "\\AE" ,"Æ" },
            { "\\mathsterling" ,"£" },
            { "\\sun" ,"☉" },
            { "\\textcent" ,"¢" },
        };

        /// <summary>
        /// Replaces every Symbols key in the text with its character, so "\\sun+1" becomes "☉+1";
        /// null, empty or whitespace input is returned unchanged.
        /// </summary>
        public static string PrepareLaTeX(string original)
        {
            if (!String.IsNullOrWhiteSpace(original))
            {
                foreach (var kvp in Symbols)
                {
                    // Replace compares ordinally and case-sensitively, so \\ae and \\AE map to
                    // different characters.
                    original = original.Replace(kvp.Key, kvp.Value);
                }
            }
            return original;
        }

        /// <summary>
        /// All three keys also appear in Symbols, so PrepareLaTeX replaces them.
        /// </summary>
        public static readonly Dictionary<string, string> UnsupportSymbols = new Dictionary<string, string>() {
            { "\\texteuro", "€" },
            { "\\textwon", "₩" } ,
            { "\\textcent" ,"¢" },
        };
        /// <summary>
        /// Returns false once the text contains any unsupported key, otherwise true, including for
        /// null or whitespace; check text before passing it to PrepareLaTeX, which replaces these
        /// keys.
        /// </summary>
        public static bool IsSupport(string original)
        {
            if (!String.IsNullOrWhiteSpace(original) )
            {
                foreach (string key in UnsupportSymbols.Keys)
                {
                    if (original.Contains(key))
                        return false;
                }
            }
            return true;
        }
    }           
}
