using System;

namespace galnerix.Bioseal
{
    /// <summary>
    /// Thrown by every wrapper when a native call returns a non-zero code. The code is kept in
    /// HResult, and the message names it: the BiosealError member for -1, -2 and -8000 to -8999,
    /// the LicenseError member for -100 to -999, else the number itself.
    /// </summary>
    public class BiosealException : Exception
    {
        public BiosealException(int errorCode)
            : base(Describe(errorCode))
        {
            HResult = errorCode;
        }

        private static string Describe(int errorCode)
        {
            string name = null;
            if (errorCode == (int)BiosealError.InsufficientBuffer || errorCode == (int)BiosealError.ObjectDoesNotExist
                || (errorCode <= (int)BiosealError.Base && errorCode >= (int)BiosealError.Minimum))
            {
                name = Enum.GetName(typeof(BiosealError), errorCode);
            }
            else if (errorCode <= (int)LicenseError.Base && errorCode >= (int)LicenseError.Minimum)
            {
                name = Enum.GetName(typeof(LicenseError), errorCode);
            }
            return name == null ? $"Bioseal error {errorCode}" : $"Bioseal error {name} ({errorCode})";
        }
    }
}
