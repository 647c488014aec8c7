/*
 * Extracts the text of chosen PDF pages into a JSON file through a native init/start pair.
 * isOnlyAiTable is always false here, so the AI layout flag only decides whether OCR is loaded and
 * the shared engines are prepared. Pages are normalized before init, and after init only a missing
 * handle stops the call. Once start returns, the output name is turned into a full path and
 * errorCode is set to success.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using ComDocumentAIKit;
using RenvoNor.Options;
using RenvoNor.KeySign;

namespace RenvoNor.Converter
{
    public class CPDFConverterJsonText : CPDFConverter
    {
        public CPDFConverterJsonText(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertJsonOptions jsonOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions opts = new ConvertOptions();
            opts.isOnlyAiTable = false;

            if (jsonOptions.IsAllowOCR || jsonOptions.IsAILayoutAnalysis)
            {
                LoadOCR();
            }

            if ((jsonOptions.IsAllowOCR || jsonOptions.IsAILayoutAnalysis) && IsAllowOCR)
            {
                // Reuses the cached engines unless the language changed or none exists. In that
                // case it releases the old OCR and table engines and builds new ones, the table
                // engine on top of the OCR engine.
                if (ocr_language != jsonOptions.OCRLanguage || ocrEngine == null)
                {
                    ocr_language = jsonOptions.OCRLanguage;
                    if (ocrEngine != null)
                        ocrEngine.Release();
                    ocrEngine = new ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);
                    if (tablerecEngine != null)
                        tablerecEngine.Release();
                    tablerecEngine = new ComDocumentAITableRec(ocrEngine, detectionEngine);
                }
                if (jsonOptions.IsAllowOCR)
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
            GetUniqueFileName(KeySignStrings.JsonExtension(), outputFolderPath, ref outputFileName);

            NormalizePages(ref pagesArray);
            if (pagesArray.Length == 0)
                return false;

            convertHandler = IntPtr.Zero;
            convertHandler = ConversionInternal.NativeMethods.PdfToJsonTextInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);

            // No page-count check follows init here; the normalized page list was already checked
            // above.
            if (convertHandler == IntPtr.Zero)
                return false;

            IntPtr pointer = IntPtr.Zero;
            if (progress != null)
            {
                pointer = Marshal.GetFunctionPointerForDelegate(progress);
            }
            IsConverting = true;
            // Native start writes to this local string, so outputFileName keeps the name chosen
            // before init.
            string result = KeySignStrings.DefaultResultText();
            ConversionInternal.NativeMethods.PdfToJsonTextStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref result);
            GC.KeepAlive(progress);
            IsConverting = false;

            convertHandler = IntPtr.Zero;
            // The returned name becomes folder plus name plus JSON extension, and ERR_SUS replaces
            // any code left by init.
            outputFileName = Path.Combine(outputFolderPath, outputFileName + KeySignStrings.JsonExtension());
            errorCode = ConvertError.ERR_SUS;
            return true;
        }

        public override void Cancel()
        {
            if (convertHandler != IntPtr.Zero)
                ConversionInternal.NativeMethods.PdfToJsonTextCancel(convertHandler);
        }
    }
}
