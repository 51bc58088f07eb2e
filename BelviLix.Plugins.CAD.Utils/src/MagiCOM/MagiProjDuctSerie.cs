using System.Collections.Generic;

namespace BelviLix.Plugins.MagiCOM
{
    /// <summary>
    /// A duct series of the MEP CAD project and its sizes (e.g. "250" or "400x200").
    /// </summary>
    public class MagiProjDuctSerie
    {
        public string ID { get; set; }
        public string UserCode { get; set; }
        public string Name { get; set; }
        public bool IsRectangularSeries { get; set; }
        public List<MagiProjDuctSize> Sizes { get; set; } = new List<MagiProjDuctSize>();
    }

    public class MagiProjDuctSize
    {
        public string Name { get; set; }
    }
}
