/*
 * Models a pump read from XML as a list of variants. Exactly which variant is selected is found by
 * scanning for the one whose Selected text is "1". It reports its data source and its statistics
 * class through the interfaces it implements. DatabaseDataSource is never read from the XML and
 * keeps its default unless code sets it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelviLix.Plugins.Statistics;

namespace BelviLix.Plugins.Models.Pump
{
   [XmlRoot("pump")]
    public class Pump : DBCommon, ITempDatabaseDataSource, IStatistics
    {
        [XmlArray("variants")]
        [XmlArrayItem(Type = typeof(PumpVariant), ElementName = "variant")]
        public List<PumpVariant> Variants { get; set; }
        
        /// <summary>
        /// Is not part of the XML and defaults to ObjectOnly. GetTempDatabaseDataSource returns it.
        /// </summary>
        [XmlIgnore] public TempDatabaseDataSource DatabaseDataSource { get; set; } = TempDatabaseDataSource.ObjectOnly;
        
        public Pump()
        {
            Variants = new List<PumpVariant>();
        }
        
        public TempDatabaseDataSource GetTempDatabaseDataSource()
        {
            return DatabaseDataSource;
        }

        /// <summary>
        /// Returns the first variant with Selected equal to "1", or null when none matches.
        /// </summary>
        public PumpVariant GetSelectedVariant()
        {
            return Variants.Find(variant => variant.Selected == "1");
        }
        
        /// <summary>
        /// Needs a selected variant. With none, GetSelectedVariant returns null and this call
        /// throws, as does GetSelectedVariantProductCodeAll.
        /// </summary>
        public string GetSelectedVariantId()
        {
            return GetSelectedVariant().ID;
        }
        
        public string GetSelectedVariantProductCodeAll()
        {
            return GetSelectedVariant().GetProductCodeAll();
        }

        public List<string> GetDatabaseVariantIdList()
        {
            return Variants.Select(variant => variant.ID).ToList();
        }

        /// <summary>
        /// Returns the Class value inherited from DBCommon.
        /// </summary>
        public string StatisticsProductClass()
        {
            return Class;
        }

        public string StatisticsCustomClass()
        {
            return string.Empty;
        }
    }
}
