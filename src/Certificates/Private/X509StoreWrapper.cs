/*
 * Forwards each call to one X509Store created for the given name and location; disposing the
 * wrapper disposes that store.
 */
using System.Security.Cryptography.X509Certificates;

namespace CA.Core.Certificates.Private
{
    internal class X509StoreWrapper : IX509StoreWrapper
    {
        private readonly X509Store store;

        public X509StoreWrapper(StoreName storeName, StoreLocation storeLocation)
        {
            store = new X509Store(storeName, storeLocation);
        }

        public X509Certificate2Collection Certificates => store.Certificates;
        /// <summary>
        /// The store must be opened with suitable flags, such as ReadWrite, before Add, Remove or
        /// RemoveRange can change it.
        /// </summary>
        public void Open(OpenFlags openFlags)
        {
            store.Open(openFlags);
        }

        public void Add(X509Certificate2 certificate)
        {
            store.Add(certificate);
        }

        public void RemoveRange(X509Certificate2Collection certificates)
        {
            store.RemoveRange(certificates);
        }

        public void Remove(X509Certificate2 certificate)
        {
            store.Remove(certificate);
        }

        public void Dispose()
        {
            store.Dispose();
        }
    }
}
