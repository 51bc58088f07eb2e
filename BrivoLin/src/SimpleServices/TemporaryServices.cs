using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoLin.SimpleServices
{
    /// <summary>
    /// Verwendet die dispose-Funktion des IDisposable-Interfaces um zeitweise
    /// Services registrieren zu können.
    /// </summary>
    public class TemporaryServices : IDisposable
    {
        // ServiceProvider, bei dem die Services registriert und wieder
        // deregistriert werden.
        private ServiceProvider provider;

        // Liste mit den verwendeten Services
        private ICollection<string> serviceIds;

        /// <summary>
        /// 1 Service Ctor
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="serviceId"></param>
        /// <param name="service"></param>
        public TemporaryServices
            (ServiceProvider provider
            , string serviceId
            , IService service)
        {
            if (provider == null) { throw new ArgumentException("provider is null"); }
            if (service == null) { throw new ArgumentException("service is null"); }

            this.provider = provider;
            // Add throws for an empty or duplicate id, and then the object is never created, so
            // nothing is removed later.
            this.provider.Add(serviceId, service);
            this.serviceIds = new List<string>();
            this.serviceIds.Add(serviceId);
        }

        /// <summary>
        /// Multiple Services Ctor
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="services"></param>
        public TemporaryServices
            (ServiceProvider provider
            , IEnumerable<ServiceInfo> services)
        {
            if (provider == null) { throw new ArgumentException("provider is null"); }

            this.provider = provider;
            this.serviceIds = null;

            // Der eigentliche Service muss nicht vorhanden sein
            if (services != null)
            {
                // If adding fails partway, the services already added stay registered, because the
                // ids are never recorded.
                this.provider.Add(services);
                // The sequence is enumerated a second time here; it has to return the same items
                // both times.
                this.serviceIds = services.Select(s => s.Id).ToList();
            }
        }

        /// <summary>
        /// Bietet die Möglichkeit, deklarierte Resourcen zu löschen.
        /// </summary>
        public void Dispose()
        {
            // Genau einmal die RessourceIds abbauen
            if (this.serviceIds != null)
            {
                foreach (string id in this.serviceIds)
                {
                    this.provider.Remove(id);
                }

                // Clearing the list makes a second Dispose do nothing. Services registered with
                // the same ids by others after this point are not touched.
                this.serviceIds = null;
            }
        }

    } // TemporaryServices
}
