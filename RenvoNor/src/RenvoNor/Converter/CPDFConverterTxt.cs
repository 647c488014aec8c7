using RenvoNor.Options;
using RenvoNor.Converter;
using RenvoNor.KeySign;
using ComDocumentAIKit;
using System;
using System.IO;
using RenvoNor.Native;
using System.Runtime.InteropServices;


namespace RenvoNor.Converter
{
    public class CPDFConverterTxt : CPDFConverter
    {
        #region -- Constructor --
        public CPDFConverterTxt(string inputFilePath, String password = "") : base(inputFilePath, password) { }

        #endregion

        #region -- Conver to Txt --

        /// <summary>
        ///  Convert current PDF document to Txt file with the specified options synchronously.
        /// </summary>
        /// <param name="outputFolderPath">The folder path where to save the converted file.</param>
        /// <param name="outputFileName">The file name of converted file, supported chinese and other languages.</param>
        /// <param name="txtOptions">The options used for converting current PDF file to the Txt file format.</param> 
        /// <param name="pagesArray">The specified pages array to be converted, pass null to convert all pages.</param> 
        /// <param name="errorCode">The code which indicates the error information if convert failed, consulting @ConvertError.</param>
        /// <param name="progress">progress callback during convert process.</param>
        /// <returns>If this method is succeeded, return true; otherwise return false.</returns>
        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertTxtOptions txtOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            // Rejects a second Convert on the same instance while one is in progress.
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions convertOptions = new ConvertOptions();
            // Unlike the other formats, Txt has no AI layout analysis, so only IsAllowOCR triggers
            // engine loading.
            if (txtOptions.IsAllowOCR)
            {
                LoadOCR();
            }
            // IsAllowOCR is read after LoadOCR, which may have run just above; both must hold for
            // OCR to be used.
            if (txtOptions.IsAllowOCR && IsAllowOCR)
            {
                // Engines persist between calls and are rebuilt only for a new language or on
                // first use.
                if (ocr_language != txtOptions.OCRLanguage || ocrEngine == null)
                {
                    ocr_language = txtOptions.OCRLanguage;

                    if (ocrEngine != null)
                    {
                        ocrEngine.Release();
                    }

                    ocrEngine = new ComDocumentAIOCR(System.IO.Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);

                    // The table recognizer takes ocrEngine in its constructor, so keeping the old
                    // one would tie it to a released engine.
                    if (tablerecEngine != null)
                    {
                        tablerecEngine.Release();
                    }
                    tablerecEngine = new ComDocumentAITableRec(ocrEngine, detectionEngine);
                }

                convertOptions.isAllowOcr = true;
                enableOCR = true;
            }
            else
            {
                convertOptions.isAllowOcr = false;
                enableOCR = false;
            }

            // outputFileName is adjusted by ref; init receives the adjusted name.
            GetUniqueFileName(KeySignStrings.TxtExtension(), outputFolderPath, ref outputFileName);
            // Cleared before init so that Cancel does not act on a handle from a previous run if
            // init throws.
            convertHandler = IntPtr.Zero;
            convertHandler = ConversionInternal.NativeMethods.PdfToTxtInitWork(inputFilePath, outputFolderPath, outputFileName, password, convertOptions, ref errorCode);

            // On this path errorCode is whatever init wrote; an empty document also returns false.
            if (convertHandler == IntPtr.Zero || pagesCount == 0)
            {
                return false;
            }

            //The page to specified page of array
            NormalizePages(ref pagesArray);
            if (pagesArray.Length == 0)
            {
                return false;
            }

            // Stays zero when no callback is given, and the native call receives a null pointer.
            IntPtr progressPt = IntPtr.Zero;
            if (progress != null)
            {
                progressPt = Marshal.GetFunctionPointerForDelegate(progress);
            }

            // IsConverting is true only for the duration of StartWork; the guard above relies on
            // it.
            IsConverting = true;
            ConversionInternal.NativeMethods.PdfToTxtStartWork(convertHandler, pagesArray, pagesArray.Length, progressPt, ref outputFileName);
            // The marshalled function pointer does not root the delegate, so it is kept reachable
            // until StartWork returns.
            GC.KeepAlive(progress);
            IsConverting = false;
            // After this, Cancel does nothing until the next Convert call.
            convertHandler = IntPtr.Zero;
            return true;
        }

        /// <summary>
        ///  Cancel convert process.
        /// </summary>
        public override void Cancel()
        {
            // Convert is synchronous, so this only reaches the native side when called from
            // another thread during StartWork.
            if (convertHandler != IntPtr.Zero)
            {
                ConversionInternal.NativeMethods.PdfToTxtCancel(convertHandler);
            }
        }

        #endregion
    }
}
