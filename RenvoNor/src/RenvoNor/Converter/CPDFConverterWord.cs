using ComDocumentAIKit;
using RenvoNor.KeySign;
using RenvoNor.Native;
using RenvoNor.Options;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RenvoNor.Converter
{
    public class CPDFConverterWord : CPDFConverter
    {
        #region -- Constructor --
        public CPDFConverterWord(string inputFilePath, String password = "") : base(inputFilePath, password) { }

        #endregion

        #region -- Conver to Word --

        /// <summary>
        ///  Convert current PDF document to Word file with the specified options synchronously.
        /// <param name="outputFolderPath">The folder path where to save the converted file.</param>
        /// <param name="outputFileName">The file name of converted file, supported chinese and other languages.</param>
        /// <param name="wordOptions">The options used for converting current PDF file to the Word file format.</param> 
        /// <param name="pagesArray">The specified pages array to be converted, pass null to convert all pages.</param> 
        /// <param name="errorCode">The code which indicates the error information if convert failed, consulting @ConvertError.</param>
        /// <param name="progress">progress callback during convert process.</param>
        /// <returns>If this method is succeeded, return true; otherwise return false.</returns>
        /// </summary>
        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertWordOptions wordOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            // Every option field is copied into convertOptions before any native call; later
            // changes to wordOptions do not affect this run.
            ConvertOptions convertOptions = new ConvertOptions();

            convertOptions.isContainOcrBg = wordOptions.IsContainOCRBgImage;
            convertOptions.isContainImg = wordOptions.IsContainImages;
            convertOptions.isContainAnnot = wordOptions.IsContainAnnotations;
            // AI layout analysis is passed as isOnlyAiTable and also causes the OCR engines to be
            // loaded below.
            convertOptions.isOnlyAiTable = wordOptions.IsAILayoutAnalysis;

            // Only RetainFlowingText selects flow layout; every other LayoutOptions value produces
            // fixed layout.
            if (LayoutOptions.RetainFlowingText == wordOptions.LayoutOpts)
            {
                convertOptions.isFlowLayout = true;
            }
            else
            {
                convertOptions.isFlowLayout = false;
            }

            // LoadOCR is skipped when neither OCR nor AI layout analysis is requested.
            if (wordOptions.IsAllowOCR || wordOptions.IsAILayoutAnalysis)
            {
                LoadOCR();
            }

            if (wordOptions.IsAllowOCR || wordOptions.IsAILayoutAnalysis)
            {
                // A failed LoadOCR leaves IsAllowOCR unset, and the conversion then proceeds
                // without OCR instead of failing.
                if (IsAllowOCR)
                {
                    // Engines are cached on the instance. A change of language releases and
                    // recreates both, because the table recognizer is constructed from the OCR
                    // engine.
                    if (ocr_language != wordOptions.OCRLanguage || ocrEngine == null)
                    {
                        ocr_language = wordOptions.OCRLanguage;

                        if (ocrEngine != null)
                        {
                            ocrEngine.Release();
                        }

                        ocrEngine = new ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);

                        if (tablerecEngine != null)
                        {
                            tablerecEngine.Release();
                        }
                        tablerecEngine = new ComDocumentAITableRec(ocrEngine, detectionEngine);
                    }

                    // With only AI layout analysis requested, the engines are ready but isAllowOcr
                    // and enableOCR are not set.
                    if (wordOptions.IsAllowOCR)
                    {
                        convertOptions.isAllowOcr = true;
                        enableOCR = true;
                    }
                }
                else
                {
                    convertOptions.isAllowOcr = false;
                    enableOCR = false;
                }
            }
            else
            {
                convertOptions.isAllowOcr = false;
                enableOCR = false;
            }


            // outputFileName may be replaced by ref; init and StartWork receive the adjusted name.
            GetUniqueFileName(KeySignStrings.DocxExtension(), outputFolderPath, ref outputFileName);
            convertHandler = IntPtr.Zero;
            convertHandler = ConversionInternal.NativeMethods.PdfToWordInitWork(inputFilePath, outputFolderPath, outputFileName, password, convertOptions, ref errorCode);

            // Init has run, so errorCode carries its result; a zero-page document also ends here.
            if (convertHandler == IntPtr.Zero || pagesCount == 0)
            {
                return false;
            }

            //The page to specified page of array
            NormalizePages(ref pagesArray);
            // Returns false when the normalized selection is empty.
            if (pagesArray.Length == 0)
            {
                return false;
            }

            IntPtr progressPt = IntPtr.Zero;
            if (progress != null)
            {
                progressPt = Marshal.GetFunctionPointerForDelegate(progress);
            }

            IsConverting = true;
            // outputFileName is passed by ref, and the native side may rewrite it for the caller.
            ConversionInternal.NativeMethods.PdfToWordStartWork(convertHandler, pagesArray, pagesArray.Length, progressPt, ref outputFileName);
            // Keeps progress alive for as long as native code may call back through its pointer.
            GC.KeepAlive(progress);
            IsConverting = false;
            // Clearing the handle makes Cancel a no-op once the conversion has returned.
            convertHandler = IntPtr.Zero;
            return true;
        }

        /// <summary>
        ///  Cancel convert process.
        /// </summary>
        public override void Cancel()
        {
            // Has an effect only from another thread while StartWork is running.
            if (convertHandler != IntPtr.Zero)
            {
                ConversionInternal.NativeMethods.PdfToWordCancel(convertHandler);
            }
        }

        #endregion
    }
}
