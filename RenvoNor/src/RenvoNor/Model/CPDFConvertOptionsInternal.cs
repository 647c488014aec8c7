namespace ConversionInternal
{
    internal abstract class ConvertOptionsBase
    {
        // Multimedia and Annotation
        public bool IsContainImag = true;   // PPT, Excel
        public bool IsImgsMerge = true;     // PPT, Excel
        /// <summary>
        /// Every field defaults to on, and images default to IMG_300. The trailing comments name
        /// the output formats each field applies to.
        /// </summary>
        public RenvoNor.ImageDpi ImgPixel = RenvoNor.ImageDpi.IMG_300;  // PPT, Excel
        public bool IsContainAnnot = true;  // PPT, Excel
        public bool IsAnnotToImg = true;    // PPT, Excel
        public bool IsPathToImg = true;     // PPT, Excel

        // text options
        public bool IsContainEmptyChar = true; // Excel, Csv
    }
}
