namespace BrivoLin.ViewModels
{
    /// <summary>
    /// Einfaches Listenelement mit Id und Anzeigetext.
    /// </summary>
    public class SimpleItemVM : VMBase
    {
        public SimpleItemVM(string text1, long id)
        {
            Text1 = text1;
            Id = id;
        }

        public long Id { get; private set; }

        public string Text1 { get; private set; }
    }
}
