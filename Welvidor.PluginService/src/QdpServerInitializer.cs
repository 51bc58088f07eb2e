/*
 * Initializes the QpdSrv engine only when it is not already initialized, holding a static lock.
 * After a successful start it syncs the content index once: it removes entries for deleted paths,
 * refreshes updated ones, then marks the check as done.
 */
using System;
using MagiQpdSrv;

namespace Welvidor.PluginService
{
    class QdpServerInitializer
    {
        public static bool Initialize(string DatabaseDirectoryPath)
        {
            lock (thisLock)
            {
                bool success = QpdSrv.isInitialized();

                if (success == false)
                { 
                    success = QpdSrv.init(DatabaseDirectoryPath, DatabaseDirectoryPath, "");

                    if (success && !QpdSrv.isContentIndexUpdateChecked())
                    {
                        // check if a content index update is needed
                        try
                        {
                            // The boolean result is ignored. Only an exception from the index sync
                            // turns success to false.
                            UpdateIndexIfNeeded();
                        }
                        catch (Exception)
                        {
                            success = false;
                        }
                    }
                }
                return success;
            }
        }
        static private bool UpdateIndexIfNeeded()
        {
            String[] updates = new String[0];
            String[] deletions = new String[0];
            if (QpdSrv.checkContentIndexUpdate(ref updates, ref deletions))
            {
                if (updates.Length > 0 || deletions.Length > 0)
                {
                    // Deletions are applied before updates.
                    foreach (String pcPath in deletions)
                        QpdSrv.deleteContentIndexOf(pcPath);
                    foreach (String pcPath in updates)
                        QpdSrv.updateContentIndexOf(pcPath);
                }
                // The flag is set even when both lists are empty, so later calls skip the check.
                // If checkContentIndexUpdate fails, the flag stays unset.
                QpdSrv.setContentIndexUpdateCheckedFlag();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A static lock, so concurrent Initialize calls run one at a time.
        /// </summary>
        private static object thisLock = new object();
    }
}
