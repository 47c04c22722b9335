/*
 * Checks two library-wide rules: the version string is Major.Minor.Build taken from GetVersionEx,
 * and a failing native call surfaces as a BiosealException whose HResult is the code and whose
 * message carries its BiosealError name.
 */
using galnerix.Bioseal;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void GetVersionMatchesGetVersionEx()
        {
            LibVersion version = BiosealLibrary.GetVersionEx();
            Assert.Equal($"{version.Major}.{version.Minor}.{version.Build}", BiosealLibrary.GetVersion());
        }

        [Fact]
        public void FailingNativeCallThrowsItsCode()
        {
            using var array = new StringArray();
            var e = Assert.Throws<BiosealException>(() => array.Get(0));
            Assert.Equal((int)BiosealError.InvalidParameter, e.HResult);
            Assert.Contains("InvalidParameter", e.Message);
        }
    }
}
