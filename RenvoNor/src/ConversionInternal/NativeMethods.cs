/*
 * Declares the P/Invoke entry points of the native converter library, plus helpers that preload
 * its files and check a license key. Every conversion format declared here follows one pattern: an
 * InitWork call returns an opaque work handle and writes a ConvertError back through a ref
 * argument, a StartWork call runs the job on that handle for a page list, and a Cancel call takes
 * the same handle. LoadNativeLibrary preloads the library files from a folder, and CPDFConverter
 * keeps its result as the gate for license checks and resource setup. VerifyLicense combines
 * IsSDKDeveloper, GetMachineId and LicenseVerify, and retries once with a second device
 * identifier.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using RenvoNor;
using RenvoNor.KeySign;
using Converter = RenvoNor.Converter;

namespace ConversionInternal
{
    /// <summary>
    /// This class is internal NET wrapper for C_TYPE interface
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// Module name used by every native declaration below except LoadLibrary; each declaration
        /// is resolved when it is first called, not when the class loads.
        /// </summary>
        private const string DLLName = "CPDFConverterNative.dll";
        /// <summary>
        /// Gives the converter its resource folder; CPDFConverter.InitResource calls it only after
        /// InitLibrary has reported success.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_InitConverter")]
        public static extern void InitConverter(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string resourcePath);

        /// <summary>
        /// Returns the page count of a PDF that may be password-protected; the CPDFConverter
        /// constructor clamps a negative result to 0.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_GetPagesCount")]
        public static extern Int32 GetPagesCount([In] [MarshalAs(UnmanagedType.LPWStr)] string inputPath,
                                  [In] [MarshalAs(UnmanagedType.LPWStr)] string inputPassword);

        /// <summary>
        /// Registers a function pointer that native code can call. No CallingConvention is given,
        /// so the default Winapi convention applies, and the delegate behind the pointer must stay
        /// referenced for as long as native code may call it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "C_SetOcrCallback")]
        public static extern void SetOcrCallback(IntPtr callback);

        /// <summary>
        /// Sends one JSON result string back to native code as UTF-16; OnOCRRecognizeImage calls it
        /// up to three times per image, in the order OCR text, layout regions, tables.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_SetOcrResult")]
        public static extern void SetOcrResult([In] string pResult);

        /// <summary>
        /// Its return value is passed straight to GetOcrKey by InitOCRLibrary.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_GetOcrSecret")]
        public static extern String GetOcrSecret();

        /// <summary>
        /// Takes its argument as an ANSI string but returns a raw pointer, which InitOCRLibrary
        /// reads as a UTF-16 string with Marshal.PtrToStringUni before passing it to the OCR kit's
        /// AddLicense.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "C_GetOcrKey")]
        public static extern System.IntPtr GetOcrKey([In] [MarshalAs(UnmanagedType.LPStr)] string str);

        /** pdf to word **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToWord_InitWork")]
        public static extern IntPtr PdfToWordInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        /// <summary>
        /// Runs a job created by PdfToWordInitWork. p_pages is marked In/Out, so the native side
        /// can write into the array. Its length is passed separately as pages_count because the
        /// array crosses as a bare pointer, so the two must agree. output_path is passed by
        /// reference and may come back replaced.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToWord_StartWork")]
        public static extern void PdfToWordStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        /// <summary>
        /// Takes the same handle that PdfToWordInitWork returned.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "C_PdfToWord_Cancel")]
        public static extern void PdfToWordCancel(IntPtr work);

        /** pdf to ppt **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToPPT_InitWork")]
        public static extern IntPtr PdfToPPTInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        /// <summary>
        /// Same handle, page-array and output-path contract as PdfToWordStartWork.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToPPT_StartWork")]
        public static extern void PdfToPPTStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToPPT_Cancel")]
        public static extern void PdfToPPTCancel(IntPtr work);

        /** pdf to excel **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToExcel_InitWork")]
        public static extern IntPtr PdfToExcelInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToExcel_StartWork")]
        public static extern void PdfToExcelStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToExcel_Cancel")]
        public static extern void PdfToExcelCancel(IntPtr work);

        /** pdf to table **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToTable_InitWork")]
        public static extern IntPtr PdfToTableInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToTable_StartWork")]
        public static extern void PdfToTableStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToTable_Cancel")]
        public static extern void PdfToTableCancel(IntPtr work);

        /** pdf to csv **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToCSV_InitWork")]
        public static extern IntPtr PdfToCSVInitWork(
           [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
           [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
           [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
           [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
           [In] ConvertOptions param,
           [In] [Out] ref Converter.ConvertError err);

        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToCSV_StartWork")]
        public static extern void PdfToCSVStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToCSV_Cancel")]
        public static extern void PdfToCSVCancel(IntPtr work);

        /** pdf to rtf **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToRTF_InitWork")]
        public static extern IntPtr PdfToRTFInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToRTF_StartWork")]
        public static extern void PdfToRTFStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToRTF_Cancel")]
        public static extern void PdfToRTFCancel(IntPtr work);

        /** pdf to html **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToHTML_InitWork")]
        public static extern IntPtr PdfToHTMLInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToHTML_StartWork")]
        public static extern void PdfToHTMLStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToHTML_Cancel")]
        public static extern void PdfToHTMLCancel(IntPtr work);

        /** pdf to txt **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToTxt_InitWork")]
        public static extern IntPtr PdfToTxtInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToTxt_StartWork")]
        public static extern void PdfToTxtStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToTxt_Cancel")]
        public static extern void PdfToTxtCancel(IntPtr work);

        /** pdf to img **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToImg_InitWork")]
        public static extern IntPtr PdfToImgInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToImg_StartWork")]
        public static extern void PdfToImgStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToImg_Cancel")]
        public static extern void PdfToImgCancel(IntPtr work);

        /** pdf to json **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToTableJson_InitWork")]
        public static extern IntPtr PdfToTableJsonInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        /// <summary>
        /// Returns void like the runners above; the JsonText and Editable runners below are the
        /// only ones declared to return bool.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToTableJson_StartWork")]
        public static extern void PdfToTableJsonStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToTableJson_Cancel")]
        public static extern void PdfToTableJsonCancel(IntPtr work);

        /** pdf to json **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToJsonText_InitWork")]
        public static extern IntPtr PdfToJsonTextInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        /// <summary>
        /// With no MarshalAs on the return, the bool is read as a 4-byte Win32 BOOL, unlike
        /// IsSDKDeveloper, which reads a single byte.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToJsonText_StartWork")]
        public static extern bool PdfToJsonTextStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToJsonText_Cancel")]
        public static extern void PdfToJsonTextCancel(IntPtr work);

        /** pdf to pdfeditable **/
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToEditable_InitWork")]
        public static extern IntPtr PdfToEditableInitWork(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string input_path,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_folder,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string output_name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string password,
            [In] ConvertOptions param,
            [In] [Out] ref Converter.ConvertError err);

        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_PdfToEditable_StartWork")]
        public static extern bool PdfToEditableStartWork(
            [In] IntPtr work,
            [In] [Out] int[] p_pages, int pages_count,
            [In] IntPtr progress,
            [In] [Out] ref String output_path);

        [DllImport(DLLName, EntryPoint = "C_PdfToEditable_Cancel")]
        public static extern void PdfToEditableCancel(IntPtr work);

        /// <summary>
        /// Win32 LoadLibrary. CharSet.Auto selects the wide-character variant on current Windows,
        /// and a result of IntPtr.Zero means the file could not be loaded, which LoadNativeLibrary
        /// treats as failure.
        /// </summary>
        [DllImport("kernel32", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Auto, EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(
            [MarshalAs(UnmanagedType.LPTStr)] string filename);

        /// <summary>
        /// No CharSet is set, so key is marshalled as an ANSI string by default, like deviceID, and
        /// isFree as a 4-byte BOOL. Both calls in VerifyLicense pass false for isFree.
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_LicenseVerify")]
        public static extern Converter.LicenseError LicenseVerify(
            [In] string key,
            bool isFree,
            [In] [MarshalAs(UnmanagedType.LPStr)] string deviceID);

        /// <summary>
        /// The I1 attribute reads the return value as one byte, so any non-zero byte means true.
        /// </summary>
        [DllImport(DLLName, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_IsSDKDeveloper")]
        [return: MarshalAsAttribute(UnmanagedType.I1)]
        public static extern bool IsSDKDeveloper();

        /// <summary>
        /// Builds a device identifier from up to three WMI queries, tried in order. A later query
        /// runs only when the earlier ones left machineName null or empty, and values are trimmed,
        /// so a whitespace-only value counts as empty.
        /// </summary>
        private static string GetMachineId()
        {
            // Starting value, kept when a query yields no objects at all.
            string machineName = KeySignStrings.DefaultResultText();
            ManagementObjectSearcher search = new ManagementObjectSearcher(KeySignStrings.Value1());
            // Stops at the first object with a non-empty value. Each object overwrites
            // machineName, so an object with an empty value does not end the loop.
            foreach (ManagementObject mo in search.Get())
            {
                machineName = mo[KeySignStrings.Value2()].ToString().Trim();
                if (!string.IsNullOrEmpty(machineName))
                {
                    break;
                }
            }
            if (string.IsNullOrEmpty(machineName))
            {
                search = new ManagementObjectSearcher(KeySignStrings.Value3());
                foreach (ManagementObject mo in search.Get())
                {
                    machineName = mo[KeySignStrings.Value2()].ToString().Trim();
                    if (!string.IsNullOrEmpty(machineName))
                    {
                        break;
                    }
                }
                if (string.IsNullOrEmpty(machineName))
                {
                    // The last fallback reads a different property, the one named by
                    // KeySignStrings.Value5, from its objects.
                    search = new ManagementObjectSearcher(KeySignStrings.Value4());
                    foreach (ManagementObject mo in search.Get())
                    {
                        machineName = mo[KeySignStrings.Value5()].ToString().Trim();
                        if (!string.IsNullOrEmpty(machineName))
                        {
                            break;
                        }
                    }
                }
            }
            // Can be empty when every object returned held only empty or whitespace values.
            return machineName;
        }

        /// <summary>
        /// Preloads the library files from dirPath with LoadLibrary and reports whether every
        /// needed file loaded. In a 64-bit process it first loads the file named by
        /// KeySignStrings.Value6 and returns false at once if that file is missing or fails to
        /// load, without trying the second file. A 32-bit process skips that step. Both then need
        /// the file named by Value7.
        /// </summary>
        internal static bool LoadNativeLibrary(string dirPath)
        {
            if (IntPtr.Size != 4) //64
            {
                string x64file = System.IO.Path.Combine(dirPath, KeySignStrings.Value6());
                if (!System.IO.File.Exists(x64file) || (LoadLibrary(x64file) == IntPtr.Zero))
                {
                    return false;
                }
            }

            // File.Exists is checked first, so a missing file returns false without calling
            // LoadLibrary.
            string file = System.IO.Path.Combine(dirPath, KeySignStrings.Value7());
            return System.IO.File.Exists(file) && (LoadLibrary(file) != IntPtr.Zero);
        }

        /// <summary>
        /// verify the license key.
        /// </summary>
        public static Converter.LicenseError VerifyLicense(string license)
        {
            // This is the result returned if an exception is thrown before the first LicenseVerify
            // call returns; after that, the catch returns whatever the latest attempt produced.
            Converter.LicenseError nret = Converter.LicenseError.ERR_UNKNOWN;

            try
            {
                // If the assembly location has no directory part, the method returns ERR_UNKNOWN
                // without calling into the library.
                string folder_path = System.IO.Path.GetDirectoryName(typeof(NativeMethods).Assembly.Location);
                if (folder_path == null)
                {
                    return Converter.LicenseError.ERR_UNKNOWN;
                }

                string machineid = KeySignStrings.DefaultResultText();
                // The machine identifier is gathered only when the native side reports an SDK
                // developer; otherwise the default text is sent as deviceID.
                if (IsSDKDeveloper())
                {
                    machineid = GetMachineId();
                }

                // First attempt; any result other than ERR_SUCCESS triggers exactly one retry.
                nret = LicenseVerify(license, false, machineid);
                if (nret != Converter.LicenseError.ERR_SUCCESS)
                {
                    // The retry uses the entry assembly's simple name as deviceID.
                    // GetEntryAssembly can return null when the process was started from unmanaged
                    // code, and the resulting exception goes to the catch, which returns the first
                    // attempt's result.
                    machineid = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
                    nret = LicenseVerify(license, false, machineid);
                }

                return nret;
            }
            catch (Exception)
            {
                return nret;
            }
        }
    }
}
