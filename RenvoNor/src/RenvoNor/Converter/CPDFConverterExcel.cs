/*
 * Converts chosen pages of a PDF to an Excel workbook, choosing one of two native pipelines from
 * the sheet layout that the worksheet and content options map to. Convert fills ConvertOptions and
 * loads or reuses the OCR and table-recognition engines held in base-class fields. It then
 * resolves the output name and runs init and start on either the Excel-text pipeline or the table
 * pipeline. The chosen mode is kept in a field, so Cancel, acting while the handle is set, stops
 * the pipeline actually in use.
 */
using System;
using RenvoNor.Options;
using RenvoNor.KeySign;
using System.Runtime.InteropServices;
using System.IO;

namespace RenvoNor.Converter
{
    public class CPDFConverterExcel : CPDFConverter
    {
        /// <summary>
        /// Mode of the latest Convert; Cancel reads it to choose between the Excel and table cancel
        /// calls.
        /// </summary>
        private ExcelMode mode;
        public CPDFConverterExcel(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertExcelOptions excelOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions opts = new ConvertOptions();
            opts.isContainOcrBg = excelOptions.IsContainOCRBgImage;
            opts.isContainImg = excelOptions.IsContainImages;
            opts.isContainAnnot = excelOptions.IsContainAnnotations;
            opts.isOnlyAiTable = excelOptions.IsAILayoutAnalysis;

            if (excelOptions.IsAllowOCR || excelOptions.IsAILayoutAnalysis)
            {
                LoadOCR();
            }

            if ((excelOptions.IsAllowOCR || excelOptions.IsAILayoutAnalysis) && IsAllowOCR)
            {
                // Engines are rebuilt only when the language changed or none exists. Two English
                // runs reuse one engine, while a later run in another language releases both and
                // builds new ones. The table engine wraps the OCR engine, so it is rebuilt along
                // with it.
                if (ocr_language != excelOptions.OCRLanguage || ocrEngine == null)
                {
                    ocr_language = excelOptions.OCRLanguage;
                    if (ocrEngine != null)
                        ocrEngine.Release();
                    ocrEngine = new ComDocumentAIKit.ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, KeySignStrings.OcrLicenseFileName()), ocr_language);
                    if (tablerecEngine != null)
                        tablerecEngine.Release();
                    tablerecEngine = new ComDocumentAIKit.ComDocumentAITableRec(ocrEngine, detectionEngine);
                }
                // When only AI layout analysis is requested, engines are prepared but isAllowOcr
                // and enableOCR are not assigned in this block.
                if (excelOptions.IsAllowOCR)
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

            // Maps the worksheet and content choices to a native mode. For example, ForEachPage
            // with OnlyTable gives PageTablesOneSheet, and ForEachTable or ForEachPage with
            // AllContent both give PageTablesTextsOneSheet. OnlyText gives PageTextsOnSheet
            // whatever the worksheet choice. Any other combination leaves the ConvertOptions
            // default in place.
            if ((excelOptions.WorksheetOpts == WorksheetOptions.ForEachTable) && excelOptions.ContentOpts == ContentOptions.OnlyTable)
                opts.excelMode = ExcelMode.OneTableOneSheet;
            else if (excelOptions.WorksheetOpts == WorksheetOptions.ForEachPage && excelOptions.ContentOpts == ContentOptions.OnlyTable)
                opts.excelMode = ExcelMode.PageTablesOneSheet;
            else if (excelOptions.WorksheetOpts == WorksheetOptions.ForTheDocument && excelOptions.ContentOpts == ContentOptions.OnlyTable)
                opts.excelMode = ExcelMode.AllPagesTablesSingleSheet;
            else if ((excelOptions.WorksheetOpts == WorksheetOptions.ForEachTable) && excelOptions.ContentOpts == ContentOptions.AllContent)
                opts.excelMode = ExcelMode.PageTablesTextsOneSheet;
            else if (excelOptions.WorksheetOpts == WorksheetOptions.ForEachPage && excelOptions.ContentOpts == ContentOptions.AllContent)
                opts.excelMode = ExcelMode.PageTablesTextsOneSheet;
            else if (excelOptions.WorksheetOpts == WorksheetOptions.ForTheDocument && excelOptions.ContentOpts == ContentOptions.AllContent)
                opts.excelMode = ExcelMode.AllPagesTablesTextsSingleSheet;
            else if (excelOptions.ContentOpts == ContentOptions.OnlyText)
                opts.excelMode = ExcelMode.PageTextsOnSheet;

            mode = opts.excelMode;

            GetUniqueFileName(KeySignStrings.ExcelExtension(), outputFolderPath, ref outputFileName);

            IntPtr pointer = IntPtr.Zero;
            if (progress != null)
            {
                pointer = Marshal.GetFunctionPointerForDelegate(progress);
            }

            // Text-only sheets use the Excel pipeline. Every other mode goes through the table
            // pipeline, with the same init, page check and start steps.
            if (opts.excelMode == ExcelMode.PageTextsOnSheet)
            {
                convertHandler = IntPtr.Zero;
                convertHandler = ConversionInternal.NativeMethods.PdfToExcelInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);
                if (convertHandler == IntPtr.Zero || pagesCount == 0)
                    return false;

                NormalizePages(ref pagesArray);
                if (pagesArray.Length == 0)
                    return false;

                IsConverting = true;
                ConversionInternal.NativeMethods.PdfToExcelStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
                IsConverting = false;

                // Clearing the handle ends the window in which Cancel reaches native code.
                convertHandler = IntPtr.Zero;
            }
            else
            {
                convertHandler = IntPtr.Zero;
                convertHandler = ConversionInternal.NativeMethods.PdfToTableInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);
                if (convertHandler == IntPtr.Zero || pagesCount == 0)
                    return false;

                NormalizePages(ref pagesArray);
                if (pagesArray.Length == 0)
                    return false;

                IsConverting = true;
                ConversionInternal.NativeMethods.PdfToTableStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
                IsConverting = false;

                convertHandler = IntPtr.Zero;
            }
            // Keeps the progress delegate reachable until after whichever start call ran, so its
            // function pointer stays valid during the native work.
            GC.KeepAlive(progress);

            return true;
        }

        public override void Cancel()
        {
            if (convertHandler == IntPtr.Zero)
                return;

            if (mode == ExcelMode.PageTextsOnSheet)
                ConversionInternal.NativeMethods.PdfToExcelCancel(convertHandler);
            else
                ConversionInternal.NativeMethods.PdfToTableCancel(convertHandler);
        }
    }
}
