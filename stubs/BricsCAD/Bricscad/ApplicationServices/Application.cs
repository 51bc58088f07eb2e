// Stand-in for BricsCAD's .NET API (Bricscad.ApplicationServices): the application with one
// drawing document, its system variables and the document lock. Written from the plug-ins' calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.ApplicationServices
{
    public static class Application
    {
        private static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["ORTHOMODE"] = (short)0,
            ["CELTSCALE"] = 1.0,
            ["LASTPOINT"] = Point3d.Origin
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>
        /// The product version the stand-in reports: its own assembly version.
        /// </summary>
        public static Version Version => typeof(Application).Assembly.GetName().Version;

        /// <summary>
        /// The value of a system variable; an unknown name throws.
        /// </summary>
        public static object GetSystemVariable(string name) =>
            systemVariables.TryGetValue(name, out var value) ? value : throw new ArgumentException("eInvalidInput: unknown system variable " + name + ".", nameof(name));

        /// <summary>
        /// Sets a system variable; the value is converted to the variable's type (e.g. an int to
        /// the real CELTSCALE). An unknown name throws.
        /// </summary>
        public static void SetSystemVariable(string name, object value)
        {
            if (!systemVariables.TryGetValue(name, out var old))
                throw new ArgumentException("eInvalidInput: unknown system variable " + name + ".", nameof(name));
            systemVariables[name] = old is Point3d ? (Point3d)value : Convert.ChangeType(value, old.GetType(), CultureInfo.InvariantCulture);
        }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    /// <summary>
    /// The open drawings: one, created at the first use.
    /// </summary>
    public sealed class DocumentCollection
    {
        private Document active;

        internal DocumentCollection()
        {
        }

#pragma warning disable CS0067 // One document stays active for the whole session.
        public event DocumentCollectionEventHandler DocumentActivated;
#pragma warning restore CS0067

        public Document MdiActiveDocument => active ??= new Document();
    }

    public enum DocumentLockMode
    {
        ProtectedAutoWrite
    }

    public sealed class Document
    {
        internal Document()
        {
            Database = new Database(true, false);
            Editor = new Editor(this);
        }

        public Database Database { get; }

        public Editor Editor { get; }

        public TransactionManager TransactionManager => Database.TransactionManager;

        public DocumentLock LockDocument() => new DocumentLock();

        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails) => new DocumentLock();

        /// <summary>
        /// Queues text for the command line, in front of standard input: each word is a command or
        /// an answer to its prompts; ESC cancels.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            global::StandIn.QueuedInput.Send(command);
        }
    }

    /// <summary>
    /// Held while code outside a command changes the drawing. The stand-in runs everything on
    /// one thread, so the lock guards nothing.
    /// </summary>
    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock()
        {
        }

        public void Dispose()
        {
        }
    }
}
