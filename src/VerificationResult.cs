/*
 * Holds nine Int32 outcome fields of a Bioseal verification as a serializable value type. The
 * fields are filled either from nine separate values or by copying another instance, and two
 * instances are compared field by field through IEquatable. Being a struct, every assignment or
 * pass by value already gives an independent copy of all nine fields.
 */
using System;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Bioseal validation result.
    /// </summary>
    [Serializable]
    public struct VerificationResult : IEquatable<VerificationResult>
    {
        /// <summary>
        /// The fields are public, mutable Int32 values, not bool; nothing here limits or interprets
        /// them, so any Int32 is stored and compared as is. A new field must also be set in both
        /// constructors and compared in Equals, or copies and equality will ignore it.
        /// </summary>
        public Int32 CertificationChainVerified;
        public Int32 GovernanceValid;
        public Int32 LotlGovernanceValid;
        public Int32 TslGovernanceValid;
        public Int32 ManifestGovernanceValid;
        public Int32 VdsNotExpired;
        public Int32 VdsSignatureVerified;
        public Int32 CaCertificateVerified;
        public Int32 SigningCertificateUsageAuthorized;

        /// <summary>
        /// Arguments map one to one onto the fields in declaration order; swapping two of these
        /// same-typed arguments still compiles, so call sites must follow this order.
        /// </summary>
        public VerificationResult(Int32 certificationChainVerified,
                                  Int32 governanceValid,
                                  Int32 lotlGovernanceValid,
                                  Int32 tslGovernanceValid,
                                  Int32 manifestGovernanceValid,
                                  Int32 vdsNotExpired,
                                  Int32 vdsSignatureVerified,
                                  Int32 caCertificateVerified,
                                  Int32 signingCertificateUsageAuthorized)
        {
            this.CertificationChainVerified = certificationChainVerified;
            this.GovernanceValid = governanceValid;
            this.LotlGovernanceValid = lotlGovernanceValid;
            this.TslGovernanceValid = tslGovernanceValid;
            this.ManifestGovernanceValid = manifestGovernanceValid;
            this.VdsNotExpired = vdsNotExpired;
            this.VdsSignatureVerified = vdsSignatureVerified;
            this.CaCertificateVerified = caCertificateVerified;
            this.SigningCertificateUsageAuthorized = signingCertificateUsageAuthorized;
        }

        /// <summary>
        /// Gives the same result as plain struct assignment, since every field is a value-typed
        /// Int32.
        /// </summary>
        public VerificationResult(VerificationResult verificationResult)
        {
            this.CertificationChainVerified = verificationResult.CertificationChainVerified;
            this.GovernanceValid = verificationResult.GovernanceValid;
            this.LotlGovernanceValid = verificationResult.LotlGovernanceValid;
            this.TslGovernanceValid = verificationResult.TslGovernanceValid;
            this.ManifestGovernanceValid = verificationResult.ManifestGovernanceValid;
            this.VdsNotExpired = verificationResult.VdsNotExpired;
            this.VdsSignatureVerified = verificationResult.VdsSignatureVerified;
            this.CaCertificateVerified = verificationResult.CaCertificateVerified;
            this.SigningCertificateUsageAuthorized = verificationResult.SigningCertificateUsageAuthorized;
        }

        /// <summary>
        /// Equal only when all nine fields match exactly; for example, results with VdsNotExpired 1
        /// and 0 but all else the same compare unequal. The &amp;&amp; chain stops at the first
        /// field that differs.
        /// </summary>
        public bool Equals(VerificationResult verificationResult)
        {
            return this.CertificationChainVerified == verificationResult.CertificationChainVerified
                && this.GovernanceValid == verificationResult.GovernanceValid
                && this.LotlGovernanceValid == verificationResult.LotlGovernanceValid
                && this.TslGovernanceValid == verificationResult.TslGovernanceValid
                && this.ManifestGovernanceValid == verificationResult.ManifestGovernanceValid
                && this.VdsNotExpired == verificationResult.VdsNotExpired
                && this.VdsSignatureVerified == verificationResult.VdsSignatureVerified
                && this.CaCertificateVerified == verificationResult.CaCertificateVerified
                && this.SigningCertificateUsageAuthorized == verificationResult.SigningCertificateUsageAuthorized;
        }
    }
}
