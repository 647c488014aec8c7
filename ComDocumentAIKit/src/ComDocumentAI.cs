using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Shared;

namespace ComDocumentAIKit
{//ComDocumentAIKit namespace for class ComDocumentAI
    /// <summary>
    /// Base for the model wrappers. It owns one native handle in native_handle_, released through
    /// sdk_handle_release by Dispose, or by the finalizer if Dispose was never called. A zero
    /// handle means no model was created, and nothing is released for it.
    /// </summary>
    public class ComDocumentAI : IDisposable{
        internal bool disposed = false;
        internal IntPtr native_handle_;
        /// <summary>
        /// Stays e_FAIL unless a derived constructor stores a native return code here, so objects
        /// built without a model keep e_FAIL.
        /// </summary>
        public ComDocumentAIResult.ErrorCode err_ = ComDocumentAIResult.ErrorCode.e_FAIL;

        /// <summary>
        /// Provide native method sdk_image_create for calling from .Net Frame
        /// </summary>
        /// <param name="img_path">image path.</param>
        /// <param name="image">ouput CSImage object</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_image_create")]
        private static extern Int32 native_CSImage_create([MarshalAs(UnmanagedType.LPArray)]byte[] img_path, out CSImage src);

        /// <summary>
        /// Provide native method sdk_image_decode for calling from .Net Frame
        /// </summary>
        /// <param name="img_buffer">image buffer.</param>
        /// <param name="buf_size">Image Buffer size in bytes</param>
        /// <param name="image">ouput CSImage object, must delete after use.</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_image_decode")]
        private static extern Int32 native_CSImage_decode(IntPtr img_buffer, Int32 buf_size, out CSImage src);

        /// <summary>
        /// Provide native method sdk_image_create_by_buffer for calling from .Net Frame
        /// </summary>
        /// <param name="channels">image buffer's image channel size 1 or 3</param>
        /// <param name="buf_size">Image Buffer size in bytes</param>
        /// <param name="img_buf">Image buffer data</param>
        /// <param name="encode">Image buffer data's image ecode type</param>
        /// <param name="dst">ouput CSImage object, must delete after use.</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_image_create_by_buffer")]
        private static extern Int32 native_CSImage_create_by_buffer(Int32 channels, Int32 buf_size, IntPtr img_buf, CSImageEncodingType encode, out CSImage dst);
        
        /// <summary>
        /// Provide native method sdk_image_crop for calling from .Net Frame
        /// </summary>
        /// <param name="pBaseImage">Source image to crop</param>
        /// <param name="rect">Target crop area rect</param>
        /// <param name="pClipImage">ouput cropped CSImage object, must delete after use.</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_image_crop")]
        private static extern Int32 native_CSImage_crop(ref CSImage pheader, ref CSRect rect, out CSImage out_pheader);

        /// <summary>
        /// Provide native method sdk_image_release for calling from .Net Frame
        /// </summary>
        /// <param name="inout_header">CSImage object to release</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_image_release")]
        private static extern Int32 native_CSImage_release(ref CSImage inout_header);

        /// <summary>
        /// Provide native method sdk_image_resize for calling from .Net Frame
        /// </summary>
        /// <param name="src">Source CSImage object to reseize</param>
        /// <param name="dst">Destination CSImage object output</param>
        /// <param name="width">Target reseize width</param>
        /// <param name="height">Target reseize height</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_image_resize")]
        private static extern Int32 native_CSImage_resize(ref CSImage src, out CSImage dst, Int32 width, Int32 height);

        /// <summary>
        /// Provide native method sdk_image_save for calling from .Net Frame
        /// </summary>
        /// <param name="src">Source CSImage object to save</param>
        /// <param name="dst_path">Destination path to save</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_image_save")]
        private static extern Int32 native_CSImage_save(ref CSImage src, [MarshalAs(UnmanagedType.LPArray)]byte[] dst_path);

        /// <summary>
        /// Provide native method sdk_image_grayscale for calling from .Net Frame
        /// </summary>
        /// <param name="src">Source CSImage object to convert grayscale</param>
        /// <param name="dst">Destination CSImage object output</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_image_grayscale")]
        private static extern Int32 native_CSImage_grayscale(ref CSImage src, out CSImage dst);

        /// <summary>
        /// Provide native method sdk_handle_release for calling from .Net Frame
        /// </summary>
        /// <param name="handle">DocumentAI's handle to release</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        [DllImport("DocumentAI.dll",EntryPoint = "sdk_handle_release")]
        private static extern Int32 native_ComDocumentAIKit_release(ref IntPtr handle);

        public ComDocumentAI() {
            native_handle_ = IntPtr.Zero;
        }

        /// <summary>
        /// Runs only when Dispose was skipped, since Dispose suppresses finalization. Derived
        /// finalizers run first and then chain to this one, so this one covers native_handle_ for
        /// every subclass.
        /// </summary>
        ~ComDocumentAI() {
            if(native_handle_ != IntPtr.Zero){
                native_ComDocumentAIKit_release(ref native_handle_);
            }
        }

        public virtual void Dispose(){
            Dispose(true);
            // Suppressing finalization after the release keeps the finalizer from passing the same
            // handle to sdk_handle_release a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing){
            // The flag makes repeated Dispose calls no-ops. The handle field itself is not zeroed
            // here.
            if (!disposed){
                if (native_handle_ != IntPtr.Zero){
                    native_ComDocumentAIKit_release(ref native_handle_);
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Provide native library handle created from DocumentAIHelper's instance creation method.
        /// </summary>

        internal IntPtr GetNativeHandle(){
            return native_handle_;
        }
        
        /// <summary>
        /// Decodes a zero-padded native buffer as UTF-8, stopping at the first zero byte. For bytes
        /// 65, 66, 0, 67 only the first two are decoded, giving a two-character string. With no
        /// zero byte the whole array is used, an empty array gives an empty string, and a null
        /// array throws at the foreach.
        /// </summary>
        internal static string GetStringFromBytes(byte[] array){
            int len = 0;
            foreach (var b in array){
                if(b == 0){
                    break;
                }
                ++len;
            }
            byte[] newarr = new byte[len];
            Array.Copy(array, 0, newarr, 0, len);
            return Encoding.UTF8.GetString(newarr);
        }

        internal static string PtrToString(IntPtr p){
            // Returns null when p is IntPtr.Zero; otherwise reads up to the first zero byte.
            return Marshal.PtrToStringUTF8(p);
        }
        
        /// <summary>
        /// Provide native method sdk_image_create for calling from .Net Frame
        /// </summary>
        /// <param name="img_path">image path.</param>
        /// <param name="err">DocumentAIRet type variable to allocate for get error information of native module</param>
        /// <returns> CSImage object, must delete after use.
        /// </returns>
        internal static CSImage CSImageCreate(string img_path, out int err){
            CSImage result;
            // The byte array reaches native code as a bare pointer with no length, so the
            // terminating zero byte is appended here. A four-character ASCII path becomes a
            // five-byte array.
            err = native_CSImage_create(Encoding.UTF8.GetBytes(img_path + "\0"), out result);
            return result;
        }

        /// <summary>
        /// Provide native method sdk_image_decode for calling from .Net Frame
        /// </summary>
        /// <param name="image_buf">image buffer(jpeg encoded).</param>
        /// <param name="buf_size">Image Buffer size in bytes</param>
        /// <param name="err">DocumentAIRet type variable to allocate for get error information of native module</param>
        /// <returns> CSImage object, must delete after use.
        /// </returns>
        internal static CSImage CSImageDecode(byte[] image_buf, int buf_size, out int err){
            CSImage result;
            // The native decoder takes a raw pointer, so the managed bytes are copied into
            // unmanaged memory that the garbage collector will not move.
            IntPtr dest = Marshal.AllocHGlobal(image_buf.Length);
            Marshal.Copy(image_buf, 0, dest, image_buf.Length);
            // buf_size is passed as given while the copy holds image_buf.Length bytes, so buf_size
            // must not exceed image_buf.Length.
            err = native_CSImage_decode(dest, buf_size, out result);
            // The copy is freed as soon as decoding returns, so the returned image must not refer
            // to it.
            Marshal.FreeHGlobal(dest);

            return result;
        }

        /// <summary>
        /// Provide native method sdk_image_create_by_buffer for calling from .Net Frame
        /// </summary>
        /// <param name="channels">image buffer's image channel size 1 or 3</param>
        /// <param name="buf_size">Image Buffer size in bytes</param>
        /// <param name="img_buf">Image buffer data</param>
        /// <param name="encode">Image buffer data's image ecode type</param>
        /// <param name="err">DocumentAIRet type variable to allocate for get error information of native module</param>
        /// <returns> CSImage object, must delete after use.
        /// </returns>
        internal static CSImage CSImageCreateByBuffer(int channels, int buf_size, IntPtr img_buf, CSImageEncodingType encode, out int err){
            CSImage result;
            err = native_CSImage_create_by_buffer(channels, buf_size, img_buf, encode, out result);
            return result;
        }

        /// <summary>
        /// Provide native method sdk_image_crop for calling from .Net Frame
        /// </summary>
        /// <param name="header">Source image to crop</param>
        /// <param name="rect">Target crop area rect</param>
        /// <param name="err">DocumentAIRet type variable to allocate for get error information of native module</param>
        /// <returns> Cropped CSImage object, must delete after use.
        /// </returns>
        internal static CSImage CSImageCrop(ref CSImage header, ref CSRect rect, out int err){
            CSImage out_header;
            err = native_CSImage_crop(ref header, ref rect, out out_header);
            return out_header;
        }

        /// <summary>
        /// Provide native method sdk_image_resize for calling from .Net Frame
        /// </summary>
        /// <param name="src">Source CSImage object to reseize</param>
        /// <param name="width">Target reseize width</param>
        /// <param name="height">Target reseize height</param>
        /// <param name="err">DocumentAIRet type variable to allocate for get error information of native module</param>
        /// <returns> Reseized CSImage object, must delete after use.
        /// </returns>
        internal static CSImage CSImageResize(ref CSImage src, int width, int height, out int err ){
            CSImage dst;
            err = native_CSImage_resize(ref src, out dst, width, height);
            return dst;
        }

        /// <summary>
        /// Provide native method sdk_image_release for calling from .Net Frame
        /// </summary>
        /// <param name="src">CSImage object to release</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        internal static int CSImageRelease(ref CSImage src){
            return native_CSImage_release(ref src);
        }
        /// <summary>
        /// Provide native method sdk_image_grayscale for calling from .Net Frame
        /// </summary>
        /// <param name="src">Source CSImage object to convert grayscale</param>
        /// <param name="err">DocumentAIRet type variable to allocate for get error information of native module</param>
        /// <returns> Grayscaled image CSImage object, must delete after use.
        /// </returns>
        internal static CSImage CSImageGrayscale(ref CSImage src, out int err){
            CSImage dst;
            err = native_CSImage_grayscale(ref src, out dst);
            return dst;
        }

        /// <summary>
        /// Provide native method sdk_image_save for calling from .Net Frame
        /// </summary>
        /// <param name="src">Source CSImage object to save</param>
        /// <param name="dst">Destination path to save</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        internal static int CSImageSave(ref CSImage src, string dst){
            // Same zero-terminated UTF-8 encoding as CSImageCreate, since the native save receives
            // only a pointer.
            return native_CSImage_save(ref src, Encoding.UTF8.GetBytes(dst + "\0"));
        }

        /// <summary>
        /// Provide native method sdk_handle_release for calling from .Net Frame
        /// </summary>
        /// <param name="src">DocumentAI handle to release</param>
        /// <returns> DocumentAIRet Code 0 on success, other value on failure.
        /// </returns>
        internal static int Release(ref IntPtr src){
            // Used for every model handle in this kit, including the seal handle of
            // ComDocumentAIDetection.
            return native_ComDocumentAIKit_release(ref src);
        }
    }
}//ComDocumentAIKit namespace for class ComDocumentAI
