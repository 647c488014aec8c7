/*
 * Runs the document AI kit's OCR, detection, image-processing and table-recognition wrappers
 * against sample images. It checks their results and their error codes for missing models,
 * unsupported images and released objects. It also covers the helper's library loading, licensing,
 * debug logging, model info and version reporting. The constructor loads the native libraries
 * before each test. The image-processing test uses glibc's mallopt and mallinfo2 to check that
 * repeated calls do not keep native image memory alive.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ComDocumentAIKit;
using Newtonsoft.Json.Linq;
using Xunit;
using static ComDocumentAIKit.ComDocumentAIResult;

namespace SDK.Tests
{
    public class DocumentAITests
    {
        /// <summary>
        /// Model is a single file used for OCR, image processing and table recognition; Missing
        /// names a file that does not exist, for the error paths.
        /// </summary>
        static string Model => Path.Combine(Native.Models, "documentai.model");
        static string Missing => Path.Combine(Native.Models, "missing.model");

        // glibc: with a fixed threshold every block of 64 KiB or more is mmapped, and mallinfo2's hblkhd counts them all
        [DllImport("libc")] static extern int mallopt(int param, int value);
        [DllImport("libc")] static extern MallInfo2 mallinfo2();
        /// <summary>
        /// Field order and nuint widths follow glibc's struct mallinfo2 of ten size_t fields; only
        /// hblkhd is read.
        /// </summary>
        struct MallInfo2 { public nuint arena, ordblks, smblks, hblks, hblkhd, usmblks, fsmblks, uordblks, fordblks, keepcost; }

        public DocumentAITests()
        {
            Assert.True(ComDocumentAIHelper.LoadNativeLibrary(Native.AiLibraries));
        }

        [Fact]
        public void LoadNativeLibraryNeedsAllFourLibraries()
        {
            string folder = Native.NewFolder();
            // Three of the four libraries are not enough; loading succeeds only after zlibwapi.dll
            // is added.
            foreach (string dll in new[] { "tess430_vc2010.dll", "DocumentAI.dll", "opencv_world479.dll" })
                File.Copy(Path.Combine(Native.AiLibraries, dll), Path.Combine(folder, dll));
            Assert.False(ComDocumentAIHelper.LoadNativeLibrary(folder));
            File.Copy(Path.Combine(Native.AiLibraries, "zlibwapi.dll"), Path.Combine(folder, "zlibwapi.dll"));
            Assert.True(ComDocumentAIHelper.LoadNativeLibrary(folder));
        }

        [Fact]
        public void LicenceIsRefusedSoTheHelperHandsBackUnsupportedObjects()
        {
            // With the license refused, every object the helper hands out returns empty results
            // with e_MODEL_FUNCTION_UNSUPPORTED instead of throwing.
            Assert.Equal(ErrorCode.e_LICENSE_INVALID, ComDocumentAIHelper.AddLicense("any key"));
            Assert.Equal(ErrorCode.e_LICENSE_INVALID, ComDocumentAIHelper.AddLicensePath(Model));
            ErrorCode err;
            Assert.Empty(ComDocumentAIHelper.GetDocumentAIOCR(Model, ComDocumentAIOCR.Language.ENGLISH).Predict(Native.Data("line.png"), out err));
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, err);
            Assert.Empty(ComDocumentAIHelper.GetDocumentAIDetection(Model).StampDetection(Native.Data("stamp.png"), out err));
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, err);
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, ComDocumentAIHelper.GetDocumentAIImageProcess(Model).Grayscale(Native.Data("line.png"), Path.Combine(Native.NewFolder(), "g.png")));
            Assert.Empty(ComDocumentAIHelper.GetDocumentAITableRec(Model, true, true).Predict(Native.Data("table.png"), true, true, ComDocumentAITableRec.TableType.FramedTable, out err));
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, err);
        }

        [Fact]
        public void EnableDebugTurnsTheLogOnAndOff()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured to inspect the debug log and restored in finally, so
            // later tests write to the real console again.
            Console.SetOut(output);
            try
            {
                ComDocumentAIHelper.EnableDebug(true);
                ComDocumentAIHelper.GetVersion(out _);
                Assert.Contains("sdk version is 1.0.0-standin", output.ToString());
                ComDocumentAIHelper.EnableDebug(false);
                // With debug off, a second GetVersion must add no text at all.
                int length = output.ToString().Length;
                ComDocumentAIHelper.GetVersion(out _);
                Assert.Equal(length, output.ToString().Length);
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void ModelInfoVersionAndRelease()
        {
            ErrorCode err;
            Assert.Equal("1.0.0-standin-release", ComDocumentAIHelper.GetVersion(out err));
            Assert.Equal(ErrorCode.e_SUCCESS, err);
            // GetModelInfo returns JSON whose model field is the file name; a missing file gives
            // an empty string with e_FILE_NOT_FOUND.
            Assert.Equal("documentai.model", (string)JObject.Parse(ComDocumentAIHelper.GetModelInfo(Model, out err))["model"]);
            Assert.Equal(ErrorCode.e_SUCCESS, err);
            Assert.Equal("", ComDocumentAIHelper.GetModelInfo(Missing, out err));
            Assert.Equal(ErrorCode.e_FILE_NOT_FOUND, err);
            Assert.Equal(ErrorCode.e_SUCCESS, ComDocumentAIHelper.Release());
        }

        [Fact]
        public void OcrReadsTheLineFromAFileAndFromBytes()
        {
            var ocr = new ComDocumentAIOCR(Model, ComDocumentAIOCR.Language.ENGLISH);
            // The path overload and the byte-array overload must each yield the same single line.
            foreach (var result in new[] { ocr.Predict(Native.Data("line.png"), out ErrorCode err), ocr.Predict(File.ReadAllBytes(Native.Data("line.png")), out ErrorCode err2) })
            {
                var line = Assert.Single(result);
                Assert.Equal("HELLO OCR WORLD", line.text);
                Assert.True(line.rec_scores > 0.5f);
                Assert.True(line.boxes[0] < line.boxes[2] && line.boxes[1] < line.boxes[5]);
            }
            ocr.Release();
        }

        [Fact]
        public void OcrDetAndRecPredict()
        {
            var ocr = new ComDocumentAIOCR(Model, ComDocumentAIOCR.Language.ENGLISH);
            var boxes = ocr.DetPredict(Native.Data("skewed.png"), out ErrorCode err);
            Assert.Equal(ErrorCode.e_SUCCESS, err);
            Assert.Equal(5, boxes.Count);
            // DetPredict only finds boxes, so text stays null; RecPredict reads the whole image as
            // one line.
            Assert.All(boxes, b => Assert.Null(b.text));
            Assert.Single(ocr.DetPredict(File.ReadAllBytes(Native.Data("line.png")), out err));
            Assert.Equal("HELLO OCR WORLD", Assert.Single(ocr.RecPredict(Native.Data("line.png"), out err)).text);
            Assert.Equal("HELLO OCR WORLD", Assert.Single(ocr.RecPredict(File.ReadAllBytes(Native.Data("line.png")), out err)).text);
        }

        [Fact]
        public void OcrErrors()
        {
            // Construction does not throw on a missing model; it records e_FILE_NOT_FOUND in err_,
            // and every later call reports e_MODEL_FUNCTION_UNSUPPORTED.
            var unloaded = new ComDocumentAIOCR(Missing, ComDocumentAIOCR.Language.ENGLISH);
            Assert.Equal(ErrorCode.e_FILE_NOT_FOUND, unloaded.err_);
            ErrorCode err;
            Assert.Empty(unloaded.Predict(Native.Data("line.png"), out err));
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, err);
            Assert.Empty(unloaded.DetPredict(Native.Data("line.png"), out err));
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, err);
            Assert.Empty(unloaded.RecPredict(new byte[] { 1, 2, 3 }, out err));
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, err);
            // Creating with KOREAN for this model fails with e_FAIL.
            Assert.Equal(ErrorCode.e_FAIL, new ComDocumentAIOCR(Model, ComDocumentAIOCR.Language.KOREAN).err_);

            var ocr = new ComDocumentAIOCR(Model, ComDocumentAIOCR.Language.ENGLISH);
            // A PDF path is refused as an unsupported image format, and so are three arbitrary
            // bytes given to RecPredict.
            Assert.Empty(ocr.Predict(Native.Data("sample.pdf"), out err));
            Assert.Equal(ErrorCode.e_IMAGE_UNSUPPORTED_FORMAT, err);
            Assert.Empty(ocr.Predict(Native.Data("missing.png"), out err));
            Assert.Equal(ErrorCode.e_FILE_NOT_FOUND, err);
            Assert.Empty(ocr.RecPredict(new byte[] { 1, 2, 3 }, out err));
            Assert.Equal(ErrorCode.e_IMAGE_UNSUPPORTED_FORMAT, err);
        }

        [Fact]
        public void LayoutAnalysisLabelsTheBlocks()
        {
            var detection = new ComDocumentAIDetection(Path.Combine(Native.Models, "detection"));
            var blocks = detection.LayoutAnalysis(Native.Data("stamp.png"), out ErrorCode err);
            Assert.Equal(ErrorCode.e_SUCCESS, err);
            // Exactly one block must carry the text label, with boxes[1] below 200 and a score
            // above 0.5.
            var text = Assert.Single(blocks, b => b.labels == "text");
            Assert.True(text.boxes[1] < 200 && text.scores > 0.5f);
            Assert.Contains(detection.LayoutAnalysis(File.ReadAllBytes(Native.Data("skewed.png")), out err), b => b.labels == "text");
        }

        [Fact]
        public void StampDetectionFindsTheRedStamp()
        {
            var detection = new ComDocumentAIDetection(Path.Combine(Native.Models, "detection"));
            foreach (var found in new[] { detection.StampDetection(Native.Data("stamp.png"), out ErrorCode err), detection.StampDetection(File.ReadAllBytes(Native.Data("stamp.png")), out err) })
            {
                var stamp = Assert.Single(found);
                Assert.Equal("seal", stamp.labels);
                // Each coordinate may fall anywhere in a 15-pixel window rather than matching one
                // exact value.
                Assert.InRange(stamp.boxes[0], 405, 420);
                Assert.InRange(stamp.boxes[1], 322, 338);
                Assert.InRange(stamp.boxes[2], 595, 610);
                Assert.InRange(stamp.boxes[3], 482, 498);
            }
            Assert.Empty(detection.StampDetection(Native.Data("line.png"), out _));
            // After Release the same object returns empty results with
            // e_MODEL_FUNCTION_UNSUPPORTED.
            detection.Release();
            Assert.Empty(detection.StampDetection(Native.Data("stamp.png"), out ErrorCode released));
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, released);
        }

        [Fact]
        public void ImageProcessWritesFilesAndBytes()
        {
            var process = new ComDocumentAIImageProcess(Model);
            string folder = Native.NewFolder(), image = Native.Data("skewed.png");
            byte[] data = File.ReadAllBytes(image);
            // Every byte-array result has one byte per pixel of the 723 by 723 image: 723 × 723 =
            // 522,729.
            int pixels = 723 * 723;
            Assert.Equal(ErrorCode.e_SUCCESS, process.MagicColor(image, Path.Combine(folder, "m1.png")));
            Assert.Equal(ErrorCode.e_SUCCESS, process.MagicColor(data, Path.Combine(folder, "m2.png")));
            Assert.Equal(ErrorCode.e_SUCCESS, process.Dewarp(image, Path.Combine(folder, "d1.png")));
            Assert.Equal(ErrorCode.e_SUCCESS, process.Dewarp(data, Path.Combine(folder, "d2.png")));
            Assert.Equal(ErrorCode.e_SUCCESS, process.Grayscale(image, Path.Combine(folder, "g1.jpg")));
            Assert.Equal(ErrorCode.e_SUCCESS, process.Grayscale(data, Path.Combine(folder, "g2.png")));
            // Each written file must exceed 1000 bytes, which excludes empty output.
            Assert.All(Directory.GetFiles(folder), f => Assert.True(new FileInfo(f).Length > 1000));
            Assert.Equal(pixels, process.MagicColor(image, out _).Length);
            Assert.Equal(pixels, process.MagicColor(data, out _).Length);
            Assert.Equal(pixels, process.Dewarp(image, out _).Length);
            Assert.Equal(pixels, process.Dewarp(data, out _).Length);
            byte[] gray = process.Grayscale(data, out ErrorCode err);
            Assert.Equal(ErrorCode.e_SUCCESS, err);
            Assert.Equal(pixels, gray.Length);
            // The file and byte overloads must give identical gray bytes, and at least one dark
            // pixel below 100 must remain.
            Assert.Equal(gray, process.Grayscale(image, out _));
            Assert.Contains(gray, b => b < 100);
            Assert.Empty(process.Grayscale(Native.Data("missing.png"), out err));
            Assert.Equal(ErrorCode.e_FILE_NOT_FOUND, err);

            // every call releases the images it made
            mallopt(-3, 64 * 1024); // M_MMAP_THRESHOLD
            // hblkhd counts mmapped blocks, and each 522,729-byte image is above the 64 KiB
            // threshold, so any image left unreleased by the twelve calls below adds at least that
            // much.
            long before = (long)mallinfo2().hblkhd;
            process.MagicColor(image, ""); process.MagicColor(data, ""); process.MagicColor(image, out _); process.MagicColor(data, out _);
            process.Dewarp(image, ""); process.Dewarp(data, ""); process.Dewarp(image, out _); process.Dewarp(data, out _);
            process.Grayscale(image, ""); process.Grayscale(data, ""); process.Grayscale(image, out _); process.Grayscale(data, out _);
            // Growth up to one image's size is tolerated, while a single leaked image buffer,
            // rounded up to whole pages, would already exceed it.
            Assert.InRange((long)mallinfo2().hblkhd - before, long.MinValue, pixels);
        }

        [Fact]
        public void TableRecognitionReadsTheRuledTable()
        {
            var ocr = new ComDocumentAIOCR(Model, ComDocumentAIOCR.Language.ENGLISH);
            // Both constructors must give the same table: one loads its own models, and the other
            // reuses an OCR object and a detection object.
            foreach (var tablerec in new[] { new ComDocumentAITableRec(Model, true, true, ComDocumentAIOCR.Language.ENGLISH), new ComDocumentAITableRec(ocr, new ComDocumentAIDetection(Path.Combine(Native.Models, "detection"))) })
            {
                var table = Assert.Single(tablerec.Predict(Native.Data("table.png"), true, true, ComDocumentAITableRec.TableType.FramedTable, out ErrorCode err));
                Assert.Equal(ErrorCode.e_SUCCESS, err);
                Assert.Equal(2, table.row_count);
                Assert.Equal(2, table.col_count);
                Assert.Equal(2, table.height_of_rows.Count);
                // A 2 by 2 ruled table has three horizontal and three vertical lines, one more
                // than its rows or columns.
                Assert.Equal(3, table.horizon_lines.Count);
                Assert.Equal(3, table.vertical_lines.Count);
                // Item3 of each cell is its text, and the cells must come in the order apple,
                // banana, cherry, grape.
                Assert.Equal(new[] { "apple", "banana", "cherry", "grape" }, table.cells.Select(c => c.Item3));
                Assert.Equal(new[] { 1, 1, 1, 1 }, table.cells[3].Item1);
                Assert.Equal("grape", Assert.Single(table.cells_text[3]).Item1);
                Assert.Equal("cherry", (string)JObject.Parse(table.json_str)["cells"][2]["text"]);
                Assert.StartsWith("<table>", table.html_str);
            }
        }

        [Fact]
        public void TableRecognitionWithoutATable()
        {
            var tablerec = new ComDocumentAITableRec(Model, true, true, ComDocumentAIOCR.Language.ENGLISH);
            // An image with no table gives an empty list with e_INVALID_TABLE, which differs from
            // the e_MODEL_FUNCTION_UNSUPPORTED that a missing model gives.
            Assert.Empty(tablerec.Predict(Native.Data("notable.png"), true, true, ComDocumentAITableRec.TableType.FramedTable, out ErrorCode err));
            Assert.Equal(ErrorCode.e_INVALID_TABLE, err);
            Assert.Empty(new ComDocumentAITableRec(Missing, true, true, ComDocumentAIOCR.Language.ENGLISH).Predict(Native.Data("table.png"), true, true, ComDocumentAITableRec.TableType.FramedTable, out err));
            Assert.Equal(ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED, err);
        }
    }
}
