/*
 * Extension that lets callers refresh a ListCollectionView without checking its state first; a
 * null view is silently ignored.
 */
using System.Windows.Data;

namespace BrivoLin.Utils
{
    /// <summary>
    ///   Aktualisiert eine ListCollectionView, auch wenn gerade ein Element
    ///   hinzugefügt oder bearbeitet wird.
    /// </summary>
    public static class ListCollectionViewExtension
    {
        public static void RefreshSafe(this ListCollectionView listView)
        {
            if (listView != null)
            {
                if (listView.IsAddingNew)
                {
                    listView.CommitNew();
                    listView.CommitNew();
                }

                if (listView.IsEditingItem)
                {
                    listView.CommitEdit();
                    listView.CommitEdit();
                }

                // Refresh throws while an add or edit transaction is open, so both are committed
                // above before this call.
                listView.Refresh();
            }
        }
    }
}
