/*
 * Represents a failed certificate authority health check as a status event. It carries free-text
 * details, a validation status and a third-party flag, all marked for JSON. Equality and hashing
 * compare those three values, and ToString returns the same text as the log message.
 */
using System;
using CA.Core.Text;
using Newtonsoft.Json;

namespace CA.Core.ServiceControlCommunication.Messages
{
	[Serializable]
    public class CertificateAuthorityHealthCheckFailedStatusEvent : ServerStatusEvent
    {
		[JsonProperty]
		public string Details { get; set; } = string.Empty;
		
		[JsonProperty]
		public CertificateAuthorityValidationStatus ValidationStatus { get; set; }
        
        [JsonProperty]
        public bool IsThirdPartyCertificateAuthority { get; set; }

		public override string CreateLogMessage()
		{
			// The three name=value pieces use nameof, so renaming a property also renames its
			// label in the log text.
			return Txt.I($"[{nameof(CertificateAuthorityHealthCheckFailedStatusEvent)}: {nameof(ValidationStatus)}={this.ValidationStatus}, ",
			               $"{nameof(this.Details)}={Details}, ",
			               $"{nameof(IsThirdPartyCertificateAuthority)}={IsThirdPartyCertificateAuthority}]");
		}

		public override string ToString()
		{
			return CreateLogMessage();
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;

			if (ReferenceEquals(this, obj)) return true;

			// The runtime types are compared exactly, so an instance of a subclass never equals an
			// instance of this class.
			if (obj.GetType() != GetType()) return false;

			return Equals((CertificateAuthorityHealthCheckFailedStatusEvent)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = this.ValidationStatus.GetHashCode();
				// The hash mixes by multiply-and-xor inside unchecked, so overflow wraps. With h
				// the ValidationStatus hash, the result is ((h*397) ^ detailsHash)*397 ^ flagHash.
				// A null Details adds 0, and the ordinal string hash agrees with the ordinal ==
				// used in Equals.
				hashCode = (hashCode * 397) ^ (Details != null ? Details.GetHashCode(StringComparison.Ordinal) : 0);
				hashCode = (hashCode * 397) ^ IsThirdPartyCertificateAuthority.GetHashCode();
				return hashCode;
			}
		}

		protected bool Equals(CertificateAuthorityHealthCheckFailedStatusEvent other)
		{
			return base.Equals(other) && 
			       this.ValidationStatus == other.ValidationStatus && 
			       Details == other.Details &&
			       IsThirdPartyCertificateAuthority == other.IsThirdPartyCertificateAuthority;
		}
	}
}
