/*
 * Converts chosen pages of a PDF to HTML with a native init/start pair, passing the
 * page-and-navigation-pane choice along with the image, annotation and OCR background flags. When
 * OCR or AI layout analysis is requested, it loads OCR and reuses or rebuilds the shared OCR and
 * table-recognition engines according to language. It then resolves a unique output name, gets a
 * native handle and runs the job. Cancel reaches native code only while convertHandler is set,
 * from init until start ends.
 */
using System;
using RenvoNor.Options;
using RenvoNor.KeySign;
using System.Runtime.InteropServices;
using System.IO;

namespace RenvoNor.Converter
{
    public class CPDFConverterHTML : CPDFConverter
    {
        public CPDFConverterHTML(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertHTMLOptions htmlOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions opts = new ConvertOptions();
            opts.isContainOcrBg = htmlOptions.IsContainOCRBgImage;
            opts.isContainImg = htmlOptions.IsContainImages;
            opts.isContainAnnot = htmlOptions.IsContainAnnotations;
            opts.htmlOptions = htmlOptions.PageAndNavigationPaneOpts;
            opts.isOnlyAiTable = htmlOptions.IsAILayoutAnalysis;

            if (htmlOptions.IsAllowOCR || htmlOptions.IsAILayoutAnalysis)
            {
                LoadOCR();
            }

            if ((htmlOptions.IsAllowOCR || htmlOptions.IsAILayoutAnalysis) && IsAllowOCR)
            {
                // Rebuilds both engines only on a language change or on first use, releasing the
                // old ones first. The table engine is built on the OCR engine.
                if (ocr_language != htmlOptions.OCRLanguage || ocrEngine == null)
                {
                    ocr_language = htmlOptions.OCRLanguage;
                    if (ocrEngine != null)
                        ocrEngine.Release();
                    ocrEngine = new ComDocumentAIKit.ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);
                    if (tablerecEngine != null)
                        tablerecEngine.Release();
                    tablerecEngine = new ComDocumentAIKit.ComDocumentAITableRec(ocrEngine, detectionEngine);
                }
                if (htmlOptions.IsAllowOCR)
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

            GetUniqueFileName(KeySignStrings.HtmlExtension(), outputFolderPath, ref outputFileName);

            convertHandler = IntPtr.Zero;
            convertHandler = ConversionInternal.NativeMethods.PdfToHTMLInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);

            // A missing handle or a zero page count ends the call with false, and errorCode holds
            // whatever native init wrote.
            if (convertHandler == IntPtr.Zero || pagesCount == 0)
                return false;

            // NormalizePages can replace the array through ref; an empty result means there is
            // nothing to convert.
            NormalizePages(ref pagesArray);

            if (pagesArray.Length == 0)
                return false;

            IntPtr pointer = IntPtr.Zero;
            if (progress != null)
            {
                pointer = Marshal.GetFunctionPointerForDelegate(progress);
            }
            IsConverting = true;
            // outputFileName goes by ref, so the caller sees any name that native start writes
            // back.
            ConversionInternal.NativeMethods.PdfToHTMLStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
            GC.KeepAlive(progress);
            IsConverting = false;

            convertHandler = IntPtr.Zero;

            return true;
        }

        public override void Cancel()
        {
            if (convertHandler != IntPtr.Zero)
                ConversionInternal.NativeMethods.PdfToHTMLCancel(convertHandler);
        }
    }
}
