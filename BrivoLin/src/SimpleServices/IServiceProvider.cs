using System.Collections.Generic;

namespace BrivoLin.SimpleServices
{
    /// <summary>
    /// Registriert Services unter einem Bezeichner und liefert sie wieder.
    /// </summary>
    public interface IServiceProvider
    {
        void Add(string id, IService service);

        void Add(ServiceInfo service);

        void Add(IEnumerable<ServiceInfo> services);

        void Remove(string id);

        bool Contains(string id);

        void Clear();

        IService GetService(string id);
    }
}
