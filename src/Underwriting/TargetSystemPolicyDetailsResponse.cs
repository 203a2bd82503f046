/*
 * Serialisable snapshot of a policy header for a target system. It holds identifiers, product
 * code, version and stage, dates, underwriting year, authorisation and signing states, and signed
 * line and order percentages.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TeldeLix.Underwriting
{
    [DataContract]
    public class TargetSystemPolicyDetailsResponse
    {
        [DataMember]
        public long HeaderID { get; set; }

        [DataMember]
        public string HeaderReference { get; set; }

        [DataMember]
        public string InsuranceMarketHeaderReference { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        /// <summary>
        /// The product version ID is carried as a string, not as a number.
        /// </summary>
        [DataMember]
        public string ProductVersionID { get; set; }

        [DataMember]
        public string ProductStage { get; set; }

        /// <summary>
        /// The inception, expiry and first statement dates are strings, so their format is set by
        /// whatever fills them, and receivers must parse them.
        /// </summary>
        [DataMember]
        public string InceptionDate { get; set; }

        [DataMember]
        public string ExpiryDate { get; set; }

        [DataMember]
        public short? UnderwritingYear { get; set; }

        [DataMember]
        public string FirstStatementDate { get; set; }

        /// <summary>
        /// The status and type fields, like the underwriting year, are nullable shorts, so an unset
        /// value is sent as null rather than zero.
        /// </summary>
        [DataMember]
        public Nullable<short> HeaderAuthorisationStatus { get; set; }

        [DataMember]
        public Nullable<short> HeaderAuthorisationType { get; set; }

        [DataMember]
        public Nullable<short> HeaderSigningStatus { get; set; }

        /// <summary>
        /// The percentages are nullable decimals, so a missing signed line or order is
        /// distinguishable from zero.
        /// </summary>
        [DataMember]
        public Nullable<decimal> SignedLinePercent { get; set; }

        [DataMember]
        public Nullable<decimal> SignedOrderPercent { get; set; }
    }
}
