// Part of the stand-in for BricsCAD (not an API of the product): what a host program needs to
// play the CAD application in a console — load a plug-in (NETLOAD), run its commands by name,
// feed queued command-line text, and shut down. Prompts read standard input (Console.In).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace Bricscad.StandIn
{
    /// <summary>
    /// The host side of the stand-in. A command line is a command name, optionally followed by
    /// answers to its first prompts, separated by spaces. After each command, text that was
    /// queued with Document.SendStringToExecute runs as further command lines, its later lines
    /// answering the prompts of the commands it starts.
    /// </summary>
    public static class CadSession
    {
        private static readonly List<IExtensionApplication> applications = new List<IExtensionApplication>();

        /// <summary>
        /// Registers a command; "_" and "." in front of a name are ignored, case is ignored.
        /// </summary>
        public static void AddCommand(string globalName, Action action) => CommandLine.Add(globalName, action);

        public static bool HasCommand(string name) => CommandLine.Find(name) != null;

        public static IEnumerable<string> CommandNames => CommandLine.Names;

        /// <summary>
        /// Loads the plug-in assembly like NETLOAD: registers every [CommandMethod] method, then
        /// creates each IExtensionApplication class and calls its Initialize. A command method of
        /// such a class runs on that same instance; a command method of another class runs on
        /// one instance of it, created at its first use (static methods need none).
        /// </summary>
        public static void NetLoad(string assemblyPath)
        {
            var assembly = Assembly.LoadFrom(assemblyPath);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var instances = new Dictionary<Type, object>();
            foreach (var type in types)
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    foreach (CommandMethodAttribute attribute in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                    {
                        var declaring = type;
                        var target = method;
                        AddCommand(attribute.GlobalName, () =>
                        {
                            object instance = null;
                            if (!target.IsStatic && !instances.TryGetValue(declaring, out instance))
                            {
                                instance = applications.FirstOrDefault(a => declaring.IsInstanceOfType(a)) ?? Activator.CreateInstance(declaring, true);
                                instances[declaring] = instance;
                            }
                            try
                            {
                                target.Invoke(instance, null);
                            }
                            catch (TargetInvocationException e) when (e.InnerException != null)
                            {
                                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                            }
                        });
                    }
                }
            }
            foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IExtensionApplication).IsAssignableFrom(t)))
            {
                var application = (IExtensionApplication)Activator.CreateInstance(type, true);
                applications.Add(application);
                application.Initialize();
            }
        }

        /// <summary>
        /// Runs one command line, then the text it queued.
        /// </summary>
        public static void RunCommand(string commandLine)
        {
            CommandLine.Run(commandLine);
            CommandLine.RunQueuedText();
        }

        /// <summary>
        /// Reads command lines from standard input until its end. A command that throws ends
        /// with its message written out, and the next line is read.
        /// </summary>
        public static void Run()
        {
            var editor = Application.DocumentManager.MdiActiveDocument.Editor;
            while (true)
            {
                editor.WriteMessage("\nCommand: ");
                string line = Console.In.ReadLine();
                if (line == null)
                    break;
                CommandLine.Write(line + "\n");
                try
                {
                    RunCommand(line);
                }
                catch (System.Exception e)
                {
                    editor.WriteMessage("\nError: " + e.Message);
                }
            }
            CommandLine.Write("\n");
        }

        /// <summary>
        /// Calls Terminate on every loaded IExtensionApplication, like the CAD application does
        /// when it closes.
        /// </summary>
        public static void Shutdown()
        {
            foreach (var application in applications)
                application.Terminate();
            applications.Clear();
        }
    }

    /// <summary>
    /// The command registry and the queues of answers that prompts read before standard input.
    /// </summary>
    internal static class CommandLine
    {
        private static readonly Dictionary<string, Action> commands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<Queue<string>> answers = new List<Queue<string>>();
        private static bool atLineStart = true;

        /// <summary>
        /// The stand-in's own command PICKFIRST selects objects at the idle command line, as a
        /// user does before starting a command: they become the implied selection.
        /// </summary>
        static CommandLine()
        {
            commands["PICKFIRST"] = () =>
            {
                var editor = Application.DocumentManager.MdiActiveDocument.Editor;
                var result = editor.GetSelection(new PromptSelectionOptions { MessageForAdding = "\nSelect objects:" });
                editor.SetImpliedSelection(result.Status == PromptStatus.OK ? result.Value.GetObjectIds() : new ObjectId[0]);
            };
        }

        public static IEnumerable<string> Names => commands.Keys.ToList();

        public static void Add(string name, Action action)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A command needs a name.", nameof(name));
            commands[Normalize(name)] = action ?? throw new ArgumentNullException(nameof(action));
        }

        public static Action Find(string name) => commands.TryGetValue(Normalize(name), out var action) ? action : null;

        /// <summary>
        /// The next answer: from the innermost queue that has one, else from standard input; null
        /// at the end of the input.
        /// </summary>
        public static string ReadAnswer()
        {
            for (int i = answers.Count - 1; i >= 0; i--)
                if (answers[i].Count > 0)
                    return answers[i].Dequeue();
            return Console.In.ReadLine();
        }

        /// <summary>
        /// A command line: the name, then answers separated by spaces. A line of Escapes or an
        /// empty line does nothing.
        /// </summary>
        public static void Run(string commandLine)
        {
            var words = (commandLine ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].Trim('\x1b').Length == 0)
                return;
            RunWithAnswers(words[0], words.Skip(1));
        }

        /// <summary>
        /// Runs the command with the answers queued in front of any others; answers it leaves
        /// are read as further command lines. An unknown command is reported and its answers
        /// dropped.
        /// </summary>
        public static void RunWithAnswers(string name, IEnumerable<string> commandAnswers)
        {
            var action = Find(name);
            var editor = Application.DocumentManager.MdiActiveDocument.Editor;
            if (action == null)
            {
                editor.WriteMessage($"\nUnknown command \"{name.Trim().ToUpperInvariant()}\".");
                return;
            }
            var queue = new Queue<string>(commandAnswers);
            answers.Add(queue);
            try
            {
                action();
                while (queue.Count > 0)
                    Run(queue.Dequeue());
            }
            finally
            {
                answers.Remove(queue);
            }
        }

        /// <summary>
        /// Runs the text queued by SendStringToExecute, one line at a time, until no more is
        /// queued; its remaining lines answer the prompts of the commands it starts.
        /// </summary>
        public static void RunQueuedText()
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            string text;
            while ((text = document.TakeQueuedText()) != null)
            {
                var lines = text.Replace("\r\n", "\n").Split('\n', '\r').ToList();
                if (lines.Count > 1 && lines[lines.Count - 1].Length == 0)
                    lines.RemoveAt(lines.Count - 1);
                var queue = new Queue<string>(lines);
                answers.Add(queue);
                try
                {
                    while (queue.Count > 0)
                        Run(queue.Dequeue());
                }
                finally
                {
                    answers.Remove(queue);
                }
            }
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

        private static string Normalize(string name) => name.Trim().TrimStart('_', '.');
    }
}
