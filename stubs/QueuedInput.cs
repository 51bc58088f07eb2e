// Part of the CAD stand-ins (compiled into stubs/AutoCAD and stubs/BricsCAD; not an API of either product): text that
// a plug-in queues with Document.SendStringToExecute is put in front of standard input, so that stubs/CadHost's
// command loop and the prompts read it first, as the command line reads typed text. A space or a line break ends a
// command or an answer, as at the command line; an ESC character becomes a line that cancels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StandIn
{
    internal sealed class QueuedInput : TextReader
    {
        private readonly Queue<string> lines;
        private readonly TextReader rest;

        private QueuedInput(Queue<string> lines, TextReader rest)
        {
            this.lines = lines;
            this.rest = rest;
        }

        public static void Send(string text)
        {
            var lines = new Queue<string>();
            var word = new StringBuilder();
            foreach (char c in text)
            {
                if (c == ' ' || c == '\n' || c == '\r')
                {
                    lines.Enqueue(word.ToString());
                    word.Clear();
                }
                else if (c == '\x1b')
                    lines.Enqueue("\x1b");
                else
                    word.Append(c);
            }
            if (word.Length > 0)
                lines.Enqueue(word.ToString());
            Console.SetIn(new QueuedInput(lines, Console.In));
        }

        public override string ReadLine() => lines.Count > 0 ? lines.Dequeue() : rest.ReadLine();
    }
}
