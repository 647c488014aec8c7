/*
 * Wraps the OCR functions of the native DocumentAI library for .NET callers. The constructor
 * creates one native model for a chosen language, keeps its handle in native_handle_, and sets the
 * handle to zero if creation fails. Each prediction method first checks that handle and then loads
 * the image from a file path or decodes it from a byte array. It runs full OCR, detection only or
 * recognition only, copies the results into a managed list, and frees the native buffers and then
 * the input image. Release frees the model and zeroes the handle, so any later call returns
 * e_MODEL_FUNCTION_UNSUPPORTED.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using DocumentAIInternal;
using Shared;

namespace ComDocumentAIKit
{
    /// OCR(Optical Character Recognition)
    public class ComDocumentAIOCR : ComDocumentAI
    {
        /// recognition language
        public enum Language
        {
            /// <summary>
            /// The enum is passed to sdk_ocr_ocr_create as its underlying int, so member order sets
            /// the values the native side receives: UNKNOWN is 0, ENGLISH is 3 and AUTO is 8.
            /// </summary>
            UNKNOWN, // Unknown
            CHINESE, // Simplified Chinese
            CHINESE_TRA, // Traditional Chinese
            ENGLISH, // English
            KOREAN, // Korean
            JAPANESE, // Japanese
            LATIN, // Latin-based language
            DEVANAGARI, // Devanagari language
            /// <summary>
            /// Inserting or reordering members would change the number sent for every member after
            /// that point.
            /// </summary>
            AUTO // Auto language recognition
        }

        /// constructor. default setting
        internal ComDocumentAIOCR() { native_handle_ = IntPtr.Zero; }

        /// constructor of OCR class
        /// <param name="model">OCR model path</param>
        /// <param name="language">select language</param>
        public ComDocumentAIOCR(string model, Language language)
        {
            // The path is sent as a UTF-8 byte array with an explicit terminating zero, since a
            // byte[] argument carries no terminator of its own; the language enum goes in the same
            // call, so one instance serves one language.
            err_ = (ComDocumentAIResult.ErrorCode)sdk_ocr_ocr_create(Encoding.UTF8.GetBytes(model + "\0"), out native_handle_, language);
            // The status stays in err_ after construction, so a caller can inspect why the model
            // failed after the constructor returns.
            if (err_ != ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // A failed create leaves the handle zero, which makes every prediction method
                // return e_MODEL_FUNCTION_UNSUPPORTED instead of passing a bad handle to native
                // code.
                native_handle_ = IntPtr.Zero;
                // The error code's name is appended to the message so the log shows which native
                // failure occurred.
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_OcrCreateFail + err_.ToString());
            }
        }

        /// native dll file import

        // Create
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_ocr_ocr_create")]
        private static extern int sdk_ocr_ocr_create(byte[] model_path, out IntPtr model, Language language);
        // Inference
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_ocr_ocr_infer")]
        private static extern int sdk_ocr_ocr_infer(ref IntPtr model, ref CSImage input, out IntPtr det_out, out IntPtr rec_out, out int out_num);
        // Inference Det
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_ocr_det_infer")]
        private static extern int sdk_ocr_det_infer(ref IntPtr model, ref CSImage input, out IntPtr det_out, out int out_num);
        // Inference Rec
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_ocr_rec_infer")]
        private static extern int sdk_ocr_rec_infer(ref IntPtr model, ref CSImage input, out InternalStruct.InternalRecResult rec_out);
        // Release det result
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_ocr_det_release_result")]
        private static extern int sdk_ocr_det_release_result(IntPtr det_result);
        // Release rec result
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_ocr_rec_release_result")]
        private static extern int sdk_ocr_rec_release_result(IntPtr rec_result);

        /// OCR function define

        // Release
        /// Release all model
        public void Release()
        {
            // The zero check skips the native release when creation failed or Release already ran.
            if (native_handle_ != IntPtr.Zero)
                ComDocumentAI.Release(ref native_handle_);
            // The handle is zeroed here as well, so a second Release does nothing and later
            // predictions report the model as unsupported.
            native_handle_ = IntPtr.Zero;
        }

        /// Infer OCR model from file
        /// <param name="image_path">source image file path</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns>OCR result. success : valid vaule, fail : empty list </returns>
        public List<ComDocumentAIResult.OCRResult> Predict(string image_path, out ComDocumentAIResult.ErrorCode err)
        {
            // The list is created before any check, so every early exit returns an empty list,
            // never null.
            List<ComDocumentAIResult.OCRResult> ocr_results = new List<ComDocumentAIResult.OCRResult>();

            // A zero handle means creation failed or Release was called, and no native call is
            // made.
            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                // err is set on every return path because it is an out parameter.
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                // The caller gets an empty list together with e_MODEL_FUNCTION_UNSUPPORTED.
                return ocr_results;
            }

            // The loader reports its status through an int that is cast to ErrorCode, so native
            // and managed codes share one numbering.
            CSImage input = ComDocumentAI.CSImageCreate(image_path, out int tmp);
            // If loading fails, this code becomes the method's result and no inference runs.
            err = (ComDocumentAIResult.ErrorCode)tmp;

            // Inference runs only on a loaded image, and the failure branch logs that the image
            // could not be read.
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // Inference
                err = (ComDocumentAIResult.ErrorCode)sdk_ocr_ocr_infer(ref native_handle_, ref input, out IntPtr p_det_results, out IntPtr p_rec_results, out int result_num);
                // The parser pairs the detection and recognition arrays entry by entry using
                // result_num; err now holds the inference status that the caller receives with the
                // list.
                ocr_results = DocumentAINative.ResultParser.ParseOCRResults(p_det_results, p_rec_results, result_num);

                // Release result
                sdk_ocr_det_release_result(p_det_results);
                // The two native result buffers are freed only after parsing, so the pointers stay
                // valid while ParseOCRResults reads them.
                sdk_ocr_rec_release_result(p_rec_results);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            // The input image is released on every path past the handle check, whether loading
            // succeeded or not.
            ComDocumentAI.CSImageRelease(ref input);
            // On success the list holds one entry per region the native model reported.
            return ocr_results;
        }

        /// Infer OCR model from byte array
        /// <param name="data">source image byte array</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns>OCR result. success : valid vaule, fail : empty list </returns>
        public List<ComDocumentAIResult.OCRResult> Predict(byte[] data, out ComDocumentAIResult.ErrorCode err)
        {
            // Same flow as the file-path overload, except the image comes from encoded bytes in
            // memory.
            List<ComDocumentAIResult.OCRResult> ocr_results = new List<ComDocumentAIResult.OCRResult>();

            // The handle is checked before data is touched.
            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                // An unusable model gives an empty list even if data is valid.
                return ocr_results;
            }

            // data.Length gives the decoder the buffer size; a null array throws here, because
            // Length is read before any null check.
            CSImage input = ComDocumentAI.CSImageDecode(data, data.Length, out int tmp);
            // A decode failure is returned through err and logged as a read failure.
            err = (ComDocumentAIResult.ErrorCode)tmp;

            // Inference runs only when the bytes decoded into an image.
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // Inference
                err = (ComDocumentAIResult.ErrorCode)sdk_ocr_ocr_infer(ref native_handle_, ref input, out IntPtr p_det_results, out IntPtr p_rec_results, out int result_num);
                // Parsing uses the same detection and recognition pairing as the file-path
                // overload.
                ocr_results = DocumentAINative.ResultParser.ParseOCRResults(p_det_results, p_rec_results, result_num);

                // Release result
                sdk_ocr_det_release_result(p_det_results);
                // Both native buffers are freed after parsing, in the same order as the file-path
                // overload.
                sdk_ocr_rec_release_result(p_rec_results);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            // The decoded input is released last, after the results no longer need it.
            ComDocumentAI.CSImageRelease(ref input);
            // The caller gets the parsed list, or an empty one if decoding failed.
            return ocr_results;
        }

        /// Infer Text detecion model from file
        /// <param name="image_path">source image file path</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns>OCR result. success : valid vaule, fail : empty list </returns>
        public List<ComDocumentAIResult.OCRResult> DetPredict(string image_path, out ComDocumentAIResult.ErrorCode err)
        {
            // Detection-only results reuse the OCRResult type, so callers get region data without
            // recognized text.
            List<ComDocumentAIResult.OCRResult> ocr_results = new List<ComDocumentAIResult.OCRResult>();

            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                // The error path matches Predict, so callers can treat the two methods alike.
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return ocr_results;
            }
            // The image is loaded from disk just as for full OCR.
            CSImage input = ComDocumentAI.CSImageCreate(image_path, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            // Detection runs only on an image that loaded.
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // Inference
                err = (ComDocumentAIResult.ErrorCode)sdk_ocr_det_infer(ref native_handle_, ref input, out IntPtr p_det_results, out int result_num);
                // IntPtr.Zero is passed as the recognition pointer because detection alone
                // produces no text; the parser receives only region data and the count.
                ocr_results = DocumentAINative.ResultParser.ParseOCRResults(p_det_results, IntPtr.Zero, result_num);

                // Release result
                sdk_ocr_det_release_result(p_det_results);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            // Only the detection buffer exists here, so only it was freed above, before the input.
            ComDocumentAI.CSImageRelease(ref input);
            // The list holds one entry per detected region.
            return ocr_results;
        }

        /// Infer Text detecion model from byte array
        /// <param name="data">source image byte array</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns>OCR result. success : valid vaule, fail : empty list </returns>
        public List<ComDocumentAIResult.OCRResult> DetPredict(byte[] data, out ComDocumentAIResult.ErrorCode err)
        {
            // This is the byte-array counterpart of DetPredict, with the same ordering of checks.
            List<ComDocumentAIResult.OCRResult> ocr_results = new List<ComDocumentAIResult.OCRResult>();

            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                // An unsupported model returns before decoding starts.
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return ocr_results;
            }
            // A null data array throws here before decoding, for the same reason as in Predict.
            CSImage input = ComDocumentAI.CSImageDecode(data, data.Length, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            // A decode failure is only logged, and err already carries the decoder's code.
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // Inference
                err = (ComDocumentAIResult.ErrorCode)sdk_ocr_det_infer(ref native_handle_, ref input, out IntPtr p_det_results, out int result_num);
                // As in the file-path overload, recognition data is absent and IntPtr.Zero stands
                // for it.
                ocr_results = DocumentAINative.ResultParser.ParseOCRResults(p_det_results, IntPtr.Zero, result_num);

                // Release result
                sdk_ocr_det_release_result(p_det_results);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            // The decoded input is released after the detection buffer.
            ComDocumentAI.CSImageRelease(ref input);
            // The list holds one entry per detected region, or none on failure.
            return ocr_results;
        }

        /// Infer text recognition model from file
        /// <param name="image_path">source image file path</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns>OCR result. success : valid vaule, fail : empty list </returns>
        public List<ComDocumentAIResult.OCRResult> RecPredict(string image_path, out ComDocumentAIResult.ErrorCode err)
        {
            // Recognition treats the whole image as one text region, so the list holds at most one
            // entry.
            List<ComDocumentAIResult.OCRResult> ocr_results = new List<ComDocumentAIResult.OCRResult>();

            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                // err is e_MODEL_FUNCTION_UNSUPPORTED whenever the handle is zero.
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return ocr_results;
            }
            // The loaded image is expected to already be a cropped line of text for recognition.
            CSImage input = ComDocumentAI.CSImageCreate(image_path, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            // The result struct is returned by value, so no native release call follows for it.
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // Inference
                err = (ComDocumentAIResult.ErrorCode)sdk_ocr_rec_infer(ref native_handle_, ref input, out InternalStruct.InternalRecResult rec_result);
                // Unlike Predict and DetPredict, a failed inference adds nothing, so the list
                // stays empty.
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    // The label bytes are turned into text by GetStringFromBytes; cls_scores is
                    // fixed at 1.0f because this call returns no classification score of its own.
                    ComDocumentAIResult.OCRResult cur_result = new ComDocumentAIResult.OCRResult
                    {
                        text = ComDocumentAI.GetStringFromBytes(rec_result.label),
                        rec_scores = rec_result.rec_scores,
                        cls_labels = rec_result.cls_labels,
                        cls_scores = 1.0f
                    };
                    // Exactly one entry is added on success.
                    ocr_results.Add(cur_result);
                }
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            // The input is released on both branches, whether loading succeeded or not.
            ComDocumentAI.CSImageRelease(ref input);
            // The list has one entry on success and none on any failure.
            return ocr_results;
        }

        /// Infer text recognition model from byte array
        /// <param name="data">source image byte array</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns>OCR result. success : valid vaule, fail : empty list </returns>
        public List<ComDocumentAIResult.OCRResult> RecPredict(byte[] data, out ComDocumentAIResult.ErrorCode err)
        {
            // This is the byte-array counterpart of RecPredict.
            List<ComDocumentAIResult.OCRResult> ocr_results = new List<ComDocumentAIResult.OCRResult>();

            if (native_handle_ == IntPtr.Zero)
            {
                // The unsupported-model message is logged before the early return.
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                // The result is empty, with err explaining why.
                return ocr_results;
            }
            // A null data array throws before decoding starts.
            CSImage input = ComDocumentAI.CSImageDecode(data, data.Length, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            // A decode failure skips recognition and leaves err set to the decoder's code.
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // Inference
                err = (ComDocumentAIResult.ErrorCode)sdk_ocr_rec_infer(ref native_handle_, ref input, out InternalStruct.InternalRecResult rec_result);
                // Only a successful recognition produces an entry.
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    // The entry is built as in the file-path overload, with the same fixed
                    // cls_scores of 1.0f.
                    ComDocumentAIResult.OCRResult cur_result = new ComDocumentAIResult.OCRResult
                    {
                        text = ComDocumentAI.GetStringFromBytes(rec_result.label),
                        rec_scores = rec_result.rec_scores,
                        cls_labels = rec_result.cls_labels,
                        cls_scores = 1.0f
                    };
                    // At most one entry is ever added.
                    ocr_results.Add(cur_result);
                }
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            // The decoded input is freed whether or not recognition succeeded.
            ComDocumentAI.CSImageRelease(ref input);
            // Callers should check err, since an empty list can mean a read failure or no
            // recognized text.
            return ocr_results;
        }
    }
}
