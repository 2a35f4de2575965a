namespace CA.Core.ComComponents
{
    using System;
    using System.Diagnostics;
    using System.Globalization;

    using Microsoft.Win32;

    /// <summary>
    /// Defines COM Class component
    /// </summary>
    public class ComClass
    {
        /// <summary>
        /// COM class identifier
        /// </summary>
        private readonly Guid clsid;

        /// <summary>
        /// Registration indicator
        /// </summary>
        private RegistrationStatus registrationStatus;

        /// <summary>
        /// COM class name according to registry
        /// </summary>
        private string registryName;

        /// <summary>
        /// COM dll file absolute path according to registry
        /// </summary>
        private string filePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComClass"/> class.
        /// </summary>
        /// <param name="clsid">COM component CLSID</param>
        public ComClass(Guid clsid)
        {
            this.clsid = clsid;
            this.registrationStatus = RegistrationStatus.Unknown;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComClass"/> class.
        /// </summary>
        /// <param name="clsid">COM component CLSID</param>
        public ComClass(string clsid)
            : this(new Guid(clsid))
        {
        }

        /// <summary>
        /// Gets CLSID of the COM component
        /// </summary>
        public Guid Clsid
        {
            get
            {
                return this.clsid;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the COM component is registered in the registry
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                // The registry is read only on first access; later changes need an explicit
                // RereadRegistration.
                if (this.registrationStatus == RegistrationStatus.Unknown)
                {
                    this.RereadRegistration();
                }

                return this.registrationStatus == RegistrationStatus.Registered;
            }
        }

        /// <summary>
        /// Gets name of the COM component according to registry
        /// </summary>
        public string RegistryName
        {
            get
            {
                this.CheckRegistrationStatus();

                return this.registryName;
            }
        }

        /// <summary>
        /// Gets path to file of the COM component according to registry
        /// </summary>
        public string FilePath
        {
            get
            {
                this.CheckRegistrationStatus();

                return this.filePath;
            }
        }

        /// <summary>
        /// Gets version of the COM component according to registry
        /// </summary>
        public string FileVersion
        {
            get
            {
                this.CheckRegistrationStatus();

                // Needs a registered class with a readable file path; GetVersionInfo throws if the
                // file is not found.
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(this.filePath);
                return string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}", fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
            }
        }

        /// <summary>
        /// Rereads the COM component registration status from registry
        /// </summary>
        public void RereadRegistration()
        {
            // Builds a key such as CLSID\{ba7a56eb-...}; the doubled braces give literal braces
            // around the default Guid format.
            var subkeyPath = string.Format(CultureInfo.InvariantCulture, @"CLSID\{{{0}}}", this.clsid);
            using (var clsidRootKey = Registry.ClassesRoot.OpenSubKey(subkeyPath))
            {
                if (clsidRootKey != null)
                {
                    // Passing null reads the key's default value, which may be absent and yield
                    // null.
                    this.registryName = (string)clsidRootKey.GetValue(null);
                    var serverRootKey = clsidRootKey.OpenSubKey(@"InprocServer32");
                    if (serverRootKey == null)
                    {
                        throw new MemberAccessException(string.Format(CultureInfo.InvariantCulture, "Corrupted COM class registration. Cannot read registry key {0}\\InprocServer32", clsidRootKey.Name));
                    }

                    this.filePath = (string)serverRootKey.GetValue(null);
                    // Set only after InprocServer32 was read, so a broken entry stays Unknown.
                    this.registrationStatus = RegistrationStatus.Registered;
                }
                else
                {
                    this.registrationStatus = RegistrationStatus.NotRegistered;
                }
            }
        }

        private void CheckRegistrationStatus()
        {
            if (this.registrationStatus == RegistrationStatus.Unknown)
            {
                this.RereadRegistration();
            }

            // An unregistered class makes every property except IsRegistered and Clsid throw.
            if (this.registrationStatus == RegistrationStatus.NotRegistered)
            {
                throw new MemberAccessException("COM class is not registered");
            }
        }

        /// <summary>
        /// COM class registration indicator
        /// </summary>
        private enum RegistrationStatus
        {
            /// <summary>
            /// Default value, indicating that the registration status is unknown
            /// </summary>
            Unknown,

            /// <summary>
            /// Indicates that the class is registered
            /// </summary>
            Registered,

            /// <summary>
            /// Indicates that the class is not registered
            /// </summary>
            NotRegistered
        }
    }
}
