/*
 * Wraps a device hardware identifier and always holds it in upper case. The text before the first
 * dot is the primary identifier, and anything after the dot marks a secondary one. Equality,
 * hashing and primary matching all use this normalized string.
 */
using System;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using JetBrains.Annotations;

namespace CA.Core.Firmware
{
    public class HardwareId
    {

        private readonly string hardwareId;

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareId"/> class.
        /// </summary>
        /// <param name="hardwareId">The device hardware identifier.</param>
        public HardwareId([NotNull]string hardwareId)
        {
            Parameter.RequiresNotNullOrWhiteSpace(hardwareId);

            // Input that is already upper case is stored as is. Otherwise a warning is logged and
            // the upper-cased form is stored, so ab12 and AB12 end up as equal values.
            if (hardwareId.Equals(hardwareId.ToUpperInvariant()))
            {
                this.hardwareId = hardwareId;
                return;
            }

            Log.Warn("Hardware identifier shall be upper case. Found {0}.", hardwareId);
            this.hardwareId = hardwareId.ToUpperInvariant();
        }

        public bool IsPrimary
        {
            get { return this.hardwareId.IndexOf('.') == -1; }
        }

        public HardwareId GetPrimary()
        {
            int index = this.hardwareId.IndexOf('.');
            // Builds a new instance from the text before the first dot, so AB12.3 gives AB12. A
            // primary identifier yields a new instance with the same text.
            return new HardwareId(this.IsPrimary ? this.hardwareId : this.hardwareId.Substring(0, index ));
        }

        public bool IsPrimaryIdEqual([NotNull]HardwareId otherHardwareId)
        {
            if (otherHardwareId == null)
            {
                throw new ArgumentNullException("otherHardwareId");
            }

            // Compares the two primaries, so AB12.1 and ab12.2 match, because both normalize to
            // AB12.
            return this.GetPrimary().hardwareId == otherHardwareId.GetPrimary().hardwareId;
        }

        public override int GetHashCode()
        {
            return this.hardwareId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var candidate = obj as HardwareId;
            if (candidate == null)
            {
                return false;
            }

            return candidate.hardwareId == this.hardwareId;
        }

        public override string ToString()
        {
            return this.hardwareId;
        }
    }
}
