/*
 * Converts chosen pages of a PDF to a PowerPoint file through a native init/start pair, passing
 * the image, annotation, OCR background and AI layout flags. If OCR or AI layout analysis is
 * requested and OCR is available, it reuses the shared OCR and table engines or rebuilds them for
 * a new language. It then sets a unique output name, gets a handle and runs the job over the
 * normalized pages. Cancel acts only while the handle is set.
 */
using System;
using RenvoNor.Options;
using RenvoNor.KeySign;
using System.Runtime.InteropServices;
using System.IO;

namespace RenvoNor.Converter
{
    public class CPDFConverterPPT : CPDFConverter
    {
        public CPDFConverterPPT(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertPPTOptions pptOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions opts = new ConvertOptions();
            opts.isContainOcrBg = pptOptions.IsContainOCRBgImage;
            opts.isContainImg = pptOptions.IsContainImages;
            opts.isContainAnnot = pptOptions.IsContainAnnotations;
            opts.isOnlyAiTable = pptOptions.IsAILayoutAnalysis;

            if (pptOptions.IsAllowOCR || pptOptions.IsAILayoutAnalysis)
            {
                LoadOCR();
            }

            if ((pptOptions.IsAllowOCR || pptOptions.IsAILayoutAnalysis) && IsAllowOCR)
            {
                // A language change or a missing engine triggers a rebuild: both old engines are
                // released, then the OCR engine and the table engine that wraps it are created.
                if (ocr_language != pptOptions.OCRLanguage || ocrEngine == null)
                {
                    ocr_language = pptOptions.OCRLanguage;
                    if (ocrEngine != null)
                        ocrEngine.Release();
                    ocrEngine = new ComDocumentAIKit.ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);
                    if (tablerecEngine != null)
                        tablerecEngine.Release();
                    tablerecEngine = new ComDocumentAIKit.ComDocumentAITableRec(ocrEngine, detectionEngine);
                }
                // isAllowOcr and enableOCR are turned on only for explicit OCR; AI layout analysis
                // alone leaves them unset in this block.
                if (pptOptions.IsAllowOCR)
                {
                    opts.isAllowOcr = true;
                    enableOCR = true;
                }
            }
            else
            {
                opts.isAllowOcr = false;
                enableOCR = false;
            }

            GetUniqueFileName(KeySignStrings.PptExtension(), outputFolderPath, ref outputFileName);

            convertHandler = IntPtr.Zero;
            convertHandler = ConversionInternal.NativeMethods.PdfToPPTInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);

            // Fails when there is no handle or when the document reports zero pages; pages are
            // normalized only after this check.
            if (convertHandler == IntPtr.Zero || pagesCount == 0)
                return false;

            NormalizePages(ref pagesArray);
            if (pagesArray.Length == 0)
                return false;

            IntPtr pointer = IntPtr.Zero;
            if (progress != null)
            {
                pointer = Marshal.GetFunctionPointerForDelegate(progress);
            }
            IsConverting = true;
            ConversionInternal.NativeMethods.PdfToPPTStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
            // Keeps the progress delegate alive until native start returns, so the pointer given
            // to native code stays valid.
            GC.KeepAlive(progress);
            IsConverting = false;

            convertHandler = IntPtr.Zero;

            return true;
        }

        public override void Cancel()
        {
            if (convertHandler != IntPtr.Zero)
                ConversionInternal.NativeMethods.PdfToPPTCancel(convertHandler);
        }
    }
}
