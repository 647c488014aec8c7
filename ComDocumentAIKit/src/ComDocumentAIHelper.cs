using System;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Shared;

namespace ComDocumentAIKit{//ComDocumentAIKit namespace for class ComDocumentAIHelper
    /// <summary>
    /// Static entry point that loads the native libraries, applies the license and hands out model
    /// wrappers. Both constructors are private, so only the static members are reachable.
    /// </summary>
    public class ComDocumentAIHelper
    {
        /// <summary>
        /// Provide native method LoadLibrary(win) for calling from .Net Frame
        /// Method is for windows native library loading by LoadLibrary.
        /// </summary>
        /// <returns> LoadLibrary(win) function return 0 on failure, other value on success
        /// </returns>
        /// <param name="lpFileName">native library path
        /// </param>
        [DllImport("kernel32",CharSet=CharSet.Auto)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPTStr)]String lpFileName);

        /// <summary>
        /// Provide native method sdk_add_license for calling from .Net Frame
        /// Method is for add license token to SDK.
        /// </summary>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure
        /// </returns>
        /// <param name="license">License token
        /// </param>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_add_license")]
        private static extern Int32 native_add_license([MarshalAs(UnmanagedType.LPArray)]byte[] license);

        /// <summary>
        /// Provide native method sdk_add_license_file for calling from .Net Frame
        /// Method is for add license token to SDK.
        /// </summary>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure
        /// </returns>
        /// <param name="license_path">License token file full path
        /// </param>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_add_license_file")]
        private static extern Int32 native_add_license_file([MarshalAs(UnmanagedType.LPArray)]byte[] license_path);

        /// <summary>
        /// Provide native method sdk_model_info for calling from .Net Frame
        /// </summary>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure
        /// </returns>
        /// <param name="model_path">Target model file path
        /// </param>
        /// <param name="info">The string buffer is allocated by caller
        /// </param>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_model_info")]
        private static extern Int32 native_model_info([MarshalAs(UnmanagedType.LPArray)]byte[] model_path, StringBuilder info);

        /// <summary>
        /// Provide native method sdk_version for calling from .Net Frame
        /// Method is for get SDK version information.
        /// </summary>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure
        /// </returns>
        /// <param name="version">Buffer pointer to store version information
        /// </param>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_version")]
        private static extern Int32 native_version(StringBuilder version);
        
        /// <summary>
        /// Provide native method sdk_release for calling from .Net Frame
        /// Method is for releasing SDK resources.
        /// </summary>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_release")]
        private static extern Int32 native_release();

        /// <summary>
        /// Set by the most recent AddLicense or AddLicensePath call, so a later failed call clears
        /// it even after an earlier success. While it is false, the Get methods return wrappers
        /// with no model loaded.
        /// </summary>
        private static bool _bSDKSetumpComplete = false;

        private ComDocumentAIHelper(){}
        /// <summary>
        /// Tries m as a license token first and, if the SDK rejects it, as a license file path.
        /// </summary>
        private ComDocumentAIHelper(string m){
            if(AddLicense(m) != ComDocumentAIResult.ErrorCode.e_SUCCESS){
                AddLicensePath(m);
            }
        }

        /// <summary>
        /// Provide native method sdk_add_license for calling from .Net Frame
        /// Method is for add license token to SDK.
        /// </summary>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure
        /// </returns>
        /// <param name="license">License token
        /// </param>
        public static ComDocumentAIResult.ErrorCode AddLicense(string license){
            int ret = native_add_license(Encoding.UTF8.GetBytes(license));
            if(ret == (int)ComDocumentAIResult.ErrorCode.e_SUCCESS){
                Logger.getInstance().WriteLog(StringConstants.getInstance().sSla_AddLicense);
                _bSDKSetumpComplete = true;
                return (ComDocumentAIResult.ErrorCode)ret;
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_LicenseApplyFail);
                _bSDKSetumpComplete = false;
                return (ComDocumentAIResult.ErrorCode)ret;
            }
        }
        
        /// <summary>
        /// Provide native method sdk_add_license_file for calling from .Net Frame
        /// Method is for add license file path to SDK.
        /// </summary>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure
        /// </returns>
        /// <param name="license_path">License token file full path
        /// </param>
        public static ComDocumentAIResult.ErrorCode AddLicensePath(string license_path){
            int ret = native_add_license_file(Encoding.UTF8.GetBytes(license_path));
            if(ret == (int)ComDocumentAIResult.ErrorCode.e_SUCCESS){
                Logger.getInstance().WriteLog(StringConstants.getInstance().sSla_AddLicense);
                _bSDKSetumpComplete = true;
                return (ComDocumentAIResult.ErrorCode)ret;
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_LicensePathApplyFail);
                _bSDKSetumpComplete = false;
                return (ComDocumentAIResult.ErrorCode)ret;
            }
        }

        /// <summary>
        /// Windows platform DocumentAI library loader
        /// </summary>
        /// <param name="LibFolderPath">DocumentAI native library's folder path</param>
        public static bool LoadNativeLibrary(string LibFolderPath){
            // Loads four libraries from one folder in a fixed order and returns false at the first
            // missing file or failed load. Libraries loaded before a failure stay loaded. Returns
            // true only when all four loaded.
            IntPtr pDll;
            try
            {
                String strDll_tess430_vc2010 = Path.Combine(LibFolderPath, StringConstants.getInstance().sTess430_vc2010);
                if(File.Exists(strDll_tess430_vc2010)){
                    pDll = LoadLibrary(strDll_tess430_vc2010);
                    if(pDll == IntPtr.Zero)
                        return false;
                }else{
                    return false;
                }
                String strDll_DocumentAI = Path.Combine(LibFolderPath, StringConstants.getInstance().sDocumentAI);
                if(File.Exists(strDll_DocumentAI)){
                    // Loading DocumentAI.dll explicitly from this folder lets the later DllImport
                    // calls resolve to the module already in the process.
                    pDll = LoadLibrary(strDll_DocumentAI);
                    if(pDll == IntPtr.Zero)
                        return false;
                }else{
                    return false;
                }
                String strDll_opencv_479 = Path.Combine(LibFolderPath, StringConstants.getInstance().sOpencv_479);
                if(File.Exists(strDll_opencv_479)){
                    pDll = LoadLibrary(strDll_opencv_479);
                    if(pDll == IntPtr.Zero)
                        return false;
                }else{
                    return false;
                }
                String strDll_zlibwapi = Path.Combine(LibFolderPath, StringConstants.getInstance().sZlibwapi);
                if(File.Exists(strDll_zlibwapi)){
                    pDll = LoadLibrary(strDll_zlibwapi);
                    if(pDll == IntPtr.Zero)
                        return false;
                }else{
                    return false;
                }
            }
            catch (Exception)
            {
                // Exceptions, such as invalid characters in the folder path, are reported as a
                // false return rather than thrown.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Provide option to let developer turn on debug log.
        /// </summary>
        /// <param name="enable">enable or disable DocumentAI debug log</param>
        public static void EnableDebug(bool enable){
            // Printing is enabled before the on message and disabled only after the off message,
            // so both messages are printed.
            if(enable){
                Logger.getInstance().EnableLogPrint();
                Logger.getInstance().WriteLog(StringConstants.getInstance().sDebugModeOn);
            }else{
                Logger.getInstance().WriteLog(StringConstants.getInstance().sDebugModeOff);
                Logger.getInstance().DisableLogPrint();
            }
        }

            
        /// <summary>
        /// Provide ComDocumentAIOCR object to invokes
        /// </summary>
        /// <param name="model_path">DocumentAI model file full path</param>
        /// <param name="language">target OCR's language</param>
        /// <returns> 
        /// Return valid ComDocumentAIOCR object on success, 
        /// invalid ComDocumentAIOCR contains ERR_NULL_HANDLER error code as err_ member variable.
        /// </returns>
        public static ComDocumentAIOCR GetDocumentAIOCR(string model_path, ComDocumentAIOCR.Language language){
            // Without a license the no-model constructor is used, so callers always get a non-null
            // object and must check its state.
            if(_bSDKSetumpComplete){
                return new ComDocumentAIOCR(model_path, language);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_RequestBeforeLicenseApply);
                return new ComDocumentAIOCR();
            }
        }

        /// <summary>
        /// Provide ComDocumentAIDetection object to invokes
        /// </summary>
        /// <param name="model_path">DocumentAI model file full path</param>
        /// <returns> 
        /// Return valid ComDocumentAIDetection object on success, 
        /// invalid ComDocumentAIDetection contains ERR_NULL_HANDLER error code as err_ member variable.
        /// </returns>
        public static ComDocumentAIDetection GetDocumentAIDetection(string model_path){
            if(_bSDKSetumpComplete){
                return new ComDocumentAIDetection(model_path);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_RequestBeforeLicenseApply);
                return new ComDocumentAIDetection();
            }
        }

        /// <summary>
        /// Provide ComDocumentAIImageProcess object to invokes
        /// </summary>
        /// <param name="model_path">DocumentAI model file full path</param>
        /// <returns> 
        /// Return valid ComDocumentAIImageProcess object on success, 
        /// invalid ComDocumentAIImageProcess contains ERR_NULL_HANDLER error code as err_ member variable.
        /// </returns>
        public static ComDocumentAIImageProcess GetDocumentAIImageProcess(string model_path){
            if(_bSDKSetumpComplete){
                return new ComDocumentAIImageProcess(model_path);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_RequestBeforeLicenseApply);
                return new ComDocumentAIImageProcess();
            }
        }

        /// <summary>
        /// Provide ComDocumentAITableRec object to invokes
        /// </summary>
        /// <param name="model_path">DocumentAI model file full path</param>
        /// <returns> 
        /// Return valid ComDocumentAITableRec object on success, 
        /// invalid ComDocumentAITableRec contains ERR_NULL_HANDLER error code as err_ member variable.
        /// </returns>
        public static ComDocumentAITableRec GetDocumentAITableRec(string model_path, bool enable_table_detection, bool enable_ocr_rec, ComDocumentAIOCR.Language language = ComDocumentAIOCR.Language.UNKNOWN){
            // language defaults to UNKNOWN when the caller omits it.
            if(_bSDKSetumpComplete){
                return new ComDocumentAITableRec(model_path, enable_table_detection, enable_ocr_rec, language);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_RequestBeforeLicenseApply);
                return new ComDocumentAITableRec();
            }
        }
        
        /// <summary>
        /// Provide native method sdk_model_info for calling from .Net Frame
        /// </summary>
        /// <param name="model_path">Target model path</param>
        /// <param name="err">DocumentAIRet type for getting return code of native's sdk_model_info</param>
        /// <returns>return model information, error return empty string.</returns>
        public static string GetModelInfo(string model_path, out ComDocumentAIResult.ErrorCode err){
            // Returned unchanged when the native call fails.
            string result = StringConstants.getInstance().sJson_Empty;
            // The native side writes into this caller-owned buffer, so its 4096-character capacity
            // is all the room the model info gets.
            StringBuilder buffer = new StringBuilder(4096);
            err = (ComDocumentAIResult.ErrorCode)native_model_info(Encoding.UTF8.GetBytes(model_path + "\0"), buffer);
            if(err == ComDocumentAIResult.ErrorCode.e_SUCCESS){
                result = buffer.ToString();
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelInfoFail);
            }
            // Logged on success and on failure alike; on failure the logged value is the default
            // string.
            Logger.getInstance().WriteLog(StringConstants.getInstance().sModelInfoIs + result);
            return result;
        }

        /// <summary>
        /// Provide native method sdk_version for calling from .Net Frame
        /// Method is for get SDK version information.
        /// </summary>
        /// <param name="err">DocumentAIRet type for getting return code of native's sdk_version</param>
        /// <returns>return SDK version string with release type as postifex, error return empty string</returns>
        public static string GetVersion(out ComDocumentAIResult.ErrorCode err){

            string result = StringConstants.getInstance().sJson_Empty;
            // A capacity of 30 characters is all the room the native version string gets.
            StringBuilder buffer = new StringBuilder(30);
            err = (ComDocumentAIResult.ErrorCode)native_version(buffer);
            if(err == ComDocumentAIResult.ErrorCode.e_SUCCESS){
                result = buffer.ToString();
                // The release-type suffix is added only on success. On failure the default string
                // is returned and, unlike GetModelInfo, no error is logged.
                result += StringConstants.getInstance().sReleaseType;
            }

            Logger.getInstance().WriteLog(StringConstants.getInstance().sSdkVersionIs + result);
            return result;
        }
    
        /// <summary>
        /// Provide native method sdk_release for calling from caller
        /// Method is for get DocumentAI's resourece releasing
        /// This method could be called after the object delete or scope releasing
        /// </summary>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure
        /// </returns>
        public static ComDocumentAIResult.ErrorCode Release(){
            // Frees SDK-wide resources, separately from per-object handle release. The license
            // flag is not reset here, so the Get methods keep building wrappers after this call.
            return (ComDocumentAIResult.ErrorCode)native_release();
        }
    }
}//ComDocumentAIKit namespace for class ComDocumentAIHelper
