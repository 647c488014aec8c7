using System;
using System.Runtime.InteropServices;
using System.Text;
using DocumentAIInternal;
using Shared;

namespace ComDocumentAIKit
{
    /// Image 
    public class ComDocumentAIImageProcess : ComDocumentAI
    {
        /// dewarp model handler
        internal IntPtr hDewarpModel;
        /// Internal Method for memory initailize.
        internal ComDocumentAIImageProcess()
        {
            // Both handles start at zero, so an object built with this constructor returns
            // e_MODEL_FUNCTION_UNSUPPORTED from every method.
            native_handle_ = IntPtr.Zero;
            hDewarpModel = IntPtr.Zero;
        }
        /// Destructor
        ~ComDocumentAIImageProcess()
        {
            // The finalizer releases the dewarp handle only if it is still set. Release() zeroes
            // both fields, so an object that was released explicitly reaches this point with
            // nothing to free, and the handle is never released twice.
            if (hDewarpModel != IntPtr.Zero)
                ComDocumentAI.Release(ref hDewarpModel);
        }

        /// constructor of image process(image enhancement) class
        /// <param name="model">image enhancement model path</param>
        public ComDocumentAIImageProcess(string model)
        {
            // The path goes to the native layer as null-terminated UTF-8 bytes, and both models
            // below are created from the same path. If this create fails, the handle is reset to
            // zero, the failure is logged and construction goes on. Dewarp can then still work,
            // while MagicColor and Grayscale return e_MODEL_FUNCTION_UNSUPPORTED.
            err_ = (ComDocumentAIResult.ErrorCode)sdk_image_magic_color_create(Encoding.UTF8.GetBytes(model + "\0"), out native_handle_);
            if (err_ != ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                native_handle_ = IntPtr.Zero;
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_MagicColorCreateFail + err_.ToString());
            }
            // err_ is overwritten here, so after construction it holds only the dewarp create
            // status. A MagicColor create failure is then visible only in the log and in
            // native_handle_ being zero.
            err_ = (ComDocumentAIResult.ErrorCode)sdk_image_dewarp_create(Encoding.UTF8.GetBytes(model + "\0"), out hDewarpModel);
            if (err_ != ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                hDewarpModel = IntPtr.Zero;
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_DewarpCreateFail + err_.ToString());
            }
        }
        /// Release all model
        public void Release()
        {
            // Each handle is checked on its own, so an object where only one model loaded can
            // still be released. Zeroing both afterwards makes a second call do nothing. It also
            // sends every processing method down the e_MODEL_FUNCTION_UNSUPPORTED path from then
            // on.
            if (native_handle_ != IntPtr.Zero)
                ComDocumentAI.Release(ref native_handle_);
            if (hDewarpModel != IntPtr.Zero)
                ComDocumentAI.Release(ref hDewarpModel);
            // Both fields end at zero even if a release call left them set, so the processing
            // methods and the finalizer treat the object as having no models.
            native_handle_ = hDewarpModel = IntPtr.Zero;
        }

        /// native dll file import
        /// create magic color model

        // Create
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_image_magic_color_create")]
        private static extern int sdk_image_magic_color_create(byte[] model_path, out IntPtr model);
        // Inference
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_image_magic_color_infer")]
        private static extern int sdk_image_magic_color_infer(ref IntPtr model, ref CSImage input, out CSImage output);

        /// native dll file import
        /// create dewarp model

        // Create
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_image_dewarp_create")]
        private static extern int sdk_image_dewarp_create(byte[] model_path, out IntPtr model);
        // Inference
        [DllImport("DocumentAI.dll", EntryPoint = "sdk_image_dewarp_infer")]
        private static extern int sdk_image_dewarp_infer(ref IntPtr model, ref CSImage input, out InternalStruct.InternalDewarpImage output);

        /// image enhancement function define
        /// Apply MagicColor to the image and output to file.
        /// <param name="image_path">source image file path</param>
        /// <param name="output_path">output file path</param>
        /// <returns> success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </returns>
        public ComDocumentAIResult.ErrorCode MagicColor(string image_path, string output_path)
        {
            ComDocumentAIResult.ErrorCode err;
            // The handle check comes before the image is read. No native image exists on this
            // early return, so nothing needs releasing.
            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                return ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
            }

            // The read status comes back as an int and is cast to the same error enum as the model
            // calls. Inference runs only if reading succeeded.
            CSImage input = ComDocumentAI.CSImageCreate(image_path, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // From here err reports the inference status. The save result never changes it. An
                // empty output_path skips saving but still returns the inference code. A null
                // output_path throws only when inference succeeded, because the length test is
                // evaluated second.
                err = (ComDocumentAIResult.ErrorCode)sdk_image_magic_color_infer(ref native_handle_, ref input, out CSImage output);

                // Save to file
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS && output_path.Length > 0)
                    ComDocumentAI.CSImageSave(ref output, output_path);
                // The output is released whether or not it was saved, so its native buffer does
                // not outlive the call.
                ComDocumentAI.CSImageRelease(ref output);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            // The input is released on every path past the handle check, including when reading
            // failed. It is released after the output.
            ComDocumentAI.CSImageRelease(ref input);
            return err;
        }

        /// Apply MagicColor to the image and return the result.
        /// <param name="image_path">source image file path</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns> success : content of image file byte array, fail : empty array </returns>
        public byte[] MagicColor(string image_path, out ComDocumentAIResult.ErrorCode err)
        {
            byte[] result;

            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return Array.Empty<byte>();
            }

            CSImage input = CSImageCreate(image_path, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            CSImage output;
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                err = (ComDocumentAIResult.ErrorCode)sdk_image_magic_color_infer(ref native_handle_, ref input, out output);
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    // The array length is output.width × output.height bytes, copied from
                    // output.data. For a 640 × 480 result that is 307200 bytes. Marshal.Copy puts
                    // the bytes in managed memory, so freeing the native output on the next line
                    // leaves the returned array intact.
                    result = new byte[output.width * output.height];
                    Marshal.Copy(output.data, result, 0, result.Length);
                    ComDocumentAI.CSImageRelease(ref output);
                }
                else
                    result = Array.Empty<byte>();
            }
            else
            {
                result = Array.Empty<byte>();
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);
            }
            ComDocumentAI.CSImageRelease(ref input);
            return result;
        }

        /// Apply MagicColor to the image and output to file.
        /// <param name="data">source image byte array</param>
        /// <param name="output_path">output file path</param>
        /// <returns> success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </returns>
        public ComDocumentAIResult.ErrorCode MagicColor(byte[] data, string output_path)
        {
            ComDocumentAIResult.ErrorCode err;
            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                return ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
            }

            // data.Length is read before anything else, so a null array throws
            // NullReferenceException here instead of producing an error code. The decoded image
            // lives in native memory and is released at the end, like the file-based input.
            CSImage input = ComDocumentAI.CSImageDecode(data, data.Length, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                err = (ComDocumentAIResult.ErrorCode)sdk_image_magic_color_infer(ref native_handle_, ref input, out CSImage output);

                // Save to file
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS && output_path.Length > 0)
                    ComDocumentAI.CSImageSave(ref output, output_path);
                ComDocumentAI.CSImageRelease(ref output);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            ComDocumentAI.CSImageRelease(ref input);
            return err;
        }

        /// Apply MagicColor to the image and return the result.
        /// <param name="data">source image byte array</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns> success : content of image file byte array, fail : empty array </returns>
        public byte[] MagicColor(byte[] data, out ComDocumentAIResult.ErrorCode err)
        {
            byte[] result;

            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return Array.Empty<byte>();
            }

            CSImage input = CSImageDecode(data, data.Length, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            CSImage output;
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                err = (ComDocumentAIResult.ErrorCode)sdk_image_magic_color_infer(ref native_handle_, ref input, out output);
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    result = new byte[output.width * output.height];
                    Marshal.Copy(output.data, result, 0, result.Length);
                    ComDocumentAI.CSImageRelease(ref output);
                }
                else
                    result = Array.Empty<byte>();
            }
            else
            {
                result = Array.Empty<byte>();
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);
            }
            ComDocumentAI.CSImageRelease(ref input);
            return result;
        }

        /// Apply Dewarp to the image and output to file.
        /// <param name="image_path">source image file path</param>
        /// <param name="output_path">output file path</param>
        /// <returns> success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </returns>
        public ComDocumentAIResult.ErrorCode Dewarp(string image_path, string output_path)
        {
            ComDocumentAIResult.ErrorCode err;
            // Dewarp is gated on hDewarpModel, not native_handle_. It therefore keeps working when
            // only the MagicColor model failed to load.
            if (hDewarpModel == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                return ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
            }

            CSImage input = ComDocumentAI.CSImageCreate(image_path, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // The dewarp call returns a wrapper struct. Only its image member is saved and
                // released here.
                err = (ComDocumentAIResult.ErrorCode)sdk_image_dewarp_infer(ref hDewarpModel, ref input, out InternalStruct.InternalDewarpImage output);

                // Save to file
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS && output_path.Length > 0)
                    ComDocumentAI.CSImageSave(ref output.image, output_path);
                ComDocumentAI.CSImageRelease(ref output.image);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            ComDocumentAI.CSImageRelease(ref input);
            return err;
        }

        /// Apply Dewarp to the image and return the result.
        /// <param name="image_path">source image file path</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns> success : content of image file byte array, fail : empty array </returns>
        public byte[] Dewarp(string image_path, out ComDocumentAIResult.ErrorCode err)
        {
            byte[] result;

            if (hDewarpModel == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return Array.Empty<byte>();
            }

            CSImage input = CSImageCreate(image_path, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            InternalStruct.InternalDewarpImage output;
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                err = (ComDocumentAIResult.ErrorCode)sdk_image_dewarp_infer(ref hDewarpModel, ref input, out output);
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    // Same sizing as MagicColor: output.image.width × output.image.height bytes. A
                    // 1000 × 1400 result gives 1400000 bytes.
                    result = new byte[output.image.width * output.image.height];
                    Marshal.Copy(output.image.data, result, 0, result.Length);
                    ComDocumentAI.CSImageRelease(ref output.image);
                }
                else
                    result = Array.Empty<byte>();
            }
            else
            {
                result = Array.Empty<byte>();
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);
            }

            ComDocumentAI.CSImageRelease(ref input);
            return result;
        }

        /// Apply Dewarp to the image and output to file.
        /// <param name="data">source image byte array</param>
        /// <param name="output_path">output file path</param>
        /// <returns> success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </returns>
        public ComDocumentAIResult.ErrorCode Dewarp(byte[] data, string output_path)
        {
            ComDocumentAIResult.ErrorCode err;
            if (hDewarpModel == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                return ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
            }

            CSImage input = ComDocumentAI.CSImageDecode(data, data.Length, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                err = (ComDocumentAIResult.ErrorCode)sdk_image_dewarp_infer(ref hDewarpModel, ref input, out InternalStruct.InternalDewarpImage output);

                // Save to file
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS && output_path.Length > 0)
                    ComDocumentAI.CSImageSave(ref output.image, output_path);
                ComDocumentAI.CSImageRelease(ref output.image);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            ComDocumentAI.CSImageRelease(ref input);
            return err;
        }

        /// Apply Dewarp to the image and return the result.
        /// <param name="data">source image byte array</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns> success : content of image file byte array, fail : empty array </returns>
        public byte[] Dewarp(byte[] data, out ComDocumentAIResult.ErrorCode err)
        {
            if (hDewarpModel == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return Array.Empty<byte>();
            }

            // result starts empty, so when inference fails the method falls through and returns an
            // empty array, with err holding the native code and no else branch needed.
            byte[] result = Array.Empty<byte>();

            CSImage input = CSImageDecode(data, data.Length, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            InternalStruct.InternalDewarpImage output;
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                err = (ComDocumentAIResult.ErrorCode)sdk_image_dewarp_infer(ref hDewarpModel, ref input, out output);
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    result = new byte[output.image.width * output.image.height];
                    Marshal.Copy(output.image.data, result, 0, result.Length);
                    ComDocumentAI.CSImageRelease(ref output.image);
                }
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            ComDocumentAI.CSImageRelease(ref input);
            return result;
        }

        /// Apply Grayscale to the image and output to file.
        /// <param name="image_path">source image file path</param>
        /// <param name="output_path">output file path</param>
        /// <returns> success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </returns>
        public ComDocumentAIResult.ErrorCode Grayscale(string image_path, string output_path)
        {
            ComDocumentAIResult.ErrorCode err;
            // Grayscale is gated on the MagicColor handle, although the conversion goes through
            // CSImageGrayscale and not that model. If MagicColor failed to load, Grayscale reports
            // e_MODEL_FUNCTION_UNSUPPORTED too.
            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                return ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
            }

            CSImage input = ComDocumentAI.CSImageCreate(image_path, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                // tmp is reused for the grayscale status. The read status it held is already known
                // to be success at this point.
                CSImage output = ComDocumentAI.CSImageGrayscale(ref input, out tmp);
                err = (ComDocumentAIResult.ErrorCode)tmp;

                // Save to file
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS && output_path.Length > 0)
                    ComDocumentAI.CSImageSave(ref output, output_path);
                ComDocumentAI.CSImageRelease(ref output);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            ComDocumentAI.CSImageRelease(ref input);
            return err;
        }

        /// Apply Grayscale to the image and return the result.
        /// <param name="image_path">source image file path</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns> success : content of image file byte array, fail : empty array </returns>
        public byte[] Grayscale(string image_path, out ComDocumentAIResult.ErrorCode err)
        {
            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return Array.Empty<byte>();
            }

            // result starts empty, so a grayscale failure returns an empty array with err holding
            // that failure code.
            byte[] result = Array.Empty<byte>();

            CSImage input = CSImageCreate(image_path, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            CSImage output;
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                output = CSImageGrayscale(ref input, out tmp);
                err = (ComDocumentAIResult.ErrorCode)tmp;
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    // The copy length is output.width × output.height bytes; a 3 × 2 image gives 6
                    // bytes. The native output is freed right after the copy.
                    result = new byte[output.width * output.height];
                    Marshal.Copy(output.data, result, 0, result.Length);
                    ComDocumentAI.CSImageRelease(ref output);
                }
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            ComDocumentAI.CSImageRelease(ref input);
            return result;
        }

        /// Apply Grayscale to the image and output to file.
        /// <param name="data">source image byte array</param>
        /// <param name="output_path">output file path</param>
        /// <returns> success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </returns>
        public ComDocumentAIResult.ErrorCode Grayscale(byte[] data, string output_path)
        {
            ComDocumentAIResult.ErrorCode err;
            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                return ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
            }

            // A null data array throws here, before any native call is made.
            CSImage input = ComDocumentAI.CSImageDecode(data, data.Length, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                CSImage output = ComDocumentAI.CSImageGrayscale(ref input, out tmp);
                err = (ComDocumentAIResult.ErrorCode)tmp;

                // Save to file
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS && output_path.Length > 0)
                    ComDocumentAI.CSImageSave(ref output, output_path);
                ComDocumentAI.CSImageRelease(ref output);
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            ComDocumentAI.CSImageRelease(ref input);
            return err;
        }

        /// Apply Grayscale to the image and return the result.
        /// <param name="data">source image byte array</param>
        /// <param name="err">error code. success : ComDocumentAIResult.ErrorCode.e_SUCCESS, fail : another error code </param>
        /// <returns> success : content of image file byte array, fail : empty array </returns>
        public byte[] Grayscale(byte[] data, out ComDocumentAIResult.ErrorCode err)
        {
            if (native_handle_ == IntPtr.Zero)
            {
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ModelFunctionUnsupported, new Exception());
                err = ComDocumentAIResult.ErrorCode.e_MODEL_FUNCTION_UNSUPPORTED;
                return Array.Empty<byte>();
            }

            byte[] result = Array.Empty<byte>();

            CSImage input = CSImageDecode(data, data.Length, out int tmp);
            err = (ComDocumentAIResult.ErrorCode)tmp;

            CSImage output;
            if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                output = CSImageGrayscale(ref input, out tmp);
                err = (ComDocumentAIResult.ErrorCode)tmp;
                if (err == ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    result = new byte[output.width * output.height];
                    Marshal.Copy(output.data, result, 0, result.Length);
                    ComDocumentAI.CSImageRelease(ref output);
                }
            }
            else
                Logger.getInstance().WriteError(StringConstants.getInstance().sErr_ReadImageFail);

            ComDocumentAI.CSImageRelease(ref input);
            return result;
        }
    }
}
