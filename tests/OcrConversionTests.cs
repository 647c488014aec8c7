using System.IO;
using System.Reflection;
using ComDocumentAIKit;
using RenvoNor.Converter;
using RenvoNor.Options;
using Xunit;

namespace SDK.Tests
{
    public class OcrConversionTests
    {
        public OcrConversionTests()
        {
            Assert.True(CPDFConverter.InitLibrary(Native.StandIns));
        }

        static void SetPrivate(System.Type type, string field, object value)
        {
            // Only static non-public fields are found. If a field is renamed, GetField returns
            // null and SetValue throws NullReferenceException.
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        [Fact]
        public void InitOCRLibraryIsRefusedAndConversionsRunWithoutOcr()
        {
            Assert.False(CPDFConverter.InitOCRLibrary(Native.NewFolder()));
            // Even with all libraries present, the licence is refused and the reason is left in
            // ocrErr.
            Assert.False(CPDFConverter.InitOCRLibrary(Native.AiLibraries));
            Assert.Equal(ComDocumentAIResult.ErrorCode.e_LICENSE_INVALID, CPDFConverter.ocrErr);
            CPDFConverter.SetOCRModelPath(Native.Models);
            Assert.Equal(Native.Models, CPDFConverter.ocrModelFolderPath);

            // IsAllowOCR in the options has no effect here: the engine sees isAllowOcr=0 and no
            // OCR lines are written.
            string text = File.ReadAllText(ConversionTests.ConvertSample(CPDFConvertType.CPDFConvertTypeTxt, options: new CPDFConvertTxtOptions { IsAllowOCR = true }));
            Assert.Contains("isAllowOcr=0", text);
            Assert.DoesNotContain("{\"lines\":", text);
        }

        [Fact]
        public void OcrDuringAConversionBehindTheLicence()
        {
            // as a licensed InitOCRLibrary would leave it
            Assert.True(ComDocumentAIHelper.LoadNativeLibrary(Native.AiLibraries));
            // These static flags are shared by every test. The finally block puts them back to the
            // unlicensed state the other tests expect.
            SetPrivate(typeof(ComDocumentAIHelper), "_bSDKSetumpComplete", true);
            SetPrivate(typeof(CPDFConverter), "isLoadedOCR", false);
            CPDFConverter.IsAllowOCR = true;
            CPDFConverter.ocrErr = ComDocumentAIResult.ErrorCode.e_SUCCESS;
            CPDFConverter.SetOCRModelPath(Native.Models);
            try
            {
                // Only page 2 is converted, so the OCR text must be page two's and page one must
                // not appear.
                string text = File.ReadAllText(ConversionTests.ConvertSample(CPDFConvertType.CPDFConvertTypeTxt, new[] { 2 }, new CPDFConvertTxtOptions { IsAllowOCR = true }));
                Assert.Contains("isAllowOcr=1", text);
                // Position is a list of integers, and the score is a fraction below 1.
                Assert.Matches("\\{\"lines\":\\[\\{\"position\":\\[[0-9,]+\\],\"text\":\"Page two bravo\",\"score\":0\\.[0-9]+\\}\\]\\}", text);
                Assert.Contains("{\"objects\":[{\"position\":", text);
                Assert.Contains("{\"tables\":[]}", text);
                Assert.DoesNotContain("Page one", text);
            }
            finally
            {
                SetPrivate(typeof(ComDocumentAIHelper), "_bSDKSetumpComplete", false);
                SetPrivate(typeof(CPDFConverter), "isLoadedOCR", false);
                CPDFConverter.IsAllowOCR = false;
                CPDFConverter.ocrErr = ComDocumentAIResult.ErrorCode.e_FAIL;
            }
        }
    }
}
