/*
 * Keeps, in one lazily created shared instance, the fixed log prefixes, native library file names
 * and message texts that the kit writes to its log. Callers get the instance through getInstance
 * and read its readonly fields, often appending an error code, as the table recognizer does when
 * creation fails. Every field is assigned once at construction and never changes.
 */
using System;

namespace Shared
{//shared namespace for class StringConstants
    class StringConstants{
        /// <summary>
        /// Created on the first getInstance call and then kept for the life of the process.
        /// </summary>
        private static volatile StringConstants instance = null;
        private static readonly object syncRoot = new Object();

        /// <summary>
        /// Private so that getInstance is the only way to get an instance.
        /// </summary>
        private StringConstants(){}

        /// Singleton Getter
        internal static StringConstants getInstance()
        {
            // Every call takes the lock, even after creation, so threads racing on the first call
            // still produce one instance.
            lock (syncRoot) {
                if (instance == null)
                    instance = new StringConstants();

                return instance;
            }
        }

        // log prefixes
        internal readonly string sLogPrefix = " [DocumentAI] ";
        /// <summary>
        /// The error and native prefixes start with the same tag as sLogPrefix, so every kit
        /// message can be found by that tag.
        /// </summary>
        internal readonly string sErrLogPrefix = " [DocumentAI][ERROR] ";
        internal readonly string sNativeErrLogPrefix = " [DocumentAI][NATIVE] ";

        // native library file names
        internal readonly string sTess430_vc2010 = "tess430_vc2010.dll";
        /// <summary>
        /// The tests copy these same four file names into a folder, and loading from that folder
        /// succeeds only once all four are present.
        /// </summary>
        internal readonly string sDocumentAI = "DocumentAI.dll";
        internal readonly string sOpencv_479 = "opencv_world479.dll";
        internal readonly string sZlibwapi = "zlibwapi.dll";

        // messages
        internal readonly string sJson_Empty = "";
        /// <summary>
        /// The tests expect the reported version string to end with this suffix.
        /// </summary>
        internal readonly string sReleaseType = "-release";
        internal readonly string sSla_AddLicense = "license applied";
        internal readonly string sDebugModeOn = "debug log on";
        internal readonly string sDebugModeOff = "debug log off";
        internal readonly string sModelInfoIs = "model info is ";
        internal readonly string sSdkVersionIs = "sdk version is ";
        internal readonly string sErr_LicenseApplyFail = "license apply failed";
        internal readonly string sErr_LicensePathApplyFail = "license file apply failed";
        internal readonly string sErr_RequestBeforeLicenseApply = "requested before a license was applied";
        internal readonly string sErr_ModelInfoFail = "model info failed";
        internal readonly string sErr_LayoutModelOpenFail = "layout analysis model open failed: ";
        internal readonly string sErr_StampModelOpenFail = "stamp detection model open failed: ";
        internal readonly string sErr_LayoutModelLoadedFail = "detection model is not loaded";
        internal readonly string sCSImageCreateFail = "image create failed";
        internal readonly string sErr_OcrCreateFail = "ocr model create failed: ";
        /// <summary>
        /// Used alone when Predict finds no handle, and as a prefix to the enum name when creation
        /// fails, giving for example "model function unsupportede_FILE_NOT_FOUND".
        /// </summary>
        internal readonly string sErr_ModelFunctionUnsupported = "model function unsupported";
        internal readonly string sErr_ReadImageFail = "read image failed";
        internal readonly string sErr_MagicColorCreateFail = "magic color model create failed: ";
        internal readonly string sErr_DewarpCreateFail = "dewarp model create failed: ";
    }
}//shared namespace for class StringConstants
