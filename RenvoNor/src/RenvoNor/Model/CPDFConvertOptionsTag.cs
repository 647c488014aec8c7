/*
 * Public option classes for PPT, text and Word conversions, in the same field-with-default style
 * as the other option classes: OCR off, images and annotations included, English OCR language.
 */
using ComDocumentAIKit;

namespace RenvoNor.Options
{
    public class CPDFConvertPPTOptions 
    {
        // ai layout analysis
        public bool IsAllowOCR = false;
        public bool IsAILayoutAnalysis = false;
        public bool IsContainOCRBgImage = true;
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ENGLISH;

        // Multimedia and Annotation
        public bool IsContainAnnotations = true;
        public bool IsContainImages = true;
    }

    public class CPDFConvertTxtOptions 
    {
        // AI Layout Analysis
        public bool IsAllowOCR = false;
        /// <summary>
        /// Text options have only the OCR switch and language, with no layout-analysis or image
        /// fields.
        /// </summary>
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ENGLISH;
    }

    public class CPDFConvertWordOptions
    {
        // ai layout analysis
        public bool IsAllowOCR = false;
        public bool IsAILayoutAnalysis = false;
        public bool IsContainOCRBgImage = true;
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ENGLISH;

        // Multimedia and Annotation
        public bool IsContainAnnotations = true;
        public bool IsContainImages = true;

        // Layout Options
        public LayoutOptions LayoutOpts = LayoutOptions.RetainPageLayout;
    }
}
