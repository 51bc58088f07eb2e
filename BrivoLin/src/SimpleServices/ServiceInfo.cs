namespace BrivoLin.SimpleServices
{
    /// <summary>
    /// Diese Klasse kapselt die Informationen zu einem Service.
    /// Dabei handelt es sich um einen eindeutigen Bezeichner sowie
    /// die Serviceklasse.
    /// </summary>
    public class ServiceInfo
    {
        private readonly string id;
        private readonly IService service;

        /// <summary>
        /// Erzeugt ein neues Serviceinfo-Objekt.
        /// </summary>
        /// <param name="id">Bezeichner zum Auffinden des Services.</param>
        /// <param name="service">Instanz des eigentlichen Handlers; nicht null</param>
        public ServiceInfo(string id, IService service)
        {
            if (service == null)
            {
                // A null id is accepted here; it is rejected only when the ServiceInfo is added to
                // a ServiceProvider.
                throw new System.ArgumentException("service is null");
            }

            this.id = id;
            this.service = service;
        }

        /// <summary>
        /// Liefert den Bezeichner für den Service.
        /// </summary>
        public string Id
        {
            // Used as the dictionary key in ServiceProvider, so it must not be changed after
            // registration.
            get { return this.id; }
        }

        /// <summary>
        /// Liefert das Service-Objekt zum Id
        /// </summary>
        public IService Service
        {
            get { return this.service; }
        }
    }
}
