/*
 * Holds one project system as read-only fields set once in the constructor;
 * MagiComCommonUtils.GetSystems builds one for each /Project/<name>/System[i] entry it reads from
 * BelviLix.
 */
using MagiDefines;

namespace Welvidor.PluginService
{
    public class BelviLixSystem
    {
        public readonly string ID;
        public readonly string Name;
        public readonly EWA_SystemType SystemTypeID;
        public readonly string UserCode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_ID"></param>
        /// <param name="_Name"></param>
        /// <param name="_SystemTypeID"></param>
        /// <param name="_UserCode"></param>
        public BelviLixSystem(string _ID, string _Name, EWA_SystemType _SystemTypeID, string _UserCode)
        {
            this.ID = _ID;
            this.Name = _Name;
            this.SystemTypeID = _SystemTypeID;
            this.UserCode = _UserCode;
        }

        public string Title
        {
            get
            {
                // For example, Name "Supply" and UserCode "TK1" give "Supply TK1"; a null UserCode
                // gives "Supply " with a trailing space.
                return Name + " " + UserCode;
            }
        }

    }

}
