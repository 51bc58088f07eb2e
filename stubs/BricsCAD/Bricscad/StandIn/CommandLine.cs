// Part of the stand-in for BricsCAD (not an API of the product): the command line that Editor.Command runs commands
// on, with the answers it passes, and the output. Prompts read standard input (Console.In); stubs/CadHost plays the
// host that loads the plug-in and runs its commands.
using System;
using System.Collections.Generic;
using Bricscad.ApplicationServices;

namespace Bricscad.StandIn
{
    /// <summary>
    /// The answers that prompts read, and the output.
    /// </summary>
    internal static class CommandLine
    {
        private static bool atLineStart = true;

        /// <summary>
        /// The next answer from standard input, where text queued by SendStringToExecute comes
        /// first; null at the end of the input.
        /// </summary>
        public static string ReadAnswer() => Console.In.ReadLine();

        /// <summary>
        /// Editor.Command: the stand-in holds no other application's commands (the MEP CAD
        /// application's among them), so the command is reported as unknown and its answers are
        /// dropped.
        /// </summary>
        public static void RunWithAnswers(string name, IEnumerable<string> commandAnswers)
        {
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"\nUnknown command \"{name.Trim().ToUpperInvariant()}\".");
        }

        /// <summary>
        /// Writes to standard output; a line break at the start is dropped when the output is
        /// already at the start of a line, so messages that begin with "\n" leave no blank lines.
        /// </summary>
        public static void Write(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            if (atLineStart && text[0] == '\n')
                text = text.Substring(1);
            if (text.Length == 0)
                return;
            Console.Out.Write(text);
            atLineStart = text[text.Length - 1] == '\n';
        }

    }
}
