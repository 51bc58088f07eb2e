// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.ApplicationServices): one open document with
// an in-memory drawing, and a command line whose input comes from standard input.
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public enum DocumentLockMode { ProtectedAutoWrite = 20 }

    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Document
    {
        internal Document()
        {
            Database = new Database(true, false);
            Editor = new Editor();
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public Autodesk.AutoCAD.DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;

        public DocumentLock LockDocument() => new DocumentLock();

        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails) => new DocumentLock();

        /// <summary>Queues the text as command-line input, to be read before standard input.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            CommandLine.Send(command);
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    /// <summary>The host's documents: one drawing, opened and made active on first use.</summary>
    public class DocumentCollection
    {
        private Document active;

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentActivated;

        public Document MdiActiveDocument
        {
            get
            {
                if (active == null)
                {
                    active = new Document();
                    DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(active));
                    DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(active));
                }
                return active;
            }
        }
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
    }

    /// <summary>
    /// The command line. Each prompt reads one line: first from text queued by
    /// SendStringToExecute, then from standard input. An escape character, or the end of input,
    /// cancels the prompt (null).
    /// </summary>
    internal static class CommandLine
    {
        private static readonly Queue<string> pending = new Queue<string>();

        internal static void Send(string text)
        {
            StringBuilder token = new StringBuilder();
            foreach (char c in text)
            {
                if (c == (char)27)
                    pending.Enqueue(null);
                else if (c == ' ' || c == '\n' || c == '\r')
                {
                    pending.Enqueue(token.ToString());
                    token.Clear();
                }
                else
                    token.Append(c);
            }
            if (token.Length > 0)
                pending.Enqueue(token.ToString());
        }

        internal static string ReadLine(string prompt)
        {
            Console.Out.Write(prompt);
            return pending.Count > 0 ? pending.Dequeue() : Console.In.ReadLine();
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>The stand-in reports its own assembly version.</summary>
        public static Version Version => typeof(Application).Assembly.GetName().Version;
    }
}
