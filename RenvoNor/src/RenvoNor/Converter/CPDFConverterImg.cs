/*
 * Renders chosen pages of a PDF to images through a native init/start pair, with image type, DPI
 * and the annotation flag as the only options and no OCR step. The output name is made unique as a
 * folder name rather than a file name. Pages are normalized before the native handle is requested.
 */
using RenvoNor.Options;
using RenvoNor.KeySign;
using System;
using System.Runtime.InteropServices;

namespace RenvoNor.Converter
{
    public class CPDFConverterImg : CPDFConverter
    {
        public CPDFConverterImg(string inputFilePath, string password = "") : base(inputFilePath, password) { }

        public bool Convert(string outputFolderPath, ref string outputFileName, CPDFConvertImgOptions imgOptions, int[] pagesArray, ref ConvertError errorCode, OnProgress progress = null)
        {
            if (IsConverting)
            {
                errorCode = ConvertError.ERR_CONVERTING;
                return false;
            }

            ConvertOptions opts = new ConvertOptions();
            opts.isContainAnnot = imgOptions.IsContainAnnotations;
            opts.imgType = imgOptions.ImageType;
            opts.imgDpi = imgOptions.ImageDpi;

            // Pages are checked before init here, so an empty page list returns false without
            // creating a handle.
            NormalizePages(ref pagesArray);
            if (pagesArray.Length == 0)
                return false;

            GetUniqueFolderName(outputFolderPath, ref outputFileName);

            convertHandler = IntPtr.Zero;
            convertHandler = ConversionInternal.NativeMethods.PdfToImgInitWork(inputFilePath, outputFolderPath, outputFileName, password, opts, ref errorCode);

            if (convertHandler == IntPtr.Zero || pagesCount == 0)
                return false;

            IntPtr pointer = IntPtr.Zero;
            if (progress != null)
            {
                pointer = Marshal.GetFunctionPointerForDelegate(progress);
            }
            IsConverting = true;
            ConversionInternal.NativeMethods.PdfToImgStartWork(convertHandler, pagesArray, pagesArray.Length, pointer, ref outputFileName);
            // Keeps the progress delegate alive until native start returns, so its function
            // pointer stays valid.
            GC.KeepAlive(progress);
            IsConverting = false;

            convertHandler = IntPtr.Zero;

            return true;
        }

        public override void Cancel()
        {
            if (convertHandler != IntPtr.Zero)
                ConversionInternal.NativeMethods.PdfToImgCancel(convertHandler);
        }
    }
}
