/*
 * Converts chosen pages of a PDF to RTF through a native init/start pair, with the image,
 * annotation, OCR background and AI layout flags copied into ConvertOptions. OCR is loaded when
 * OCR or AI layout analysis is requested, and the shared OCR and table-recognition engines are
 * kept across calls unless the language changes. The output name is made unique, a native handle
 * is requested, and the job runs on the normalized pages. While it runs, IsConverting blocks a
 * second call.
 */
using System;
using RenvoNor.Options;
using RenvoNor.KeySign;
using System.Runtime.InteropServices;
using System.IO;

namespace RenvoNor.Converter
{
    public class CPDFConverterRTF : CPDFConverter
    {
        public CPDFConverterRTF(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertRTFOptions rtfOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions opts = new ConvertOptions();
            opts.isContainOcrBg = rtfOptions.IsContainOCRBgImage;
            opts.isContainImg = rtfOptions.IsContainImages;
            opts.isContainAnnot = rtfOptions.IsContainAnnotations;
            opts.isOnlyAiTable = rtfOptions.IsAILayoutAnalysis;

            if (rtfOptions.IsAllowOCR || rtfOptions.IsAILayoutAnalysis)
            {
                LoadOCR();
            }

            if ((rtfOptions.IsAllowOCR || rtfOptions.IsAILayoutAnalysis) && IsAllowOCR)
            {
                // For example, a first call in English builds both engines and a second English
                // call reuses them. A call in another language releases both, builds the OCR
                // engine, then builds the table engine on top of it.
                if (ocr_language != rtfOptions.OCRLanguage || ocrEngine == null)
                {
                    ocr_language = rtfOptions.OCRLanguage;
                    if (ocrEngine != null)
                        ocrEngine.Release();
                    ocrEngine = new ComDocumentAIKit.ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);
                    if (tablerecEngine != null)
                        tablerecEngine.Release();
                    tablerecEngine = new ComDocumentAIKit.ComDocumentAITableRec(ocrEngine, detectionEngine);
                }
                if (rtfOptions.IsAllowOCR)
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

            GetUniqueFileName(KeySignStrings.RtfExtension(), outputFolderPath, ref outputFileName);

            convertHandler = IntPtr.Zero;
            convertHandler = ConversionInternal.NativeMethods.PdfToRTFInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);

            // False here means native init gave no handle or no pages were found; errorCode
            // carries what init reported.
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
            // outputFileName goes by ref, so any name native start writes is passed back to the
            // caller.
            ConversionInternal.NativeMethods.PdfToRTFStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
            GC.KeepAlive(progress);
            IsConverting = false;

            // Clearing the handle makes later Cancel calls do nothing until the next init.
            convertHandler = IntPtr.Zero;
            
            return true;
        }

        public override void Cancel()
        {
            if (convertHandler != IntPtr.Zero)
                ConversionInternal.NativeMethods.PdfToRTFCancel(convertHandler);
        }
    }
}
