// Stand-in for the outside expression parser (not the parser itself), written from its callers
// (src/UpdateCodeBase.cs): it finds the function calls in a formula's text, names their functions in
// English and reads GETBG's arguments. It evaluates nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UFIDA.U8.Framework.Expr
{
	/// <summary>
	/// Reads a formula's text: a function call is a name followed by its arguments in parentheses;
	/// arguments are separated by commas, texts are in double quotes ("" inside a text is one quote),
	/// and calls may be nested in the arguments of others.
	/// </summary>
	public class ExpressionParse
	{
		/// <summary>The names that formulas may write the functions under, with their English names.</summary>
		private static readonly Dictionary<string, string> mEnglishNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "取预算数", "GETBG" },
			{ "预算控制实际数", "YSKZSJS" },
			{ "预算假设值", "YSJSV" }
		};

		/// <summary>
		/// expr is the account database that the functions read (LoginData.GetExpr); the stand-in
		/// only reads formulas' text, so it reads nothing there.
		/// </summary>
		public ExpressionParse(string expr)
		{
		}

		/// <summary>
		/// The function calls in text, each as its whole text (name, parentheses and arguments), in the
		/// order they start: with topLevelOnly, only the calls that are no other call's argument;
		/// without it, the nested calls too. A text without calls gives an empty list; unbalanced
		/// parentheses or an unclosed text give a FormatException.
		/// </summary>
		public ArrayList GetFuncList(string text, bool topLevelOnly)
		{
			SortedList<int, string> calls = new SortedList<int, string>();
			// One entry per open parenthesis: where its call's name starts, or -1 for a plain one.
			Stack<int> open = new Stack<int>();
			int callsOpen = 0;
			text = text ?? "";
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '"')
				{
					i = EndOfText(text, i);
				}
				else if (c == '(')
				{
					int start = i;
					while (start > 0 && IsNameChar(text[start - 1]))
						start--;
					bool isCall = start < i && !char.IsDigit(text[start]);
					open.Push(isCall ? start : -1);
					if (isCall)
						callsOpen++;
				}
				else if (c == ')')
				{
					if (open.Count == 0)
						throw new FormatException("The formula closes a parenthesis it did not open: " + text);
					int start = open.Pop();
					if (start >= 0)
					{
						callsOpen--;
						if (!topLevelOnly || callsOpen == 0)
							calls.Add(start, text.Substring(start, i - start + 1));
					}
				}
			}
			if (open.Count > 0)
				throw new FormatException("The formula leaves a parenthesis open: " + text);
			return new ArrayList(new List<string>(calls.Values));
		}

		/// <summary>The name a call is written with: its text before the opening parenthesis.</summary>
		public string GetFunctionNameByFunctionExpression(string funcExpression)
		{
			int paren = funcExpression.IndexOf('(');
			if (paren <= 0)
				throw new FormatException("Not a function call: " + funcExpression);
			return funcExpression.Substring(0, paren).Trim();
		}

		/// <summary>The English name of a function written under another name; an English name as it is.</summary>
		public string GetFuncENGName(string name)
		{
			string english;
			return mEnglishNames.TryGetValue(name, out english) ? english : name;
		}

		/// <summary>A GETBG call's arguments; a call of another function gives an ArgumentException.</summary>
		public BGFunction GetBGFunction(string funcExpression)
		{
			string name = GetFunctionNameByFunctionExpression(funcExpression);
			if (GetFuncENGName(name).ToUpper() != "GETBG")
				throw new ArgumentException("Not a GETBG call: " + funcExpression);
			List<string> args = Arguments(funcExpression);
			BGFunction function = new BGFunction();
			function.VersionCode = args.Count > 0 ? Unquote(args[0]) : "";
			return function;
		}

		/// <summary>A call's arguments, trimmed, split at the commas that are in no text and no inner parentheses.</summary>
		private static List<string> Arguments(string funcExpression)
		{
			int first = funcExpression.IndexOf('(') + 1;
			int last = funcExpression.LastIndexOf(')');
			List<string> args = new List<string>();
			if (last < first)
				throw new FormatException("Not a function call: " + funcExpression);
			int depth = 0;
			int argStart = first;
			for (int i = first; i < last; i++)
			{
				char c = funcExpression[i];
				if (c == '"')
					i = EndOfText(funcExpression, i);
				else if (c == '(')
					depth++;
				else if (c == ')')
					depth--;
				else if (c == ',' && depth == 0)
				{
					args.Add(funcExpression.Substring(argStart, i - argStart).Trim());
					argStart = i + 1;
				}
			}
			string lastArg = funcExpression.Substring(argStart, last - argStart).Trim();
			if (lastArg.Length > 0 || args.Count > 0)
				args.Add(lastArg);
			return args;
		}

		/// <summary>Where the text opened by the quote at start ends (its closing quote).</summary>
		private static int EndOfText(string text, int start)
		{
			for (int i = start + 1; i < text.Length; i++)
			{
				if (text[i] != '"')
					continue;
				if (i + 1 < text.Length && text[i + 1] == '"')
					i++;
				else
					return i;
			}
			throw new FormatException("The formula leaves a text open: " + text);
		}

		/// <summary>A quoted argument's text ("" read as one quote); any other argument as written.</summary>
		private static string Unquote(string arg)
		{
			if (arg.Length >= 2 && arg[0] == '"' && arg[arg.Length - 1] == '"')
				return arg.Substring(1, arg.Length - 2).Replace("\"\"", "\"");
			return arg;
		}

		private static bool IsNameChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}
	}
}
