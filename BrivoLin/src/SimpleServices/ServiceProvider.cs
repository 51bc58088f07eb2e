using System.Collections.Generic;

namespace BrivoLin.SimpleServices
{
    /// <summary>
    ///   Einfacher Service-Provider. Bietet die Möglichkeit, sich Handlerfunktionen 
    ///   unter einem Bezeichner zu registrieren und diese später wieder abzufragen.
    /// </summary>
    public class ServiceProvider
        : IServiceProvider
    {
        /// <summary>Der eine Provider innerhalb eines Fensters</summary>
        private static ServiceProvider defaultProvider;

        /// <summary>
        ///   Bietet eine Zuordnung zwischen dem eindeutigen Bezeichner eines Services
        ///   und dessen Handler
        /// </summary>
        private Dictionary<string, ServiceInfo> services
            = new Dictionary<string, ServiceInfo>();

        /// <summary>
        /// Erzeugt ein neues Provider-Objekt.
        /// </summary>
        public ServiceProvider()
        {}

        public ServiceProvider(IEnumerable<ServiceInfo> services)
        {
            // The same rules apply as for Add: duplicate ids throw, and items already added before
            // the duplicate stay registered.
            Add(services);
        }

        /// <summary>
        /// Liefert den einen Provider innerhalb der Anwendung.
        /// </summary>
        public static ServiceProvider Default
        {
            get
            {
                // Lazy and not thread-safe; it is meant to be used only from the UI thread.
                if (defaultProvider == null)
                {
                    defaultProvider = new ServiceProvider();
                }

                return defaultProvider;
            }
        }

        /// <summary>
        /// Fügt ein neues ServiceInfo-Objekt zur Liste hinzu. Existiert der Bezeichner
        /// bereits wird eine Exception ausgelöst.
        /// </summary>
        /// <param name="id">Bezeichner des Services, darf nicht leer sein</param>
        /// <param name="service">Handledinformationen; nicht null</param>
        public void Add(string id, IService service)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new System.ArgumentException("id is null or empty");
            }

            if (service == null)
            {
                throw new System.ArgumentException("service is null");
            }

            // Explicit check, so a duplicate id raises InvalidOperationException with the id in
            // the message instead of the dictionary's ArgumentException.
            if (this.Contains(id))
            {
                // Ein Service mit gleichem Bezeichner ist bereits vorhanden
                throw new System.InvalidOperationException
                  ("The collection already contains the service with this id ("
                  + id + ")");
            }

            this.services.Add(id, new ServiceInfo(id, service));
        }

        /// <summary>
        /// Fügt einen neuen Service hinzu. Existiert der Bezeichner bereits
        /// wird eine Exception geworden.
        /// </summary>
        /// <param name="service">Serviceinformationen; nicht null</param>
        public void Add(ServiceInfo service)
        {
            if (service == null)
            {
                throw new System.ArgumentException("service is null");
            }

            if (string.IsNullOrEmpty(service.Id))
            {
                throw new System.ArgumentException("Service id is null or empty");
            }

            if (this.Contains(service.Id))
            {
                // Ein Service mit gleichem Bezeichner ist bereits vorhanden
                throw new System.InvalidOperationException
                  ("The collection already contains the service with this id ("
                  + service.Id + ")");
            }

            // The ServiceInfo is stored as it is; its Id decides the key.
            this.services.Add(service.Id, service);
        }

        /// <summary>
        /// Fügt mehrere neue Services hinzu. Existieren Bezeichner bereits
        /// wird wird eine Exceptoin geworfen.
        /// </summary>
        /// <param name="services">Liste mit den einzelnen Servicekapseln</param>
        public void Add(IEnumerable<ServiceInfo> services)
        {
            if (services == null)
            {
                throw new System.ArgumentException("services is null");
            }

            // Not atomic: if an item fails, the earlier items stay registered.
            foreach (ServiceInfo service in services)
            {
                this.Add(service);
            }
        }

        /// <summary>
        /// Entfernt einen Service
        /// </summary>
        /// <param name="id">Bezeichner des Services</param>
        public void Remove(string id)
        {
            // An unknown id is ignored. A null id throws ArgumentNullException from the
            // dictionary.
            this.services.Remove(id);
        }

        /// <summary>
        /// Prüft, ob ein bestimmter Service registriert ist.
        /// </summary>
        /// <param name="id">Bezeichner des Services</param>
        /// <returns>false, falls kein Service mit diesem Bezeichner bekannt ist </returns>
        public bool Contains(string id)
        {
            return this.services.ContainsKey(id);
        }

        /// <summary>
        /// Löscht alle registrierten Services.
        /// </summary>
        public void Clear()
        {
            this.services.Clear();
        }

        /// <summary>
        /// Liefert den Service zum Bezeichner
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Service-Objekt oder null falls unbekannt</returns>
        public IService GetService(string id)
        {
            ServiceInfo service = null;

            // TryGetValue throws for a null id; an unknown id returns null.
            if (!this.services.TryGetValue(id, out service))
            {
                service = null;
            }

            return (service != null)
                ? service.Service
                : null;
        }
    }
}
