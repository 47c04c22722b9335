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
            if (errorCode == -1 || errorCode == -2 || (errorCode <= -8000 && errorCode >= -8999))
            {
                name = Enum.GetName(typeof(BiosealError), errorCode);
            }
            else if (errorCode <= -100 && errorCode >= -999)
            {
                name = Enum.GetName(typeof(LicenseError), errorCode);
            }
            return name == null ? $"Bioseal error {errorCode}" : $"Bioseal error {name} ({errorCode})";
        }
    }
}
