/*
 * Runs every converter type end to end through the factory. Each test builds a converter for a
 * sample PDF and runs it into a fresh folder through the Convert helper. It then checks the
 * written path and text, the page selection, the progress reports and the error codes. The
 * constructor initializes the converter library before each test, because xUnit creates a new
 * instance per test. Convert dispatches on the converter's runtime type to the matching typed
 * Convert, and ConvertSample wraps it for sample.pdf and returns the output path that Convert
 * writes back through name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenvoNor.Converter;
using RenvoNor.Options;
using Xunit;

namespace SDK.Tests
{
    public class ConversionTests
    {
        public ConversionTests()
        {
            Assert.True(CPDFConverter.InitLibrary(Native.StandIns));
        }

        // Convert with the type's own options, defaults unless given
        internal static bool Convert(CPDFConverter c, string folder, ref string name, int[] pages, ref ConvertError err, OnProgress progress = null, object options = null)
        {
            // Any converter not matched by a case falls to the default cast, which throws
            // InvalidCastException unless it is a CPDFConverterPDFEditable.
            switch (c)
            {
                // "options as X ?? new X()" replaces options of the wrong type with defaults
                // instead of rejecting them; PPT, RTF, both JSON types and the editable PDF always
                // get defaults.
                case CPDFConverterWord w: return w.Convert(folder, ref name, options as CPDFConvertWordOptions ?? new CPDFConvertWordOptions(), pages, ref err, progress);
                case CPDFConverterPPT p: return p.Convert(folder, ref name, new CPDFConvertPPTOptions(), pages, ref err, progress);
                case CPDFConverterExcel x: return x.Convert(folder, ref name, options as CPDFConvertExcelOptions ?? new CPDFConvertExcelOptions(), pages, ref err, progress);
                case CPDFConverterTxt t: return t.Convert(folder, ref name, options as CPDFConvertTxtOptions ?? new CPDFConvertTxtOptions(), pages, ref err, progress);
                case CPDFConverterCsv v: return v.Convert(folder, ref name, options as CPDFConvertCsvOptions ?? new CPDFConvertCsvOptions(), pages, ref err, progress);
                case CPDFConverterImg i: return i.Convert(folder, ref name, options as CPDFConvertImgOptions ?? new CPDFConvertImgOptions(), pages, ref err, progress);
                case CPDFConverterRTF r: return r.Convert(folder, ref name, new CPDFConvertRTFOptions(), pages, ref err, progress);
                case CPDFConverterHTML h: return h.Convert(folder, ref name, options as CPDFConvertHTMLOptions ?? new CPDFConvertHTMLOptions(), pages, ref err, progress);
                case CPDFConverterJsonTable jt: return jt.Convert(folder, ref name, new CPDFConvertJsonOptions(), pages, ref err, progress);
                case CPDFConverterJsonText jx: return jx.Convert(folder, ref name, new CPDFConvertJsonOptions(), pages, ref err, progress);
                default: return ((CPDFConverterPDFEditable)c).Convert(folder, ref name, new CPDFConvertPDFEditableOptions(), pages, ref err, progress);
            }
        }

        // converts sample.pdf and hands back the written path
        internal static string ConvertSample(CPDFConvertType type, int[] pages = null, object options = null, string folder = null)
        {
            // Only a base name; Convert replaces it with the full path of the written output.
            string name = "sample";
            ConvertError err = ConvertError.ERR_NONE;
            // A failed conversion fails the test right here, and each call without a folder writes
            // into a new folder of its own.
            Assert.True(Convert(CPDFConvertFactroy.CreateConverter(type, Native.Data("sample.pdf")), folder ?? Native.NewFolder(), ref name, pages, ref err, null, options));
            return name;
        }

        /// <summary>
        /// Each row pairs a type with its output extension and with the function tag the engine
        /// writes into the file; CSV gives a .zip unless its pages are merged.
        /// </summary>
        [Theory]
        [InlineData(CPDFConvertType.CPDFConvertTypeWord, ".docx", "PdfToWord")]
        [InlineData(CPDFConvertType.CPDFConvertTypePPT, ".pptx", "PdfToPPT")]
        [InlineData(CPDFConvertType.CPDFConvertTypeExcel, ".xlsx", "PdfToTable")]
        [InlineData(CPDFConvertType.CPDFConvertTypeTxt, ".txt", "PdfToTxt")]
        [InlineData(CPDFConvertType.CPDFConvertTypeCsv, ".zip", "PdfToCSV")]
        [InlineData(CPDFConvertType.CPDFConvertTypeRtf, ".rtf", "PdfToRTF")]
        [InlineData(CPDFConvertType.CPDFConvertTypeHtml, ".html", "PdfToHTML")]
        [InlineData(CPDFConvertType.CPDFConvertTypeJsonTable, ".json", "PdfToTableJson")]
        [InlineData(CPDFConvertType.CPDFConvertTypeJsonText, ".json", "PdfToJsonText")]
        [InlineData(CPDFConvertType.CPDFConvertTypePDFEditable, ".pdf", "PdfToEditable")]
        public void ConvertWritesEveryPageAndReportsProgress(CPDFConvertType type, string extension, string function)
        {
            string folder = Native.NewFolder(), name = "out";
            ConvertError err = ConvertError.ERR_NONE;
            var progress = new List<int>();
            // pages is null, so the whole three-page sample is converted and progress must report
            // 1, 2, 3 in that order.
            Assert.True(Convert(CPDFConvertFactroy.CreateConverter(type, Native.Data("sample.pdf")), folder, ref name, null, ref err, p => progress.Add(p)));
            Assert.Equal(Path.Combine(folder, "out" + extension), name);
            // Read as text even for .docx, .xlsx, .zip and .pdf names, because the test requires
            // the function tag and the page text to appear in the file literally.
            string text = File.ReadAllText(name);
            Assert.Contains(function + ":", text);
            Assert.Contains("Page one alpha", text);
            Assert.Contains("Page three charlie", text);
            Assert.Equal(new[] { 1, 2, 3 }, progress);
        }

        [Fact]
        public void ImgWritesOnePngAPageIntoAUniqueFolder()
        {
            string folder = Native.NewFolder();
            // Image output is a folder, not a file: the first run takes sample, and the second
            // gets sample_1 because sample already exists, even though it converts only page 2.
            string first = ConvertSample(CPDFConvertType.CPDFConvertTypeImg, folder: folder);
            string second = ConvertSample(CPDFConvertType.CPDFConvertTypeImg, new[] { 2 }, folder: folder);
            Assert.Equal(Path.Combine(folder, "sample"), first);
            Assert.Equal(Path.Combine(folder, "sample_1"), second);
            // One image per converted page: three for the whole document and one for the single
            // page.
            Assert.Equal(3, Directory.GetFiles(first, "*.png").Length);
            Assert.Single(Directory.GetFiles(second, "*.png"));
        }

        [Fact]
        public void ImgTypeAndDpiChooseTheImages()
        {
            string jpeg = ConvertSample(CPDFConvertType.CPDFConvertTypeImg, new[] { 1 }, new CPDFConvertImgOptions { ImageType = ImgType.JPEG, ImageDpi = 72 });
            byte[] bytes = File.ReadAllBytes(Assert.Single(Directory.GetFiles(jpeg, "*.jpg")));
            // Every JPEG file starts with the bytes FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes[..2]);
            string png = ConvertSample(CPDFConvertType.CPDFConvertTypeImg, new[] { 1 }, new CPDFConvertImgOptions { ImageType = ImgType.PNG, ImageDpi = 144 });
            bytes = File.ReadAllBytes(Assert.Single(Directory.GetFiles(png, "*.png")));
            // A PNG stores width and height as big-endian ints at byte offsets 16 and 20. At 144
            // dpi, twice 72, 1224 by 1584 pixels means a page of 612 by 792 at 72 dpi.
            Assert.Equal(1224, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)));
            Assert.Equal(1584, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)));
        }

        [Fact]
        public void AnExistingOutputGetsTheNextNumber()
        {
            string folder = Native.NewFolder();
            // Each Word run in the same folder takes the next free number; numbering depends on
            // the exact file name, so the first text output is plain sample.txt.
            Assert.Equal(Path.Combine(folder, "sample.docx"), ConvertSample(CPDFConvertType.CPDFConvertTypeWord, folder: folder));
            Assert.Equal(Path.Combine(folder, "sample_1.docx"), ConvertSample(CPDFConvertType.CPDFConvertTypeWord, folder: folder));
            Assert.Equal(Path.Combine(folder, "sample_2.docx"), ConvertSample(CPDFConvertType.CPDFConvertTypeWord, folder: folder));
            Assert.Equal(Path.Combine(folder, "sample.txt"), ConvertSample(CPDFConvertType.CPDFConvertTypeTxt, folder: folder));
        }

        [Fact]
        public void PagesAreSortedCutToTheDocumentAndFreedOfRepeats()
        {
            var progress = new List<int>();
            string folder = Native.NewFolder(), name = "pages";
            ConvertError err = ConvertError.ERR_NONE;
            var converter = CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Native.Data("sample.pdf"));
            // Pages outside 1..3 are dropped, repeats collapse and the rest are sorted: {3, 1, 3,
            // 0, -2, 9} becomes 1 then 3, so the text of page two must be absent.
            Assert.True(Convert(converter, folder, ref name, new[] { 3, 1, 3, 0, -2, 9 }, ref err, p => progress.Add(p)));
            Assert.Equal(new[] { 1, 3 }, progress);
            string text = File.ReadAllText(name);
            Assert.DoesNotContain("Page two bravo", text);

            name = "none";
            // When no valid page is left, or the list is empty, Convert returns false.
            Assert.False(Convert(converter, folder, ref name, new[] { 0, 4, 9 }, ref err));
            Assert.False(Convert(converter, folder, ref name, new int[0], ref err));
        }

        [Fact]
        public void OptionsReachTheEngine()
        {
            // Options are checked by what the engine writes into the output: RetainFlowingText
            // gives isFlowLayout=1, the default gives 0, and MultiplePages gives htmlOptions=2.
            Assert.Contains("isFlowLayout=1", File.ReadAllText(ConvertSample(CPDFConvertType.CPDFConvertTypeWord, options: new CPDFConvertWordOptions { LayoutOpts = LayoutOptions.RetainFlowingText })));
            Assert.Contains("isFlowLayout=0", File.ReadAllText(ConvertSample(CPDFConvertType.CPDFConvertTypeWord)));
            Assert.Contains("htmlOptions=2", File.ReadAllText(ConvertSample(CPDFConvertType.CPDFConvertTypeHtml, options: new CPDFConvertHTMLOptions { PageAndNavigationPaneOpts = PageAndNavigationPaneOptions.MultiplePages })));
            // With IsMergeCSV the output is a single .csv instead of the .zip seen in the
            // full-conversion theory.
            string merged = ConvertSample(CPDFConvertType.CPDFConvertTypeCsv, options: new CPDFConvertCsvOptions { IsMergeCSV = true });
            Assert.EndsWith(".csv", merged);
            Assert.Contains("\"Page two bravo\"", File.ReadAllText(merged));
        }

        /// <summary>
        /// Maps worksheet and content choices to the function tag and excelMode the engine reports;
        /// in these rows OnlyText gives PdfToExcel with mode 4 for both worksheet choices, and
        /// AllContent per table or per page shares mode 3.
        /// </summary>
        [Theory]
        [InlineData(WorksheetOptions.ForEachPage, ContentOptions.OnlyText, "PdfToExcel", 4)]
        [InlineData(WorksheetOptions.ForEachTable, ContentOptions.OnlyText, "PdfToExcel", 4)]
        [InlineData(WorksheetOptions.ForEachTable, ContentOptions.OnlyTable, "PdfToTable", 0)]
        [InlineData(WorksheetOptions.ForEachPage, ContentOptions.OnlyTable, "PdfToTable", 1)]
        [InlineData(WorksheetOptions.ForTheDocument, ContentOptions.OnlyTable, "PdfToTable", 2)]
        [InlineData(WorksheetOptions.ForEachTable, ContentOptions.AllContent, "PdfToTable", 3)]
        [InlineData(WorksheetOptions.ForEachPage, ContentOptions.AllContent, "PdfToTable", 3)]
        [InlineData(WorksheetOptions.ForTheDocument, ContentOptions.AllContent, "PdfToTable", 5)]
        public void ExcelOptionsChooseTheMode(WorksheetOptions sheets, ContentOptions content, string function, int mode)
        {
            string text = File.ReadAllText(ConvertSample(CPDFConvertType.CPDFConvertTypeExcel, options: new CPDFConvertExcelOptions { WorksheetOpts = sheets, ContentOpts = content }));
            Assert.StartsWith(function + ":", text);
            // The spaces on both sides stop, for example, mode 3 from matching excelMode=30.
            Assert.Contains(" excelMode=" + mode + " ", text);
        }

        [Fact]
        public void MissingInputAndWrongPasswordFailWithTheEngineError()
        {
            string folder = Native.NewFolder(), name = "x";
            ConvertError err = ConvertError.ERR_NONE;
            // A missing input fails at init with ERR_FILE; err is reused, so each assert reads the
            // code of the call just before it.
            Assert.False(Convert(CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeWord, Native.Data("missing.pdf")), folder, ref name, null, ref err));
            Assert.Equal(ConvertError.ERR_FILE, err);
            Assert.False(Convert(CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Native.Data("encrypted.pdf"), "wrong"), folder, ref name, null, ref err));
            Assert.Equal(ConvertError.ERR_ENCRYPT, err);
            // A missing output folder also gives ERR_FILE, even when the input is readable.
            Assert.False(Convert(CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Native.Data("sample.pdf")), Path.Combine(folder, "missing"), ref name, null, ref err));
            Assert.Equal(ConvertError.ERR_FILE, err);

            // Reset to a plain base name before the successful run with the right password.
            name = "x";
            Assert.True(Convert(CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Native.Data("encrypted.pdf"), "secret"), folder, ref name, null, ref err));
            Assert.Contains("Page two bravo", File.ReadAllText(name));
        }

        [Fact]
        public void ConvertDuringAConversionFailsWithErrConverting()
        {
            var converter = CPDFConvertFactroy.CreateConverter(CPDFConvertType.CPDFConvertTypeTxt, Native.Data("sample.pdf"));
            string folder = Native.NewFolder(), name = "outer";
            ConvertError err = ConvertError.ERR_NONE, inner = ConvertError.ERR_NONE;
            bool innerResult = true;
            // The inner Convert runs inside the outer progress callback, on the same converter
            // while it is still converting, so it must fail with ERR_CONVERTING while the outer
            // run still succeeds.
            Assert.True(Convert(converter, folder, ref name, null, ref err, p =>
            {
                string other = "inner";
                innerResult = Convert(converter, folder, ref other, null, ref inner);
            }));
            Assert.False(innerResult);
            Assert.Equal(ConvertError.ERR_CONVERTING, inner);
        }

        [Theory]
        [InlineData(CPDFConvertType.CPDFConvertTypeTxt)]
        [InlineData(CPDFConvertType.CPDFConvertTypeExcel)]
        [InlineData(CPDFConvertType.CPDFConvertTypeImg)]
        public void CancelStopsBeforeTheNextPage(CPDFConvertType type)
        {
            var converter = CPDFConvertFactroy.CreateConverter(type, Native.Data("sample.pdf"));
            string folder = Native.NewFolder(), name = "cancelled";
            ConvertError err = ConvertError.ERR_NONE;
            var progress = new List<int>();
            // Cancelling in the first progress callback stops the work before page 2, yet Convert
            // still returns true.
            Assert.True(Convert(converter, folder, ref name, null, ref err, p => { progress.Add(p); converter.Cancel(); }));
            Assert.Equal(new[] { 1 }, progress);
        }
    }
}
