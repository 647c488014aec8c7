using RenvoNor.Native;
using System;
using System.Runtime.InteropServices;
using RenvoNor.Options;

namespace RenvoNor
{
    /// <summary>
    /// Structure of the option configuration when converting PDF.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ConvertOptions
    {
        /// <summary>
        /// Sets whether to use AI recognition to process the content of the specified page.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isOnlyAiTable;
        /// <summary>
        /// Whether the converted content includes images, including inserted images and vector graphics.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isContainImg;
        /// <summary>
        /// Merge the converted images. The rule is to merge on the basis of maintaining the original mode of the file.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isImgsMerge;
        /// <summary>
        /// To convert image resolution of PDF
        /// </summary>
        public uint imgDpi;
        /// <summary>
        /// Convert to JPEG or PNG
        /// </summary>
        public ImgType imgType;
        /// <summary>
        /// Whether the converted content includes annotation contents, such as comments and notes.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isContainAnnot;
        /// <summary>
        /// Whether convert the annotation into an image.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isAnnotToImg;
        /// <summary>
        /// Whether convert a vector into an image.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isPathToImg;
        /// <summary>
        /// Whether the converted content includes Spaces and line breaks.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isContainEmptyChar;
        /// <summary>
        /// Whether to convert Word in multi-column (false) or single-column (true) mode.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isFlowLayout;
        /// <summary>
        /// Convert the way
        /// </summary>
        public ExcelMode excelMode;
        /// <summary>
        /// Convert into worksheets in the workbook within the Excel, or each page of the document into a worksheet.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isSingleSheetOfExcel;
        /// <summary>
        /// Whether the conversion supports OCR
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isAllowOcr;
        /// <summary>
        /// Whether OCR converted content includes a background image.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isContainOcrBg;
        /// <summary>
        /// Conversion OCR language
        /// </summary>
        public OCRLanguage ocrLanguage;
        /// <summary>
        /// Support conversion to HTML
        /// </summary>
        public PageAndNavigationPaneOptions htmlOptions;
        /// <summary>
        /// Support worksheets merged into one when converted to CSV,
        /// TRUE: merged into one, false: not merged.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isCsvMerge;
    };

    /// <summary>
    /// Enumeration of conversion mode.
    /// </summary>
    internal enum ExcelMode
    {
        /// <summary>
        /// Members are sent by their ordinal inside ConvertOptions, so their order must match the
        /// native side. CPDFConverterExcel picks this for ForEachTable with OnlyTable, and it is
        /// also the value (0) of every ConvertOptions built without setting excelMode.
        /// </summary>
        OneTableOneSheet, //One table, one table
        /// <summary>
        /// Chosen by CPDFConverterExcel for ForEachPage with OnlyTable.
        /// </summary>
        PageTablesOneSheet, //Page table, single page
        /// <summary>
        /// Chosen for ForTheDocument with OnlyTable.
        /// </summary>
        AllPagesTablesSingleSheet, //A single table of all tables of all pages
        /// <summary>
        /// Chosen for both ForEachTable and ForEachPage when ContentOpts is AllContent.
        /// </summary>
        PageTablesTextsOneSheet,	//Table text, single page
        /// <summary>
        /// Chosen whenever ContentOpts is OnlyText and no earlier branch matched. It is the only
        /// mode run through the PdfToExcel entry points, and Cancel checks for it to pick the
        /// matching cancel call.
        /// </summary>
        PageTextsOnSheet, //Full text, single page
        /// <summary>
        /// Chosen for ForTheDocument with AllContent.
        /// </summary>
        AllPagesTablesTextsSingleSheet //All tables on all pages and the full text of all subsheets
    };

    /// <summary>
    /// Enumeration of image resolution.
    /// </summary>
    internal enum ImageDpi
    {
        /// <summary>
        /// Members take ordinals 0 to 4. The resolution is carried by the names only, not by the
        /// numeric values.
        /// </summary>
        IMG_72,
        IMG_144,
        IMG_300,
        IMG_450,
        IMG_600
    };

    /// <summary>
    /// Callback method related to whether converting authorization is supported.
    /// </summary>
    /// <param name="err"></param>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
    internal delegate bool ConvertAuthority([MarshalAs(UnmanagedType.LPUTF8Str)] string err);
}
namespace RenvoNor
{
    /// <summary>
    /// Callback method with which the converter engine hands a page image to OCR.
    /// </summary>
    /// <param name="imgPath"></param>
    /// <returns></returns>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool NativeOcrCallback([MarshalAs(UnmanagedType.LPUTF8Str)] string imgPath);
}
