using System;
using RenvoNor.Options;
using System.Runtime.InteropServices;
using System.IO;

namespace RenvoNor.Converter
{
    public class CPDFConverterExcel : CPDFConverter
    {
        private ConversionCore.ExcelMode mode;
        public CPDFConverterExcel(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertExcelOptions excelOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConversionCore.ConvertOptions opts = new ConversionCore.ConvertOptions();
            opts.isContainOcrBg = excelOptions.IsContainOCRBgImage;
            opts.isContainImg = excelOptions.IsContainImages;
            opts.isContainAnnot = excelOptions.IsContainAnnotations;
            opts.isOnlyAiTable = excelOptions.IsAILayoutAnalysis;

            if (excelOptions.IsAllowOCR || excelOptions.IsAILayoutAnalysis)
            {
                OCRCheck();
            }

            if ((excelOptions.IsAllowOCR || excelOptions.IsAILayoutAnalysis) && IsAllowOCR)
            {
                if (ocr_language != excelOptions.OCRLanguage || ocrEngine == null)
                {
                    ocr_language = excelOptions.OCRLanguage;
                    if (ocrEngine != null)
                        ocrEngine.Release();
                    ocrEngine = new ComDocumentAIKit.ComDocumentAIOCR(Path.Combine(ocrModelFolderPath, StringResources.Strings.OcrModelFolderName()), ocr_language);
                    if (tablerecEngine != null)
                        tablerecEngine.Release();
                    tablerecEngine = new ComDocumentAIKit.ComDocumentAITableRec(ocrEngine, detectionEngine);
                }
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

            if ((excelOptions.WorksheetOpts == WorksheetOptions.ForEachBlock) && excelOptions.ContentOpts == ContentOptions.OnlyTable)
                opts.excelMode = ConversionCore.ExcelMode.OneTableOneSheet;
            else if (excelOptions.WorksheetOpts == WorksheetOptions.ForEachPage && excelOptions.ContentOpts == ContentOptions.OnlyTable)
                opts.excelMode = ConversionCore.ExcelMode.PageTablesOneSheet;
            else if (excelOptions.WorksheetOpts == WorksheetOptions.ForTheDocument && excelOptions.ContentOpts == ContentOptions.OnlyTable)
                opts.excelMode = ConversionCore.ExcelMode.AllPagesTablesSingleSheet;
            else if ((excelOptions.WorksheetOpts == WorksheetOptions.ForEachBlock) && excelOptions.ContentOpts == ContentOptions.AllContent)
                opts.excelMode = ConversionCore.ExcelMode.PageTablesTextsOneSheet;
            else if (excelOptions.WorksheetOpts == WorksheetOptions.ForEachPage && excelOptions.ContentOpts == ContentOptions.AllContent)
                opts.excelMode = ConversionCore.ExcelMode.PageTablesTextsOneSheet;
            else if (excelOptions.WorksheetOpts == WorksheetOptions.ForTheDocument && excelOptions.ContentOpts == ContentOptions.AllContent)
                opts.excelMode = ConversionCore.ExcelMode.AllPagesTablesTextsSingleSheet;
            else if (excelOptions.ContentOpts == ContentOptions.TextAndImage)
                opts.excelMode = ConversionCore.ExcelMode.PageTextsOnSheet;

            mode = opts.excelMode;

            GetOutputFilePath(StringResources.Strings.ExcelExtension(), outputFolderPath, ref outputFileName);

            IntPtr pointer = IntPtr.Zero;
            if (progress != null)
            {
                pointer = Marshal.GetFunctionPointerForDelegate(progress);
            }

            if (opts.excelMode == ConversionCore.ExcelMode.PageTextsOnSheet)
            {
                convertHandler = IntPtr.Zero;
                convertHandler = ConversionCore.NativeMethods.CreateExcelTextConverter(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);
                if (convertHandler == IntPtr.Zero || pagesCount == 0)
                    return false;

                UpdatePagesArray(ref pagesArray);
                if (pagesArray.Length == 0)
                    return false;

                IsConverting = true;
                ConversionCore.NativeMethods.StartExcelTextConvert(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
                IsConverting = false;

                convertHandler = IntPtr.Zero;
            }
            else
            {
                convertHandler = IntPtr.Zero;
                convertHandler = ConversionCore.NativeMethods.CreateExcelTableConverter(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);
                if (convertHandler == IntPtr.Zero || pagesCount == 0)
                    return false;

                UpdatePagesArray(ref pagesArray);
                if (pagesArray.Length == 0)
                    return false;

                IsConverting = true;
                ConversionCore.NativeMethods.StartExcelTableConvert(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
                IsConverting = false;

                convertHandler = IntPtr.Zero;
            }

            return true;
        }

        public override void Cancel()
        {
            if (convertHandler == IntPtr.Zero)
                return;

            if (mode == ConversionCore.ExcelMode.PageTextsOnSheet)
                ConversionCore.NativeMethods.CancelExcelTextConvert(convertHandler);
            else
                ConversionCore.NativeMethods.CancelExcelTableConvert(convertHandler);
        }
    }
}
