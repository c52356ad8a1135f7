/*
 * Prints validation items to the console, colouring fatal and error items red and warnings yellow,
 * and wraps long messages at spaces to fit the console width.
 */
#region Namespaces

using System;
using System.IO;
using System.Text;

using Ixvatro.Flow.FlowFramework.Validation;

#endregion

namespace Ixvatro.Flow.FlowFramework.Utility
{
	public class ConsoleTracer : IValidatorTracer
	{
		#region private Members
		private bool showDebug = false;
		/// <summary>
		/// False when output is not a usable console, in which case messages are not wrapped.
		/// </summary>
		private readonly bool consoleIsValid;
		#endregion

		#region Constructors

		/// <summary>
		/// Console tracer will trace error and warning info to the console. 
		/// </summary>
		public ConsoleTracer()
		{
			try
			{
				// Moving the cursor to its current position is a harmless probe; it throws
				// IOException when output is redirected.
				Console.SetCursorPosition(0, Console.CursorTop);
				consoleIsValid = true;
			}
			catch (IOException)
			{
				consoleIsValid = false;
			}
		}

		#endregion
		#region Public Members

        public void TraceAll(ValidationReporter validationReporter)
        {
            foreach (ValidationItem item in validationReporter.ValidationItems)
            {
                Trace(item);
            }
        }


        /// <summary>
		/// Traces the item to console
		/// </summary>
		/// <param name="item">Validation item</param>
        public void Trace(ValidationItem item)
		{
			// int.MaxValue means every message fits on one line.
			int lineWidth = consoleIsValid ? Console.BufferWidth : int.MaxValue;
			ConsoleColor textColor = Console.ForegroundColor;
			
			switch (item.Severity)
			{
				case Severity.Fatal:
					textColor = ConsoleColor.Red;
					break;
				case Severity.Error:
					textColor = ConsoleColor.Red;
					break;
				case Severity.Warning:
					textColor = ConsoleColor.Yellow;
					break;
				case Severity.Debug:
					// Debug items are dropped while showDebug is false; other severities keep the
					// current colour.
					if (!showDebug) return;
					break;
				default:
					break;
			}

			WriteWithWordLineBreaks(item.ToString(), Console.Out, lineWidth, textColor);
		}

		#endregion

		#region Static Console Helper Members

		/// <summary>
		/// This function will allow longer strings to wordbreak at white spaces.
		/// </summary>
		/// <remarks>
		/// Note that this doesn't fully account for wordbreaking from earlier in the line, but that 
		/// is a minor condition that can be examined later
		/// </remarks>
		/// <param name="message"></param>
		/// <param name="textWriter"></param>
		/// <param name="lineWidth"></param>
		/// <param name="color"></param>
		private static void WriteWithWordLineBreaks(string message, TextWriter textWriter, int lineWidth, ConsoleColor color)
		{
			ConsoleColor oldColor = Console.ForegroundColor;
			Console.ForegroundColor = color;

			// Splitting on single spaces means repeated spaces yield empty words, which still
			// count toward line length.
			string[] strings = message.Split(new []{' '});
			var writer = new StringBuilder();

			bool newLine = true;
			bool firstAdd = true;

			foreach (string word in strings)
			{
				// The check ignores the joining space. Example with width 10 and words abc, defg,
				// hi: abc gives length 3; 3+4<10 gives abc defg, length 8; 8+2 is not below 10, so
				// abc defg is written and hi starts a new line.
				if (writer.Length + word.Length < lineWidth)
				{
					if (firstAdd)
					{
						firstAdd = false;
					}
					else
					{
						writer.Append(" ");
					}

					writer.Append(word);
					
				}
				else
				{
					if (writer.Length > 0)
					{
						// A line exactly as wide as the buffer is written without a newline, since
						// the console wraps it already.
						if (writer.Length == lineWidth)
						{
							textWriter.Write(writer);
						}
						else
						{
							textWriter.WriteLine(writer);
						}
						newLine = false;
					}
					// After the first flushed line, continuation lines start with five spaces of
					// indent.
					writer = new StringBuilder(newLine ? word : ("     " + word));
				}
				
			}
			if (writer.Length > 0) textWriter.WriteLine(writer);
			// The caller's colour is restored after each message.
			Console.ForegroundColor = oldColor;
		}

		#endregion
	}
}
