/*
 * Public option classes for image, JSON, editable-PDF, RTF, CSV, HTML and Excel conversions, each
 * a set of public fields with defaults that a caller adjusts before converting. In these classes
 * OCR and AI layout analysis default to off, images and annotations default to included, and the
 * OCR language defaults to English from the ComDocumentAIKit enum.
 */
using ComDocumentAIKit;

namespace RenvoNor.Options
{
    public class CPDFConvertImgOptions
    {
        public bool IsContainAnnotations = true;
        public ImgType ImageType = ImgType.PNG;
        /// <summary>
        /// Resolution for rendered page images; it defaults to 200 and is unsigned, so it cannot be
        /// negative.
        /// </summary>
        public uint ImageDpi = 200;
    }

    public class CPDFConvertJsonOptions 
    {
        public bool IsAllowOCR = false;
        public bool IsAILayoutAnalysis = false;
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ENGLISH;
    }

    public class CPDFConvertPDFEditableOptions
    {
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ENGLISH;
    }

    public class CPDFConvertRTFOptions
    {
        public bool IsAllowOCR = false;
        public bool IsAILayoutAnalysis = false;
        public bool IsContainOCRBgImage = true;
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ENGLISH;
        public bool IsContainAnnotations = true;
        public bool IsContainImages = true;
    }

    public class CPDFConvertCsvOptions
    {
        public bool IsMergeCSV = false;
        public bool IsAILayoutAnalysis = false;
    }

    public class CPDFConvertHTMLOptions
    {
        public PageAndNavigationPaneOptions PageAndNavigationPaneOpts; // HTML image navigation panel display option

        public bool IsAllowOCR = false;
        public bool IsAILayoutAnalysis = false;

        public bool IsContainOCRBgImage = true;
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ENGLISH;

        public bool IsContainAnnotations = true;
        public bool IsContainImages = true;
    }

    public class CPDFConvertExcelOptions
    {
        public bool IsAllowOCR = false;
        public bool IsAILayoutAnalysis = false;
        public WorksheetOptions WorksheetOpts = WorksheetOptions.ForEachPage;     // Worksheet option
        public ContentOptions ContentOpts = ContentOptions.AllContent;       // Content options
        public bool IsContainOCRBgImage = true;
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ENGLISH;

        public bool IsContainAnnotations = true;
        public bool IsContainImages = true;
    }
}
