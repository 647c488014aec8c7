using System.Runtime.InteropServices;

namespace RenvoNor.Converter
{
    /// <summary>
    /// The type of converting PDF.
    /// </summary>
    public enum CPDFConvertType
    {
        /// <summary>
        /// Members are numbered implicitly from 0 to 10, so inserting one before the end shifts
        /// every later value.
        /// </summary>
        CPDFConvertTypeWord,
        CPDFConvertTypePPT,
        CPDFConvertTypeExcel,
        CPDFConvertTypeTxt,
        CPDFConvertTypeCsv,
        CPDFConvertTypeImg,
        CPDFConvertTypeRtf,
        CPDFConvertTypeHtml,
        CPDFConvertTypeJsonTable,
        CPDFConvertTypeJsonText,
        CPDFConvertTypePDFEditable
    }

    /// <summary>
    ///  The license authority error code.
    /// </summary>
    public enum LicenseError
    {
        /// <summary>
        /// Success is 1000, not zero, so a result must be compared with ERR_SUCCESS rather than
        /// tested for zero.
        /// </summary>
        ERR_SUCCESS = 1000,
        ERR_UNKNOWN = 1001,
        ERR_LIBRARY_NOT_INIT = 1002,
        ERR_VERIFY = 1003,
        ERR_INVALID = 1004,
        ERR_OVERDUE = 1005,
        ERR_DATA = 1006,
        ERR_PLATFORM = 1007,
        ERR_IDENTIFIER = 1008
    }

    /// <summary>
    ///  The error code of conversion.
    /// </summary>
    public enum ConvertError
    {
        ERR_SUS = 0,
        ERR_ENCRYPT = 1,
        ERR_PERMISSION = 2,
        ERR_MALLOC = 3,
        ERR_UNKNOWN = 4,
        ERR_PDFERROR = 5,
        ERR_FILE = 6,
        ERR_FORMAT = 7,
        ERR_SECURITY = 8,
        ERR_PAGE = 9,
        /// <summary>
        /// Implicitly 10, and ERR_CONVERTING 11, which keeps the explicit 12 below contiguous.
        /// </summary>
        ERR_NONE,
        ERR_CONVERTING,
        ERR_INTERRUPT = 12
    }

    /// <summary>
    /// Callback methods related to the conversion progress.
    /// </summary>
    /// <param name="pageIndex"></param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnProgress(int pageIndex);
 }
