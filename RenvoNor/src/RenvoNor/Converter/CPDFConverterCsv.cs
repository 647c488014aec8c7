/*
 * Converts chosen pages of a PDF to CSV through a native init/start pair. Convert builds a
 * ConvertOptions from the CSV options and prepares OCR engines when AI layout analysis is
 * requested. It then settles the output name, gets a native handle and runs the job on the
 * normalized page list. The handle sits in the shared convertHandler field only from init until
 * start returns, and Cancel reaches native code only in that window. While IsConverting is set, a
 * second Convert returns false with ERR_CONVERTING.
 */
using System;
using RenvoNor.Options;
using RenvoNor.KeySign;
using System.Runtime.InteropServices;
using System.IO;

namespace RenvoNor.Converter
{
    public class CPDFConverterCsv : CPDFConverter
    {
        public CPDFConverterCsv(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertCsvOptions csvOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions opts = new ConvertOptions();
            opts.isCsvMerge = csvOptions.IsMergeCSV;
            opts.isOnlyAiTable = csvOptions.IsAILayoutAnalysis;
            if (csvOptions.IsAILayoutAnalysis)
            {
                LoadOCR();
            }

            // The OCR language is fixed to English here, and engines are created only if absent.
            // In both branches the native options get isAllowOcr false.
            if (csvOptions.IsAILayoutAnalysis && IsAllowOCR)
            {
                ocr_language = ComDocumentAIKit.ComDocumentAIOCR.Language.ENGLISH;
                if (ocrEngine == null)
                    ocrEngine = new ComDocumentAIKit.ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);
                if (tablerecEngine == null)
                    tablerecEngine = new ComDocumentAIKit.ComDocumentAITableRec(ocrEngine, detectionEngine);
                opts.isAllowOcr = false;
            }
            else
            {
                opts.isAllowOcr = false;
            }
            enableOCR = false;
            // Merged output takes a different extension. outputFileName is passed by ref, so
            // native init receives the name that GetUniqueFileName leaves there.
            if (csvOptions.IsMergeCSV)
                GetUniqueFileName(KeySignStrings.MergedCsvExtension(), outputFolderPath, ref outputFileName);
            else
                GetUniqueFileName(KeySignStrings.CsvExtension(), outputFolderPath, ref outputFileName);

            convertHandler = IntPtr.Zero;
            convertHandler = ConversionInternal.NativeMethods.PdfToCSVInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);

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
            ConversionInternal.NativeMethods.PdfToCSVStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
            // Keeps the progress delegate reachable until the native start call returns, so the
            // function pointer made from it stays valid while native code may call it.
            GC.KeepAlive(progress);
            IsConverting = false;

            convertHandler = IntPtr.Zero;

            return true;
        }

        public override void Cancel()
        {
            if (convertHandler != IntPtr.Zero)
                ConversionInternal.NativeMethods.PdfToCSVCancel(convertHandler);
        }
    }
}
