/*
 * Stand-in for the MDXParser library's MDX formatter (the library is not served by any registry).
 * Parse splits the query into tokens (words, bracketed names with an optional leading &, strings,
 * numbers, comments and symbols) and checks that brackets match. FormatMDX lays the tokens out
 * again: WITH, SELECT, FROM, WHERE and CELL start a line at their level, MEMBER and SET start a
 * line one level in, commas between items at that level (such as axes) break the line unless they
 * separate a PROPERTIES list, and a bracketed group that does not fit in the line width is broken
 * at its commas, one item a line, one level further in. Keywords are written in upper case. RTF
 * output colours keywords and comments, and function names when asked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MDXParser
{
    /// <summary>
    /// Parses one MDX statement and formats it.
    /// </summary>
    public class MDXParser
    {
        private const int PlainColor = 0;
        private const int KeywordColor = 1;
        private const int FunctionColor = 2;
        private const int CommentColor = 3;

        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "WITH", "MEMBER", "SET", "AS", "ON", "NON", "EMPTY", "AND", "OR",
            "NOT", "XOR", "IS", "NULL", "CELL", "PROPERTIES", "DIMENSION", "COLUMNS", "ROWS", "PAGES",
            "SECTIONS", "CHAPTERS", "CASE", "WHEN", "THEN", "ELSE", "END", "CREATE", "DRILLTHROUGH",
            "MAXROWS", "RETURN"
        };

        /// <summary>
        /// Keywords that start a line at the current level.
        /// </summary>
        private static readonly HashSet<string> ClauseKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "WITH", "SELECT", "FROM", "WHERE", "CELL"
        };

        /// <summary>
        /// Keywords that start a line one level in, inside WITH.
        /// </summary>
        private static readonly HashSet<string> DefinitionKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "MEMBER", "SET"
        };

        private readonly string _mdx;
        private List<string> _tokens;

        private FormatOptions _options;
        private List<KeyValuePair<string, int>> _segments;
        private int _column;
        private int _lineIndent;
        private bool _atLineStart;
        private string _previousToken;

        /// <summary>
        /// Creates a parser over the text of one MDX statement.
        /// </summary>
        public MDXParser(string mdx)
        {
            _mdx = mdx;
        }

        /// <summary>
        /// Splits the statement into tokens. Throws ArgumentNullException for a null statement and
        /// FormatException for an unterminated name, string or comment, or for brackets that do
        /// not match.
        /// </summary>
        public void Parse()
        {
            if (_mdx == null)
            {
                throw new ArgumentNullException("mdx");
            }

            List<string> tokens = new List<string>();
            Stack<char> openBrackets = new Stack<char>();
            int i = 0;

            while (i < _mdx.Length)
            {
                char c = _mdx[i];
                int start = i;

                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (IsAt(i, "--") || IsAt(i, "//"))
                {
                    i = _mdx.IndexOf('\n', i);
                    i = i < 0 ? _mdx.Length : i;
                }
                else if (IsAt(i, "/*"))
                {
                    i = _mdx.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (i < 0)
                    {
                        throw Error("Unterminated comment", start);
                    }
                    i += 2;
                }
                else if (c == '[' || (c == '&' && IsAt(i + 1, "[")))
                {
                    i = SkipQuoted(c == '&' ? i + 1 : i, ']');
                }
                else if (c == '"' || c == '\'')
                {
                    i = SkipQuoted(i, c);
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < _mdx.Length && char.IsDigit(_mdx[i + 1])))
                {
                    i = SkipNumber(i);
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < _mdx.Length && (char.IsLetterOrDigit(_mdx[i]) || _mdx[i] == '_'))
                    {
                        i++;
                    }
                }
                else if (IsAt(i, "<>") || IsAt(i, "<=") || IsAt(i, ">="))
                {
                    i += 2;
                }
                else
                {
                    i++;
                    if (c == '(' || c == '{')
                    {
                        openBrackets.Push(c);
                    }
                    else if (c == ')' || c == '}')
                    {
                        if (openBrackets.Count == 0 || openBrackets.Pop() != (c == ')' ? '(' : '{'))
                        {
                            throw Error("Unmatched '" + c + "'", start);
                        }
                    }
                }

                tokens.Add(_mdx.Substring(start, i - start).TrimEnd());
            }

            if (openBrackets.Count > 0)
            {
                throw Error("Unclosed '" + openBrackets.Peek() + "'", _mdx.Length);
            }

            _tokens = tokens;
        }

        /// <summary>
        /// Returns the statement laid out by the options, as plain text or RTF. Parses first when
        /// Parse has not been called.
        /// </summary>
        public string FormatMDX(FormatOptions options)
        {
            if (_tokens == null)
            {
                Parse();
            }

            _options = options;
            _segments = new List<KeyValuePair<string, int>>();
            _column = 0;
            _lineIndent = 0;
            _atLineStart = true;
            _previousToken = null;

            FormatRange(0, _tokens.Count, 0);

            return options.Output == OutputFormat.Rtf ? ToRtf() : ToText();
        }

        /// <summary>
        /// Lays out the tokens from start up to end, whose items sit at baseIndent.
        /// </summary>
        private void FormatRange(int start, int end, int baseIndent)
        {
            int indent = baseIndent;
            bool inlineCommas = false;

            for (int i = start; i < end; i++)
            {
                string token = _tokens[i];
                bool isKeyword = IsWord(token) && (i == 0 || _tokens[i - 1] != ".");

                if (isKeyword && ClauseKeywords.Contains(token))
                {
                    NewLine(baseIndent);
                    WriteToken(i);
                    indent = baseIndent + 1;
                    inlineCommas = false;
                    if (string.Equals(token, "SELECT", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(token, "WITH", StringComparison.OrdinalIgnoreCase))
                    {
                        NewLine(indent);
                    }
                }
                else if (isKeyword && DefinitionKeywords.Contains(token))
                {
                    NewLine(baseIndent + 1);
                    WriteToken(i);
                    inlineCommas = false;
                }
                else if (token == "(" || token == "{")
                {
                    int close = FindClose(i);
                    if (FlatEndColumn(i, close) <= _options.LineWidth)
                    {
                        for (int k = i; k <= close; k++)
                        {
                            WriteToken(k);
                        }
                    }
                    else
                    {
                        int groupIndent = _lineIndent;
                        WriteToken(i);
                        NewLine(groupIndent + 1);
                        FormatRange(i + 1, close, groupIndent + 1);
                        NewLine(groupIndent);
                        WriteToken(close);
                    }
                    i = close;
                }
                else if (token == "," && !inlineCommas)
                {
                    if (_options.CommaBeforeNewLine)
                    {
                        WriteToken(i);
                        NewLine(indent);
                    }
                    else
                    {
                        NewLine(indent);
                        WriteToken(i);
                    }
                }
                else if (token == ";")
                {
                    WriteToken(i);
                    NewLine(baseIndent);
                    indent = baseIndent;
                }
                else
                {
                    WriteToken(i);
                    if (IsLineComment(token))
                    {
                        NewLine(indent);
                    }
                    else if (isKeyword)
                    {
                        inlineCommas = string.Equals(token, "PROPERTIES", StringComparison.OrdinalIgnoreCase) ||
                                       (inlineCommas && !string.Equals(token, "ON", StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the column at which the tokens from start to end (inclusive) would end if
        /// written on the current line, or int.MaxValue when a line comment forces a break.
        /// </summary>
        private int FlatEndColumn(int start, int end)
        {
            int column = _atLineStart ? _lineIndent * _options.Indent : _column;
            string previous = _atLineStart ? null : _previousToken;

            for (int k = start; k <= end; k++)
            {
                if (IsLineComment(_tokens[k]))
                {
                    return int.MaxValue;
                }

                string text = Display(_tokens[k]);
                column += (previous != null && NeedsSpace(previous, text) ? 1 : 0) + text.Length;
                previous = text;
            }

            return column;
        }

        private int FindClose(int open)
        {
            int depth = 0;
            for (int k = open; k < _tokens.Count; k++)
            {
                if (_tokens[k] == "(" || _tokens[k] == "{")
                {
                    depth++;
                }
                else if ((_tokens[k] == ")" || _tokens[k] == "}") && --depth == 0)
                {
                    return k;
                }
            }

            return _tokens.Count - 1;
        }

        /// <summary>
        /// Ends the current line, if it holds anything, so that the next token starts a line at
        /// the given level.
        /// </summary>
        private void NewLine(int indent)
        {
            if (!_atLineStart)
            {
                _segments.Add(new KeyValuePair<string, int>("\n", PlainColor));
                _atLineStart = true;
            }

            _lineIndent = indent;
        }

        private void WriteToken(int index)
        {
            string text = Display(_tokens[index]);

            if (_atLineStart)
            {
                _column = _lineIndent * _options.Indent;
                _segments.Add(new KeyValuePair<string, int>(new string(' ', _column), PlainColor));
                _atLineStart = false;
            }
            else if (NeedsSpace(_previousToken, text))
            {
                _segments.Add(new KeyValuePair<string, int>(" ", PlainColor));
                _column++;
            }

            _segments.Add(new KeyValuePair<string, int>(text, ColorOf(index)));
            _column += text.Length;
            _previousToken = text;
        }

        /// <summary>
        /// Keywords are written in upper case, every other token as it was given.
        /// </summary>
        private static string Display(string token)
        {
            return IsWord(token) && Keywords.Contains(token) ? token.ToUpperInvariant() : token;
        }

        private int ColorOf(int index)
        {
            string token = _tokens[index];

            if (IsComment(token))
            {
                return CommentColor;
            }

            if (IsWord(token) && Keywords.Contains(token))
            {
                return KeywordColor;
            }

            // A word called with brackets, or following a dot (such as Members or CurrentMember),
            // names a function.
            if (_options.ColorFunctionNames && IsWord(token) &&
                ((index + 1 < _tokens.Count && _tokens[index + 1] == "(") || (index > 0 && _tokens[index - 1] == ".")))
            {
                return FunctionColor;
            }

            return PlainColor;
        }

        private static bool NeedsSpace(string previous, string token)
        {
            if (previous == "(" || previous == "{" || previous == "." || previous == ":")
            {
                return false;
            }

            if (token == ")" || token == "}" || token == "," || token == "." || token == ":" || token == ";")
            {
                return false;
            }

            // A function's opening bracket follows its name directly.
            return !(token == "(" && IsWord(previous) && !Keywords.Contains(previous));
        }

        private string ToText()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, int> segment in _segments)
            {
                text.Append(segment.Key == "\n" ? Environment.NewLine : segment.Key);
            }

            return text.ToString();
        }

        /// <summary>
        /// Writes the segments as an RTF document in a fixed-width font; colour 1 (blue) marks
        /// keywords, 2 (purple) function names and 3 (green) comments.
        /// </summary>
        private string ToRtf()
        {
            StringBuilder rtf = new StringBuilder();
            rtf.Append(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fmodern Consolas;}}");
            rtf.Append(@"{\colortbl ;\red0\green0\blue255;\red128\green0\blue128;\red0\green128\blue0;}");
            rtf.Append(@"\f0\fs20 ");

            foreach (KeyValuePair<string, int> segment in _segments)
            {
                if (segment.Key == "\n")
                {
                    rtf.Append("\\par\r\n");
                    continue;
                }

                if (segment.Value != PlainColor)
                {
                    rtf.Append("\\cf").Append(segment.Value.ToString(CultureInfo.InvariantCulture)).Append(' ');
                }

                foreach (char c in segment.Key)
                {
                    if (c == '\\' || c == '{' || c == '}')
                    {
                        rtf.Append('\\').Append(c);
                    }
                    else if (c > 127)
                    {
                        rtf.Append("\\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                    }
                    else
                    {
                        rtf.Append(c);
                    }
                }

                if (segment.Value != PlainColor)
                {
                    rtf.Append("\\cf0 ");
                }
            }

            rtf.Append('}');
            return rtf.ToString();
        }

        private bool IsAt(int index, string text)
        {
            return index + text.Length <= _mdx.Length && string.CompareOrdinal(_mdx, index, text, 0, text.Length) == 0;
        }

        /// <summary>
        /// Returns the index after the closing character of a name or string that opens at start;
        /// a doubled closing character stands for itself.
        /// </summary>
        private int SkipQuoted(int start, char close)
        {
            int i = start + 1;
            while (i < _mdx.Length)
            {
                if (_mdx[i] == close)
                {
                    if (i + 1 < _mdx.Length && _mdx[i + 1] == close)
                    {
                        i += 2;
                        continue;
                    }

                    return i + 1;
                }
                i++;
            }

            throw Error("Unterminated " + (close == ']' ? "name" : "string"), start);
        }

        private int SkipNumber(int start)
        {
            int i = start;
            while (i < _mdx.Length && (char.IsDigit(_mdx[i]) || _mdx[i] == '.'))
            {
                i++;
            }

            if (i < _mdx.Length && (_mdx[i] == 'e' || _mdx[i] == 'E'))
            {
                i++;
                if (i < _mdx.Length && (_mdx[i] == '+' || _mdx[i] == '-'))
                {
                    i++;
                }
                while (i < _mdx.Length && char.IsDigit(_mdx[i]))
                {
                    i++;
                }
            }

            return i;
        }

        private static bool IsWord(string token)
        {
            return token != null && token.Length > 0 && (char.IsLetter(token[0]) || token[0] == '_');
        }

        private static bool IsComment(string token)
        {
            return token.StartsWith("/*", StringComparison.Ordinal) || IsLineComment(token);
        }

        private static bool IsLineComment(string token)
        {
            return token.StartsWith("--", StringComparison.Ordinal) || token.StartsWith("//", StringComparison.Ordinal);
        }

        private static FormatException Error(string message, int position)
        {
            return new FormatException(string.Format(CultureInfo.InvariantCulture, "{0} at position {1}.", message, position));
        }
    }
}
