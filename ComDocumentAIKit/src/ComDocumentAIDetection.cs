using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using static ComDocumentAIKit.ComDocumentAIResult;
using Shared;

namespace ComDocumentAIKit
{//ComDocumentAIKit namespace for class ComDocumentAIDetection
    /// <summary>
    /// Wraps two models loaded from one model file: layout analysis in the inherited native_handle_
    /// and stamp detection in native_seal_handle_. Each handle is checked on its own, so one model
    /// can work while the other failed to load.
    /// </summary>
    public class ComDocumentAIDetection : ComDocumentAI
    {
        /// <summary>
        /// Zero when the stamp model was not created or has been released; StampDetection then
        /// returns an empty list.
        /// </summary>
        internal IntPtr native_seal_handle_;

        /// <summary>
        /// Provide native method sdk_detection_layout_analysis_create for calling from .Net Frame
        /// </summary>
        /// <param name="model_path">target DocumentAI model file</param>
        /// <param name="handle">ouput handle to use next sdk_detection_layout_analysis_infer.</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_detection_layout_analysis_create")]
        private static extern Int32 native_detection_layout_analysis_create([MarshalAs(UnmanagedType.LPArray)]byte[] model_path, out IntPtr handle);
        
        /// <summary>
        /// Provide native method sdk_detection_layout_analysis_infer for calling from .Net Frame
        /// </summary>
        /// <param name="handle">target DocumentAI detection loaded model handle created by sdk_detection_layout_analysis_create function</param>
        /// <param name="image">input image by CSImage object created by sdk_image_create</param>
        /// <param name="result_arr">output DetectionResult array handle</param>
        /// <param name="result_count">output DetectionResult count</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_detection_layout_analysis_infer")]
        private static extern Int32 native_detection_layout_analysis_infer(ref IntPtr handle, ref CSImage image, out IntPtr result_arr, out Int32 result_count);
        
        /// <summary>
        /// Provide native method sdk_detection_seal_create for calling from .Net Frame
        /// </summary>
        /// <param name="model_path">target DocumentAI model file</param>
        /// <param name="handle">ouput handle to use next sdk_detection_seal_infer.</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_detection_seal_create")]
        private static extern Int32 native_detection_seal_create([MarshalAs(UnmanagedType.LPArray)]byte[] model_path, out IntPtr handle);
        
        /// <summary>
        /// Provide native method sdk_detection_seal_infer for calling from .Net Frame
        /// </summary>
        /// <param name="handle">target DocumentAI detection loaded model handle created by sdk_detection_seal_create function</param>
        /// <param name="image">input image by CSImage object created by sdk_image_create</param>
        /// <param name="result_arr">output DetectionResult array handle</param>
        /// <param name="result_count">output DetectionResult count</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_detection_seal_infer")]
        private static extern Int32 native_detection_seal_infer(ref IntPtr handle, ref CSImage image, out IntPtr result_arr, out Int32 result_count);
        
        /// <summary>
        /// Provide native method sdk_detection_release_result for calling from .Net Frame
        /// </summary>
        /// <param name="handle">DocumentAI DetectionResult array handle to release which come from inference function</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_detection_release_result")]
        private static extern Int32 native_detection_release_result(IntPtr handle);

        /// <summary>
        /// Used by ComDocumentAIHelper when no license has been applied. Both handles stay zero,
        /// err_ keeps e_FAIL, and every inference call returns an empty list with
        /// e_MODEL_FUNCTION_UNSUPPORTED.
        /// </summary>
        internal ComDocumentAIDetection() {
            native_handle_ = IntPtr.Zero;
            native_seal_handle_ = IntPtr.Zero;
        }

        /// <summary>
        /// Releases only the seal handle; the base finalizer, which runs after this one, releases
        /// native_handle_.
        /// </summary>
        ~ComDocumentAIDetection() {
            if(native_seal_handle_ != IntPtr.Zero){
                ComDocumentAI.Release(ref native_seal_handle_);
            }
        }

        public ComDocumentAIDetection(string model) {
            // Both models are created from the same path, and a layout failure does not stop the
            // stamp attempt. err_ is overwritten below, so after construction it holds only the
            // stamp create result.
            err_ = (ErrorCode)native_detection_layout_analysis_create(Encoding.UTF8.GetBytes(model + "\0"), out native_handle_);

            if(err_ != ErrorCode.e_SUCCESS){
                // Zeroed on failure so the zero checks in the inference methods reject this model.
                native_handle_ = IntPtr.Zero;
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_LayoutModelOpenFail + err_.ToString());
            }

            err_ = (ErrorCode)native_detection_seal_create(Encoding.UTF8.GetBytes(model + "\0"), out native_seal_handle_);

            if(err_ != ErrorCode.e_SUCCESS){
                native_seal_handle_ = IntPtr.Zero;
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_StampModelOpenFail + err_.ToString());
            }
        }

        /// <summary>
        /// Provide native method sdk_detection_layout_analysis_infer for calling from .Net Frame
        /// Returns Layout Analysis inference results
        /// </summary>
        /// <param name="image_path">target image to infer how</param>
        /// <param name="err">DocumentAIRet type for getting return code of native's Layout Analysis Inference</param>
        /// <returns>return List of DetectionResult if success, return empty list if fail.</returns>
        public List<DetectionResult> LayoutAnalysis(string image_path, out ErrorCode err) {
            // Checked before the image is loaded, so a missing model costs no image work.
            if(native_handle_ == IntPtr.Zero){
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_LayoutModelLoadedFail, new Exception());
                err = ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return new List<DetectionResult>();
            }
            List<DetectionResult> result = new List<DetectionResult>();
            int native_ret = 0;

            CSImage src = ComDocumentAI.CSImageCreate(image_path, out native_ret);
            err = (ErrorCode)native_ret;

            if(err == ErrorCode.e_SUCCESS){
                IntPtr hDetResult = new IntPtr();
                int out_size;

                // err is overwritten with the inference code, so on return it holds the image code
                // only when image creation failed.
                err = (ErrorCode)native_detection_layout_analysis_infer(ref native_handle_, ref src, out hDetResult, out out_size);
                
                // Parsing must finish before the next line frees the native result array it reads
                // from.
                result = DocumentAINative.ResultParser.ParseDetectionResults(hDetResult, out_size);

                native_detection_release_result(hDetResult);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sCSImageCreateFail);
            }

            // Runs on both branches, so the image is released exactly once per call.
            ComDocumentAI.CSImageRelease(ref src);

            return result;
        }

        /// <summary>
        /// Releases both models and zeroes both fields. Dispose and the finalizers then skip them,
        /// and the inference methods return e_MODEL_FUNCTION_UNSUPPORTED.
        /// </summary>
        public void Release()
        {
            if (native_handle_ != IntPtr.Zero)
            {
                ComDocumentAI.Release(ref native_handle_);
            }
            if (native_seal_handle_ != IntPtr.Zero)
            {
                ComDocumentAI.Release(ref native_seal_handle_);
            }
            native_handle_ = native_seal_handle_ = IntPtr.Zero;
        }

        /// <summary>
        /// Provide native method sdk_detection_layout_analysis_infer for calling from .Net Frame
        /// Returns Layout Analysis inference results
        /// </summary>
        /// <param name="data">target image buffer to infer how</param>
        /// <param name="err">DocumentAIRet type for getting return code of native's Layout Analysis Inference</param>
        /// <returns>return List of DetectionResult if success, return empty list if fail.</returns>
        public List<DetectionResult> LayoutAnalysis(byte[] data, out ErrorCode err) {
            if(native_handle_ == IntPtr.Zero){
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_LayoutModelLoadedFail, new Exception());
                err = ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return new List<DetectionResult>();
            }
            List<DetectionResult> result = new List<DetectionResult>();
            int native_ret = 0;

            // The whole array is decoded, with its length as the size. A null array throws here
            // before any native call.
            CSImage src = ComDocumentAI.CSImageDecode(data, data.Length, out native_ret);
            err = (ErrorCode)native_ret;

            if(err == ErrorCode.e_SUCCESS){
                IntPtr hDetResult = new IntPtr();
                int out_size;

                err = (ErrorCode)native_detection_layout_analysis_infer(ref native_handle_, ref src, out hDetResult, out out_size);
                
                result = DocumentAINative.ResultParser.ParseDetectionResults(hDetResult, out_size);
                
                native_detection_release_result(hDetResult);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sCSImageCreateFail);
            }

            ComDocumentAI.CSImageRelease(ref src);

            return result;
        }

        /// <summary>
        /// Provide native method sdk_detection_seal_infer for calling from .Net Frame
        /// Returns Stamp Detection inference results
        /// </summary>
        /// <param name="image_path">target image to infer how</param>
        /// <param name="err">DocumentAIRet type for getting return code of native's Stamp Detection Inference</param>
        /// <returns>return List of DetectionResult if success, return empty list if fail.</returns>
        public List<DetectionResult> StampDetection(string image_path, out ErrorCode err) {
            // Gated on the seal handle only, so stamp detection works even when the layout model
            // failed to load.
            if(native_seal_handle_ == IntPtr.Zero){
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_LayoutModelLoadedFail, new Exception());
                err = ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return new List<DetectionResult>();
            }
            List<DetectionResult> result = new List<DetectionResult>();
            int native_ret = 0;

            CSImage src = ComDocumentAI.CSImageCreate(image_path, out native_ret);
            err = (ErrorCode)native_ret;

            if(err == ErrorCode.e_SUCCESS){
                IntPtr hDetResult = new IntPtr();
                int out_size;

                // Uses the seal handle. The results go through the same parser and release call as
                // layout analysis.
                err = (ErrorCode)native_detection_seal_infer(ref native_seal_handle_, ref src, out hDetResult, out out_size);
                
                result = DocumentAINative.ResultParser.ParseDetectionResults(hDetResult, out_size);

                native_detection_release_result(hDetResult);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sCSImageCreateFail);
            }

            ComDocumentAI.CSImageRelease(ref src);

            return result;
        }

        /// <summary>
        /// Provide native method sdk_detection_seal_infer for calling from .Net Frame
        /// Returns Stamp Detection inference results
        /// </summary>
        /// <param name="data">target image buffer to infer how</param>
        /// <param name="err">DocumentAIRet type for getting return code of native's Stamp Detection Inference</param>
        /// <returns>return List of DetectionResult if success, return empty list if fail.</returns>
        public List<DetectionResult> StampDetection(byte[] data, out ErrorCode err) {
            if(native_seal_handle_ == IntPtr.Zero){
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_LayoutModelLoadedFail, new Exception());
                err = ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return new List<DetectionResult>();
            }
            List<DetectionResult> result = new List<DetectionResult>();
            int native_ret = 0;

            CSImage src = ComDocumentAI.CSImageDecode(data, data.Length, out native_ret);
            err = (ErrorCode)native_ret;

            if(err == ErrorCode.e_SUCCESS){
                IntPtr hDetResult = new IntPtr();
                int out_size;

                // Same order as the path overload: parse, then free the native array, then release
                // the image.
                err = (ErrorCode)native_detection_seal_infer(ref native_seal_handle_, ref src, out hDetResult, out out_size);
                
                result = DocumentAINative.ResultParser.ParseDetectionResults(hDetResult, out_size);
                
                native_detection_release_result(hDetResult);
            }else{
                Logger.getInstance().WriteError(StringConstants.getInstance().sCSImageCreateFail);
            }

            ComDocumentAI.CSImageRelease(ref src);

            return result;
        }
    }
}//ComDocumentAIKit namespace for class ComDocumentAIDetection
