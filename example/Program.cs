// Example: Example <pdf> <image> [type]
// converts the PDF to the type (Word when none is given) into ./output, and reads the image's text.
using System;
using System.IO;
using ComDocumentAIKit;
using RenvoNor.Converter;
using RenvoNor.Options;

string nativeFolder = Path.Combine(AppContext.BaseDirectory, "stubs");
CPDFConverter.InitLibrary(nativeFolder);
Console.WriteLine("License: " + CPDFConverter.LicenseVerify("your license key"));

// The type name is built by prefixing the third argument, or Word when it is absent, and matched
// ignoring case, so an argument of "excel" looks for CPDFConvertTypeExcel; a name with no matching
// member makes Enum.Parse throw ArgumentException.
var type = Enum.Parse<CPDFConvertType>("CPDFConvertType" + (args.Length > 2 ? args[2] : "Word"), true);
// At least two arguments are required, since args[0] is read here and args[1] later; fewer throws
// IndexOutOfRangeException.
CPDFConverter converter = CPDFConvertFactroy.CreateConverter(type, args[0]);
// The output folder is created relative to the current working directory, and an existing folder
// is reused without error.
string folder = Directory.CreateDirectory("output").FullName;
// The name is passed by ref, so the value printed afterwards is whatever Convert leaves in it.
string name = Path.GetFileNameWithoutExtension(args[0]);
ConvertError error = ConvertError.ERR_NONE;
// The converter's runtime type selects the matching options object; an unmatched type yields false
// with error still ERR_NONE.
bool converted = converter switch
{
    CPDFConverterWord c => c.Convert(folder, ref name, new CPDFConvertWordOptions(), null, ref error),
    CPDFConverterPPT c => c.Convert(folder, ref name, new CPDFConvertPPTOptions(), null, ref error),
    CPDFConverterExcel c => c.Convert(folder, ref name, new CPDFConvertExcelOptions(), null, ref error),
    CPDFConverterTxt c => c.Convert(folder, ref name, new CPDFConvertTxtOptions(), null, ref error),
    CPDFConverterCsv c => c.Convert(folder, ref name, new CPDFConvertCsvOptions(), null, ref error),
    CPDFConverterImg c => c.Convert(folder, ref name, new CPDFConvertImgOptions(), null, ref error),
    CPDFConverterRTF c => c.Convert(folder, ref name, new CPDFConvertRTFOptions(), null, ref error),
    CPDFConverterHTML c => c.Convert(folder, ref name, new CPDFConvertHTMLOptions(), null, ref error),
    CPDFConverterJsonTable c => c.Convert(folder, ref name, new CPDFConvertJsonOptions(), null, ref error),
    CPDFConverterJsonText c => c.Convert(folder, ref name, new CPDFConvertJsonOptions(), null, ref error),
    CPDFConverterPDFEditable c => c.Convert(folder, ref name, new CPDFConvertPDFEditableOptions(), null, ref error),
    _ => false
};
Console.WriteLine(converted ? "Written: " + name : "Conversion failed: " + error);

ComDocumentAIHelper.LoadNativeLibrary(Path.Combine(nativeFolder, "ai"));
var ocr = new ComDocumentAIOCR(Path.Combine(nativeFolder, "models", "documentai.model"), ComDocumentAIOCR.Language.ENGLISH);
foreach (var line in ocr.Predict(args[1], out ComDocumentAIResult.ErrorCode ocrError))
    Console.WriteLine("OCR: " + line.text);
// Release comes after the loop so the model stays loaded while every predicted line is enumerated.
ocr.Release();
