namespace BrivoLin.ViewModels
{
    /// <summary>
    /// Eine Revit-View mit Typ und Id ihrer Template-View (-1: keine).
    /// </summary>
    public class ViewItemVM : SimpleItemVM
    {
        public ViewItemVM(string text1, long id, RevitViewType viewType, long viewTemplateId)
            : base(text1, id)
        {
            ViewType = viewType;
            ViewTemplateId = viewTemplateId;
        }

        public RevitViewType ViewType { get; private set; }

        public long ViewTemplateId { get; private set; }
    }
}
