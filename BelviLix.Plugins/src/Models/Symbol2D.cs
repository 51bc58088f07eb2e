using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Parameters for storable 2D symbol.
    /// </summary>
    public class Symbol2D
    {
        /// <summary>
        /// Known SymbolType values, set through the constructor.
        /// </summary>
        public const string SymbolType2D = "Symbol2D";
        public const string SymbolType2DAdditional = "Symbol2DAdditional";

        /// <summary>
        /// Has no parameterless constructor, so XmlSerializer cannot create this type; every member
        /// is also XmlIgnore.
        /// </summary>
        public Symbol2D(string symbolType)
        {
            SymbolType = symbolType;
        }

        /// <summary>
        /// Symbol type. 
        /// Symbol2D, Symbol2DAdditional.
        /// </summary>
        [XmlIgnore]
        public string SymbolType { get; set; }

        /// <summary>
        /// Symbol Id.
        /// </summary>
        [XmlIgnore]
        public string Id { get; set; }

        /// <summary>
        /// RFA file with .rfa extension.
        /// </summary> 
        [XmlIgnore]
        public string RfaFilename { get; set; }

        /// <summary>
        /// Symbol belongs to the series with this Id.
        /// </summary>
        [XmlIgnore]
        public string SeriesId { get; set; }

        /// <summary>
        /// Raw geometry model bytes, kept only in memory and never written to XML.
        /// </summary>
        [XmlIgnore]
        public byte[] GmModelData { get; set; }

        /// <summary>
        /// Symbol2D description.
        /// </summary>
        [XmlIgnore]
        public string Description { get; set; }

    }
}
