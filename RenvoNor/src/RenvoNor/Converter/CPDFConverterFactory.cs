/*
 * Maps a CPDFConvertType value to the matching CPDFConverter subclass and constructs it for the
 * given input file and password.
 */
namespace RenvoNor.Converter
{
    public class CPDFConvertFactroy
    {
        /// <summary>
        /// Each call constructs a new converter, so each call makes the base constructor query the
        /// native library for the page count. The password defaults to an empty string, which that
        /// constructor replaces with its default text.
        /// </summary>
        public static CPDFConverter CreateConverter(CPDFConvertType type, string inputFilePath, string password = "")
        {
            switch (type)
            {
                case CPDFConvertType.CPDFConvertTypeWord:
                    {
                        return new CPDFConverterWord(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypePPT:
                    {
                        return new CPDFConverterPPT(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypeExcel:
                    {
                        return new CPDFConverterExcel(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypeTxt:
                    {
                        return new CPDFConverterTxt(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypeCsv:
                    {
                        return new CPDFConverterCsv(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypeImg:
                    {
                        return new CPDFConverterImg(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypeRtf:
                    {
                        return new CPDFConverterRTF(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypeHtml:
                    {
                        return new CPDFConverterHTML(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypeJsonTable:
                    {
                        return new CPDFConverterJsonTable(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypeJsonText:
                    {
                        return new CPDFConverterJsonText(inputFilePath, password);
                    }
                case CPDFConvertType.CPDFConvertTypePDFEditable:
                    {
                        return new CPDFConverterPDFEditable(inputFilePath, password);
                    }
                // Any value without its own case, including an undefined enum value, falls back to
                // the Word converter instead of throwing.
                default:
                    {
                        return new CPDFConverterWord(inputFilePath, password);
                    }

            }
        }
    }
}
