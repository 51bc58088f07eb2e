/*
 * Names a family file together with its FamilyType.
 */
namespace BelviLix.Plugins.Models.Provision
{
    public class FamilyInfo
    {
        public string Name { get; set; }
        
        public string FilePath { get; set; }
        
        public FamilyType Type { get; set; }
    }
}
