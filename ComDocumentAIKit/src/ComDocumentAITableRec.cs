/*
 * Wraps the native table-recognition engine behind a managed object that holds a single native
 * handle. A constructor creates the handle either from a model file or from the handles of
 * existing OCR and detection objects. Predict loads an image, runs inference, turns the native
 * result array into TableRecResult objects, and then frees both the result array and the image.
 * Any creation failure records its code in err_ and leaves native_handle_ at IntPtr.Zero, which is
 * the state Predict checks before it touches the native library. Release should come only after
 * the last Predict; after it, Predict returns an empty list with e_MODEL_FUNCTION_UNSUPPORTED.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Shared;

namespace ComDocumentAIKit
{//ComDocumentAIKit namespace for class ComDocumentAITableRec
    public class ComDocumentAITableRec : ComDocumentAI
    {
        /// kind of table to recognize
        public enum TableType
        {
            /// <summary>
            /// Marshalled as its underlying integer, so the native side receives 0 for FramedTable.
            /// </summary>
            FramedTable // table ruled with lines
        }

        /// <summary>
        /// Returns a native error code that callers cast to ComDocumentAIResult.ErrorCode;
        /// model_path must arrive as NUL-terminated UTF-8 bytes, which the public constructor
        /// builds.
        /// </summary>
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_table_rec_create")]
        private static extern Int32 native_table_rec_create([MarshalAs(UnmanagedType.LPArray)]byte[] model_path, bool enable_table_detection, bool enable_ocr_rec, ComDocumentAIOCR.Language language, out IntPtr handle);

        [DllImport("DocumentAI.dll", EntryPoint = "sdk_table_rec_create_by_models")]
        private static extern Int32 native_table_rec_create_by_models(IntPtr ocr_handle, IntPtr detection_handle, out IntPtr handle);

        /// <summary>
        /// handle is passed by ref, so the native side gets the address of native_handle_;
        /// result_arr and result_count describe a native-owned array that is handed back to
        /// native_table_rec_release_result.
        /// </summary>
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_table_rec_infer")]
        private static extern Int32 native_table_rec_infer(ref IntPtr handle, ref CSImage image, bool enable_table_detection, bool enable_ocr_rec, TableType table_type, out IntPtr result_arr, out Int32 result_count);

        [DllImport("DocumentAI.dll", EntryPoint = "sdk_table_rec_release_result")]
        private static extern Int32 native_table_rec_release_result(IntPtr result_arr, Int32 result_count);

        /// <summary>
        /// An object built this way has no handle, so Predict on it reports
        /// e_MODEL_FUNCTION_UNSUPPORTED.
        /// </summary>
        internal ComDocumentAITableRec() {
            native_handle_ = IntPtr.Zero;
        }

        /// <summary>
        /// Table recognition with its own model
        /// </summary>
        public ComDocumentAITableRec(string model_path, bool enable_table_detection, bool enable_ocr_rec, ComDocumentAIOCR.Language language) {
            // The appended "\0" turns the bytes into a C string: for "m.model" the array is 8
            // bytes long and ends in a zero byte. UTF-8 keeps non-ASCII paths intact.
            err_ = (ComDocumentAIResult.ErrorCode)native_table_rec_create(Encoding.UTF8.GetBytes(model_path + "\0"), enable_table_detection, enable_ocr_rec, language, out native_handle_);
            if(err_ != ComDocumentAIResult.ErrorCode.e_SUCCESS){
                // Reset on failure so that whatever the native call wrote into the out handle is
                // never used by Predict or passed to Release.
                native_handle_ = IntPtr.Zero;
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported + err_.ToString());
            }
        }

        /// <summary>
        /// Table recognition reading cell text with an OCR object and finding tables with a detection object
        /// </summary>
        public ComDocumentAITableRec(ComDocumentAIOCR ocr, ComDocumentAIDetection detection) {
            // ocr is dereferenced without a check and must not be null; a null detection is passed
            // as a zero handle.
            err_ = (ComDocumentAIResult.ErrorCode)native_table_rec_create_by_models(ocr.GetNativeHandle(), detection == null ? IntPtr.Zero : detection.GetNativeHandle(), out native_handle_);
            if(err_ != ComDocumentAIResult.ErrorCode.e_SUCCESS){
                native_handle_ = IntPtr.Zero;
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported + err_.ToString());
            }
        }

        /// <summary>
        /// Recognize the tables of an image file
        /// </summary>
        /// <returns>return List of TableRecResult, empty on failure or when no table is found (e_INVALID_TABLE).</returns>
        public List<ComDocumentAIResult.TableRecResult> Predict(string image_path, bool enable_table_detection, bool enable_ocr_rec, TableType table_type, out ComDocumentAIResult.ErrorCode err) {
            // Starts empty so that every early exit returns an empty list rather than null.
            List<ComDocumentAIResult.TableRecResult> result = new List<ComDocumentAIResult.TableRecResult>();
            // A failed creation or an earlier Release is caught here, before any image is loaded.
            if(native_handle_ == IntPtr.Zero){
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported);
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return result;
            }

            // Loads the file into a native image; native_ret carries the load error, for example
            // e_FILE_NOT_FOUND for a missing path, as the tests expect.
            CSImage src = ComDocumentAI.CSImageCreate(image_path, out int native_ret);
            err = (ComDocumentAIResult.ErrorCode)native_ret;
            if(err == ComDocumentAIResult.ErrorCode.e_SUCCESS){
                // err now holds the inference code, for example e_INVALID_TABLE when the image has
                // no table; the flags and table_type go straight to the native call.
                err = (ComDocumentAIResult.ErrorCode)native_table_rec_infer(ref native_handle_, ref src, enable_table_detection, enable_ocr_rec, table_type, out IntPtr hResult, out int out_size);
                // The managed list must be built before the native array is freed; swapping this
                // line with the next would read released memory.
                result = DocumentAINative.ResultParser.ParseTableResults(hResult, out_size);
                native_table_rec_release_result(hResult, out_size);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sCSImageCreateFail);
            }

            // Runs whether or not the image loaded, so the native image is released on both
            // branches.
            ComDocumentAI.CSImageRelease(ref src);
            return result;
        }

        /// Release the model
        public void Release() {
            // The guard keeps a zero handle away from the native release after a failed creation
            // or a second Release; the reset makes later Predict calls report
            // e_MODEL_FUNCTION_UNSUPPORTED.
            if (native_handle_ != IntPtr.Zero)
                ComDocumentAI.Release(ref native_handle_);
            native_handle_ = IntPtr.Zero;
        }
    }
}//ComDocumentAIKit namespace for class ComDocumentAITableRec
