using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace sup_wermonitor
{
    /// <summary>
    /// Legacy ServicePointManager policy hook that decides per request whether the server
    /// certificate is accepted.
    /// </summary>
    public class CertificateValidator : ICertificatePolicy
    {
        /// <summary>
        /// certificateProblem carries 0 or a Winerror code. Only CertVALID is accepted, and every
        /// other code, CertEXPIRED and unlisted ones included, is rejected.
        /// </summary>
        public bool CheckValidationResult(
                 ServicePoint srvPoint,
                 X509Certificate certificate,
                 WebRequest request,
                 int certificateProblem)
        {
            bool valid = false;
            //Return true only if the server certificate is valid; an expired one is refused.
            if (certificateProblem
                    == (int)CertProblem.CertVALID)
            {
                valid = true;
            }
            else if (certificateProblem == (int)CertProblem.CertEXPIRED)
            {
                valid = false;
            }

            return valid;
        }

        // Selected error codes from Winerror.h.
        public enum CertProblem
        {
            /// <summary>
            /// Values are signed Int32 forms of HRESULTs, so they compare directly with
            /// certificateProblem.
            /// </summary>
            CertVALID = 0,
            CertEXPIRED = -2146762495,
            CertVALIDITYPERIODNESTING = -2146762494,
            CertROLE = -2146762493,
            CertPATHLENCONST = -2146762492,
            CertCRITICAL = -2146762491,
            CertPURPOSE = -2146762490,
            CertISSUERCHAINING = -2146762489,
            CertMALFORMED = -2146762488,
            CertUNTRUSTEDROOT = -2146762487,
            CertCHAINING = -2146762486,
            CertREVOKED = -2146762485,
            CertUNTRUSTEDTESTROOT = -2146762484,
            CertREVOCATION_FAILURE = -2146762483,
            CertCN_NO_MATCH = -2146762482,
            CertWRONG_USAGE = -2146762481,
            CertUNTRUSTEDCA = -2146762480
        }

        public static string[] certificates;
    }
}
