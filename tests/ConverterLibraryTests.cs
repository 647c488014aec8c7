/*
 * Checks the converter library's global setup. InitLibrary fails for a folder without the engine,
 * and InitResource fails until InitLibrary has succeeded. License checks report
 * ERR_LIBRARY_NOT_INIT before init and ERR_INVALID for any key after it. Page counts are 3 for
 * readable files and 0 otherwise.
 */
using RenvoNor.Converter;
using Xunit;

namespace SDK.Tests
{
    public class ConverterLibraryTests
    {
        [Fact]
        public void InitLibraryLoadsTheEngineAndFailsWithoutIt()
        {
            Assert.False(CPDFConverter.InitLibrary(Native.NewFolder()));
            Assert.False(CPDFConverter.InitResource(Native.StandIns));
            Assert.True(CPDFConverter.InitLibrary(Native.StandIns));
            Assert.True(CPDFConverter.InitResource(Native.StandIns));
        }

        [Fact]
        public void LicenseIsRefusedWhateverTheKey()
        {
            // Calling InitLibrary on an empty folder first leaves the library uninitialized,
            // whatever earlier tests did.
            Assert.False(CPDFConverter.InitLibrary(Native.NewFolder()));
            Assert.Equal(LicenseError.ERR_LIBRARY_NOT_INIT, CPDFConverter.LicenseVerify("any key"));
            Assert.True(CPDFConverter.InitLibrary(Native.StandIns));
            Assert.Equal(LicenseError.ERR_INVALID, CPDFConverter.LicenseVerify("any key"));
            Assert.Equal(LicenseError.ERR_INVALID, CPDFConverter.LicenseVerify(""));
        }

        [Fact]
        public void PagesCountOfPlainEncryptedAndMissingFiles()
        {
            Assert.True(CPDFConverter.InitLibrary(Native.StandIns));
            Assert.Equal(3, CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Native.Data("sample.pdf")).GetPagesCount());
            Assert.Equal(3, CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeWord, Native.Data("encrypted.pdf"), "secret").GetPagesCount());
            // GetPagesCount reports 0 rather than an error for a wrong password or a missing file.
            Assert.Equal(0, CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeWord, Native.Data("encrypted.pdf"), "wrong").GetPagesCount());
            Assert.Equal(0, CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeWord, Native.Data("missing.pdf")).GetPagesCount());
        }
    }
}
