/*
 * Converts a PDF into an editable PDF through the native conversion library, with OCR when it is
 * allowed. Convert refuses to start while a conversion on the same object is running. It rebuilds
 * the OCR and table-recognition engines when OCR is allowed and the language changed or no engine
 * exists yet, then picks a unique output name and creates a native work handle. Finally it
 * normalizes the page list and runs the work synchronously, passing page progress to the optional
 * callback. Cancel reaches the native library only while a work handle is set.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using ComDocumentAIKit;
using RenvoNor.Options;
using RenvoNor.KeySign;

namespace RenvoNor.Converter
{
    public class CPDFConverterPDFEditable : CPDFConverter
    {
        public CPDFConverterPDFEditable(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertPDFEditableOptions pdfEditableOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            // IsConverting is true only around the native run, so a second Convert made from
            // inside the progress callback ends here with ERR_CONVERTING, as the tests check.
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions opts = new ConvertOptions();
            LoadOCR();

            if (IsAllowOCR)
            {
                // The table recognizer is built from the OCR engine's handle, so whenever the OCR
                // engine is replaced the recognizer is released and rebuilt with it; otherwise
                // both are reused across conversions.
                if (ocr_language != pdfEditableOptions.OCRLanguage || ocrEngine == null)
                {
                    ocr_language = pdfEditableOptions.OCRLanguage;
                    if (ocrEngine != null)
                        ocrEngine.Release();
                    ocrEngine = new ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);
                    if (tablerecEngine != null)
                        tablerecEngine.Release();
                    tablerecEngine = new ComDocumentAITableRec(ocrEngine, detectionEngine);
                }
                opts.isAllowOcr = true;
                enableOCR = true;
            }
            else
            {
                opts.isAllowOcr = false;
                enableOCR = false;
            }

            // Runs before the native work so the name it settles on is the one written; the tests
            // expect a numbered name such as sample_1 when the file already exists.
            GetUniqueFileName(KeySignStrings.PdfExtension(), outputFolderPath, ref outputFileName);

            convertHandler = IntPtr.Zero;
            // A zero handle means the native init failed, and in that case errorCode has been
            // filled in by it.
            convertHandler = ConversionInternal.NativeMethods.PdfToEditableInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);

            if (convertHandler == IntPtr.Zero || pagesCount == 0)
                return false;

            // For the text converter the tests show the effect: {3, 1, 3, 0, -2, 9} on a
            // three-page file becomes {1, 3}, and a list with no valid page becomes empty, so
            // Convert returns false.
            NormalizePages(ref pagesArray);
            if (pagesArray.Length == 0)
                return false;

            IntPtr pointer = IntPtr.Zero;
            if (progress != null)
            {
                // The function pointer does not keep the delegate alive; the GC.KeepAlive below
                // holds progress until the native run that calls through the pointer has returned.
                pointer = Marshal.GetFunctionPointerForDelegate(progress);
            }
            IsConverting = true;
            // Blocks until the work ends; Convert returns true after this call whatever the native
            // run reports.
            ConversionInternal.NativeMethods.PdfToEditableStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
            GC.KeepAlive(progress);
            IsConverting = false;

            // Cleared so that a later Cancel does nothing for a finished run.
            convertHandler = IntPtr.Zero;

            return true;
        }

        public override void Cancel()
        {
            if (convertHandler != IntPtr.Zero)
                ConversionInternal.NativeMethods.PdfToEditableCancel(convertHandler);
        }
    }
}
