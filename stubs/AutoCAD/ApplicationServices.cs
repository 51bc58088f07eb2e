// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.ApplicationServices): one open document with
// an in-memory drawing, and a command line whose input comes from standard input.
using System;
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
            global::StandIn.QueuedInput.Send(command);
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
    /// The command line. Each prompt reads one line of standard input, where text queued by
    /// SendStringToExecute comes first. A line with an escape character, or the end of input,
    /// cancels the prompt (null).
    /// </summary>
    internal static class CommandLine
    {
        internal static string ReadLine(string prompt)
        {
            Console.Out.Write(prompt);
            string line = Console.In.ReadLine();
            return line == null || line.IndexOf((char)27) >= 0 ? null : line;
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
