/*
 * Provides the self-signed remoting certificate, identified by a subject name built from the
 * machine name. The default certificate is looked up in the My store by that subject. When it is
 * absent, a new one is generated with a ten-year validity and subject alternative names covering
 * local IPv4 addresses, valid host names and both loopbacks. Generation writes PFX bytes to a
 * temporary file, loads them with the requested key storage flags and deletes the file. A separate
 * method always creates a fresh user-key certificate with the same subject for client validation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Remoting.Common;
using CA.Core.Net;
using CA.Core.OS;

namespace CA.Core.Certificates.Private
{
    public class RemotingCertificateService : IRemotingCertificateService
    {
        /// <summary>
        /// Added to DateTime.UtcNow at creation, so a certificate made now expires exactly 3650
        /// days later, whatever the leap years.
        /// </summary>
        private const int ValidityDays = 3650; //Days / 10 years

        private readonly string remotingCertificateName;
        private readonly ICertificateStore certificateStore;
        private readonly INetworkConfigurationInformationService networkConfigurationInformationService;

        public RemotingCertificateService(ICertificateStore certificateStore, 
            ISystemInformationService systemInformationService,
            INetworkConfigurationInformationService networkConfigurationInformationService)
        {
            this.certificateStore = certificateStore;
            this.networkConfigurationInformationService = networkConfigurationInformationService;
            // The subject is the machine name plus a fixed suffix behind a CN= prefix; lookups and
            // removals match on this exact string.
            remotingCertificateName = "CN=" + systemInformationService.MachineName + ".telvonex.remoting";
        }

        public X509Certificate2 GetRemotingCertificate()
        {
            try
            {
                // Non-fatal failures are logged and rethrown unchanged, so callers still see the
                // original exception.
                return GetOrCreateDefaultRemotingCertificate();
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Error("Failed to get stored certificate {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Remove remoting certificate in Certificate store
        /// Next GetStoredServerCertificate will create new one
        /// </summary>
        public void RemoveRemotingCertificateFromCertificateStore()
        {
            // Only the certificate returned for the subject name is removed, and the result of
            // TryRemoveCertificate is not checked.
            var storedRemotingCertificate = certificateStore.GetCertificateBySubjectNameOrDefault(StoreName.My, remotingCertificateName);

            if (storedRemotingCertificate == null)
            {
                Log.Info($"Could not find any existing remoting certificate to remove.");
                return;
            }

            Log.Info($"Removing remoting certificate with thumbprint '{storedRemotingCertificate.Thumbprint}'");
            certificateStore.TryRemoveCertificate(StoreName.My, storedRemotingCertificate);
        }

        public string GetDefaultRemotingSubjectName()
        {
            return remotingCertificateName;
        }

        public X509Certificate2 CreateRemotingCertificateForClientValidation()
        {
            var storageFlags = X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet;
            // Always creates a new certificate without consulting the store; its key goes to the
            // user key set and is not marked exportable.
            return CreateSelfSignCertificate(remotingCertificateName, DateTime.UtcNow, DateTime.UtcNow.AddDays(ValidityDays), storageFlags);
        }

        private X509Certificate2 GetOrCreateDefaultRemotingCertificate()
        {
            // A stored certificate with this subject wins, so its validity window and addresses
            // date from when it was first generated.
            var storedRemotingCertificate = certificateStore.GetCertificateBySubjectNameOrDefault(StoreName.My, remotingCertificateName);

            if (storedRemotingCertificate != null)
            {
                Log.Info($"Returning existing remoting certificate with thumbprint '{storedRemotingCertificate.Thumbprint}'");
                return storedRemotingCertificate;
            }

            // The default certificate uses the machine key set, exportable and persisted, in
            // contrast to the user key set used for client validation.
            var storageFlags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet;
            var newRemotingCertificate = CreateSelfSignCertificate(
                remotingCertificateName, DateTime.UtcNow, DateTime.UtcNow.AddDays(ValidityDays), storageFlags);

            Log.Info($"Created new remoting certificate with thumbprint '{newRemotingCertificate.Thumbprint}'");
            return newRemotingCertificate;
        }

        private X509Certificate2 CreateSelfSignCertificate(string x500Name, DateTime startDateUtc, DateTime endDateUtc, X509KeyStorageFlags storageFlags)
        {
            IList<EndPoint> serverAddresses = GetServerAddresses();
            var rawData = WinCryptCertificate.CreateSelfSignCertificatePfx(x500Name, startDateUtc, endDateUtc, null, serverAddresses);
            var tempFilePath = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(tempFilePath, rawData);

                // The certificate is loaded from the temp file with an empty password and the
                // caller's flags; the finally block deletes the file whether loading succeeds or
                // throws.
                return new X509Certificate2(tempFilePath, "", storageFlags);
            }
            finally
            {
                try
                {
                    // A failed delete is only logged, so it never hides the certificate result or
                    // the loading exception.
                    File.Delete(tempFilePath);
                }
                catch (Exception e) when (e.IsNotFatal())
                {
                    Log.Error("Unable to delete the temp file used for the certificate. Exception: {0}", e);
                }
            }
        }

        private IList<EndPoint> GetServerAddresses()
        {
            // Addresses are gathered in order: local IPv4 addresses, then the host name and
            // localhost if valid, then the IPv4 and IPv6 loopbacks, all with port 0.
            var serverAdresses = GetLocalIpEndpoints();

            if (VerifyHostname(networkConfigurationInformationService.Hostname))
            {
                serverAdresses.Add(new DnsEndPoint(networkConfigurationInformationService.Hostname, 0));
            }

            if (VerifyHostname(networkConfigurationInformationService.LocalHost))
            {
                serverAdresses.Add(new DnsEndPoint(networkConfigurationInformationService.LocalHost, 0));
            }

            serverAdresses.Add(new IPEndPoint(networkConfigurationInformationService.LoopBack, 0));
            serverAdresses.Add(new IPEndPoint(networkConfigurationInformationService.IPv6Loopback, 0));

            foreach (var address in serverAdresses)
            {
                Log.Info("Found following addresses on local network: {0}", address);
            }


            return serverAdresses;
        }

        private static List<EndPoint> GetLocalIpEndpoints()
        {
            try
            {
                // Only IPv4 addresses of the resolved local host are kept. Resolution failures are
                // logged and give an empty list, so the certificate still gets its names and
                // loopbacks.
                return Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .Where(ipAddress => ipAddress.AddressFamily == AddressFamily.InterNetwork)
                .Select(ip => (EndPoint)new IPEndPoint(ip, 0))
                .ToList();
            }
            catch (SocketException e)
            {
                Log.Warn($"Failed to resolve the local IP addresses for the certificate. {e}");
                return new List<EndPoint>();
            }
            catch (ArgumentException e)
            {
                Log.Warn($"Failed to resolve the local IP addresses for the certificate. {e}");
                return new List<EndPoint>();
            }
        }

        private static bool VerifyHostname(string hostName)
        {
            // Null, empty or whitespace names are skipped with a warning rather than added.
            if (string.IsNullOrWhiteSpace(hostName))
            {
                Log.Warn("Skipping empty host name when creating the certificate subject alternative names.");
                return false;
            }

            // The converted result of GetAscii is discarded; the call only validates, and the
            // ArgumentException it throws for an invalid name makes the method return false.
            try
            {
                // Validate the input to secure we trust the content of hostname
                new IdnMapping().GetAscii(hostName);
                return true;
            }
            catch (ArgumentException e)
            {
                Log.Warn($"Skipping host name '{hostName}' when creating the certificate subject alternative names, it is not a valid DNS name. {e}");
                return false;
            }
        }
    }
}
