/*
 * Base class for the format converters, plus process-wide setup of the native library and the
 * optional OCR engines. Static flags track a setup order: InitLibrary sets isLoadedLib, which
 * LicenseVerify and InitResource check, and InitOCRLibrary and SetOCRModelPath feed LoadOCR, which
 * runs once and registers OnOCRRecognizeImage as the native OCR callback. The constructor reads
 * the page count that NormalizePages later uses to filter a requested page list. The static OCR
 * state is shared by every converter instance in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ComDocumentAIKit;
using ConversionInternal;
using RenvoNor.KeySign;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenvoNor.Converter
{
    public abstract class CPDFConverter
    {
        internal IntPtr convertHandler;

        /// <summary>
        /// Never negative: it is 0 when the native page query returned zero or a negative value.
        /// </summary>
        internal int pagesCount;
        internal string inputFilePath;
        internal string password;

        internal static bool IsAllowOCR = false;
        internal static bool enableOCR = false;

        public bool IsConverting { get; protected set; }

        private static bool isLoadedOCR = false;
        private static bool isLoadedLib = false;
        /// <summary>
        /// Starts as e_FAIL, so LoadOCR registers no callback unless InitOCRLibrary got e_SUCCESS
        /// from AddLicense.
        /// </summary>
        internal static ComDocumentAIResult.ErrorCode ocrErr = ComDocumentAIResult.ErrorCode.e_FAIL;
        internal static ComDocumentAIOCR ocrEngine = null;
        internal static ComDocumentAIDetection detectionEngine = null;
        internal static ComDocumentAITableRec tablerecEngine = null;
        internal static string ocrModelFolderPath = KeySignStrings.DefaultResultText();
        internal static ComDocumentAIOCR.Language ocr_language = ComDocumentAIOCR.Language.ENGLISH;
        /// <summary>
        /// One recognized item in the shape sent to native code: eight box coordinates, a text or
        /// label, and a score. Json.NET serializes the public getters, so the JSON keys are
        /// position, text and score.
        /// </summary>
        internal struct NativeOcrResult
        {
            public int[] position { get; private set; }
            public string text { get; private set; }
            public float score { get; private set; }
            public NativeOcrResult(int[] p, string t, float s)
            {
                position = p;
                text = t;
                score = s;
            }
        }

        public CPDFConverter(string inputFilePath, string password)
        {
            // A null or empty password is replaced by KeySignStrings.DefaultResultText before it
            // reaches native code, so the factory's default "" ends up here as well.
            if (string.IsNullOrEmpty(password))
            {
                password = KeySignStrings.DefaultResultText();
            }

            // Example: a native result of -1 is stored as 0, which makes NormalizePages return an
            // empty page list.
            pagesCount = NativeMethods.GetPagesCount(inputFilePath, password);
            if (pagesCount < 0)
            {
                pagesCount = 0;
            }
            this.inputFilePath = inputFilePath;

            this.password = password;
        }

        // verify the license key
        public static LicenseError LicenseVerify(string license)
        {
            if (!isLoadedLib)
            {
                return LicenseError.ERR_LIBRARY_NOT_INIT;
            }

            return NativeMethods.VerifyLicense(license);
        }

        // C#: InitLibrary Method
        public static bool InitLibrary(string libraryPath)
        {
            // Picks a subfolder of libraryPath by process bitness, Value9 for 32-bit and Value8
            // otherwise, and has LoadNativeLibrary preload from it; the result gates LicenseVerify
            // and InitResource.
            isLoadedLib = NativeMethods.LoadNativeLibrary(Path.Combine(libraryPath, IntPtr.Size == 4 ? KeySignStrings.Value9() : KeySignStrings.Value8()));
            return isLoadedLib;
        }

        /// <summary>
        /// initialize the converter resources
        /// </summary>
        /// <param name="resPath">resource folder path</param>
        public static bool InitResource(string resPath)
        {
            if (isLoadedLib)
            {
                NativeMethods.InitConverter(resPath);
            }
            return isLoadedLib;
        }

        /// <summary>
        /// set the ocr directory;
        /// !!! only available for x64/ARM architecture !!!
        ///,should be called before converting
        /// </summary>
        /// <param name="ocrLibraryPath"></param>
        public static bool InitOCRLibrary(string ocrLibraryPath)
        {
            // OCR is allowed only if the OCR kit loads and its license key is accepted; ocrErr
            // keeps the AddLicense result for LoadOCR.
            IsAllowOCR = ComDocumentAIHelper.LoadNativeLibrary(ocrLibraryPath);
            if (IsAllowOCR)
            {
                ocrErr = ComDocumentAIHelper.AddLicense(Marshal.PtrToStringUni(NativeMethods.GetOcrKey(NativeMethods.GetOcrSecret())));
                if (ocrErr != ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    IsAllowOCR = false;
                }
            }
            return IsAllowOCR;
        }

        /// <summary>
        /// set the ocr model directory;
        /// !!! only available for x64/ARM architecture !!!
        /// ,should be called before converting
        /// </summary>
        /// <param name="ocrModelPath"></param>
        public static void SetOCRModelPath(string ocrModelPath)
        {
            ocrModelFolderPath = ocrModelPath;
        }

        public int GetPagesCount()
        {
            return pagesCount;
        }

        public virtual void Cancel() { }

        /// <summary>
        /// Turns a requested page list into sorted, distinct page numbers within 1..pagesCount,
        /// where null means every page. Example with pagesCount 5 and {3, 0, 7, 3, 2}: sorting
        /// gives {0, 2, 3, 3, 7}. 0 is skipped as below 1, 2 and 3 are kept, the second 3 is a
        /// duplicate, and 7 exceeds the count and ends the scan, which leaves {2, 3}.
        /// </summary>
        internal void NormalizePages(ref int[] p_pages)
        {
            List<int> temp = new List<int>();
            if (p_pages == null)
            {
                p_pages = new int[pagesCount];
                for (int i = 0; i < pagesCount; i++)
                {
                    p_pages[i] = i + 1;
                }
            }
            //sort
            for (int i = 0; i < p_pages.Length - 1; i++)
            {
                // This in-place exchange sort also reorders the caller's array, because p_pages
                // still refers to it at this point.
                for (int j = i + 1; j < p_pages.Length; j++)
                {
                    if (p_pages[i] > p_pages[j])
                    {
                        int temp_pages = p_pages[i];
                        p_pages[i] = p_pages[j];
                        p_pages[j] = temp_pages;
                    }
                }
            }

            for (int i = 0; i < p_pages.Length; i++)
            {
                if (temp.Count >= pagesCount || p_pages[i] > pagesCount) 
                {
                    break;
                }

                if (p_pages[i] >= 1 && !temp.Contains(p_pages[i]))
                {
                    temp.Add(p_pages[i]);
                }
            }

            //remove 
            p_pages = temp.ToArray();
        }

        /// <summary>
        /// Appends KeySignStrings.Value11 and a counter 1, 2, ... to file_name until file_name +
        /// format no longer exists in file_folder. file_name changes only when new_file_name is
        /// non-empty after the loop, which is the case whenever a collision occurred.
        /// </summary>
        internal void GetUniqueFileName(string format, string file_folder, ref string file_name)
        {
            string new_file_name = KeySignStrings.DefaultResultText();
            string new_path = Path.Combine(file_folder, file_name + format);
            int n = 0;
            while (File.Exists(new_path))
            {
                n++;
                new_file_name = file_name + KeySignStrings.Value11() + n.ToString();
                new_path = Path.Combine(file_folder, new_file_name + format);
            }
            if (!String.IsNullOrEmpty(new_file_name))
            {
                file_name = new_file_name;
            }
        }

        /// <summary>
        /// Folder version of GetUniqueFileName with no extension. Existing folders get the same
        /// Value11-plus-counter suffix, and file_name is always reassigned, keeping its value when
        /// no folder collides.
        /// </summary>
        internal void GetUniqueFolderName(string file_folder, ref string file_name)
        {
            string new_file_name = file_name;
            string new_path = Path.Combine(file_folder, file_name);
            int n = 0;
            while (Directory.Exists(new_path))
            {
                n++;
                new_file_name = file_name + KeySignStrings.Value11() + n.ToString();
                new_path = Path.Combine(file_folder, new_file_name);
            }
            file_name = new_file_name;
           
        }

        internal static void SetModelFolderPath(string path)
        {
            ocrModelFolderPath = path;
        }

        /// <summary>
        /// Sets up OCR once per process. A 32-bit process or a failed InitOCRLibrary turns OCR off;
        /// otherwise, after a successful license result, it builds the detection engine from the
        /// model folder and registers the callback. Every path sets isLoadedOCR, so later changes
        /// to the model path or the OCR library are not picked up.
        /// </summary>
        internal static void LoadOCR()
        {
            if (isLoadedOCR)
            {
                return;
            }

            if (IntPtr.Size == 4)//x86
            {
                isLoadedOCR = true;
                IsAllowOCR = false; 
                return;
            }

            if (!IsAllowOCR)
            {
                isLoadedOCR = true;
                IsAllowOCR = false;
                return;
            }

            if (ocrErr == ComDocumentAIResult.ErrorCode.e_SUCCESS)
            {
                detectionEngine = ComDocumentAIHelper.GetDocumentAIDetection(Path.Combine(ocrModelFolderPath, "detection"));
                ocrCallback = new NativeOcrCallback(OnOCRRecognizeImage);
                // The delegate is stored in the static ocrCallback first, so the garbage collector
                // cannot reclaim it while native code holds the function pointer.
                NativeMethods.SetOcrCallback(Marshal.GetFunctionPointerForDelegate(ocrCallback));
                IsAllowOCR = true;
            }
            else
            {
                IsAllowOCR = false;
            }
            isLoadedOCR = true;
        }

        private static NativeOcrCallback ocrCallback;
        /// <summary>
        /// Native callback for one page image; it returns true only if every engine call it makes
        /// succeeds. When enableOCR is set, it sends OCR text and then layout regions before table
        /// recognition, so a failure in a later step leaves the earlier results already sent.
        /// </summary>
        private static bool OnOCRRecognizeImage(string imgPath)
        {
            ComDocumentAIResult.ErrorCode err;
            if (enableOCR)
            {
                List<ComDocumentAIResult.OCRResult> ocrResult = ocrEngine.Predict(imgPath, out err);
                if (err != ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    return false;
                }

                List<NativeOcrResult> ocrs = new List<NativeOcrResult>();
                foreach (var result in ocrResult)
                {
                    int[] p =
                    {
                        result.boxes[0],
                        result.boxes[1],
                        result.boxes[2],
                        result.boxes[3],
                        result.boxes[4],
                        result.boxes[5],
                        result.boxes[6],
                        result.boxes[7],

                    };
                    var nativeResult = new NativeOcrResult(p, result.text, result.rec_scores);
                    ocrs.Add(nativeResult);
                }
                string data = JsonConvert.SerializeObject(ocrs);
                data = KeySignStrings.Value13() + data + KeySignStrings.Value14();
                NativeMethods.SetOcrResult(data);

                List<ComDocumentAIResult.DetectionResult> detectionResult = detectionEngine.LayoutAnalysis(imgPath, out err);
                if (err != ComDocumentAIResult.ErrorCode.e_SUCCESS)
                {
                    return false;
                }

                ocrs.Clear();
                foreach (var result in detectionResult)
                {
                    // Layout boxes hold two corners, x0, y0, x1, y1, and are expanded to four
                    // points (x0,y0), (x1,y0), (x1,y1), (x0,y1) to match the OCR shape. Example:
                    // {10, 20, 110, 70} becomes {10, 20, 110, 20, 110, 70, 10, 70}.
                    int[] p =
                    {
                        (int)result.boxes[0],
                        (int)result.boxes[1],

                        (int)result.boxes[2],
                        (int)result.boxes[1],

                        (int)result.boxes[2],
                        (int)result.boxes[3],

                        (int)result.boxes[0],
                        (int)result.boxes[3],

                    };
                    var nativeResult = new NativeOcrResult(p, result.labels, result.scores);
                    ocrs.Add(nativeResult);
                }
                data = JsonConvert.SerializeObject(ocrs);
                data = KeySignStrings.Value15() + data + KeySignStrings.Value14();
                NativeMethods.SetOcrResult(data);
            }

            List<ComDocumentAIResult.TableRecResult> tablerec_result = tablerecEngine.Predict(imgPath, true, false, ComDocumentAITableRec.TableType.FramedTable, out err);
            // e_INVALID_TABLE is tolerated, and whatever list was returned is still sent.
            if (err != ComDocumentAIResult.ErrorCode.e_SUCCESS && err != ComDocumentAIResult.ErrorCode.e_INVALID_TABLE)
            {
                return false;
            }

            JObject outcome = new JObject();
            JArray new_jarr = new JArray();

            for (int i = 0; i < tablerec_result.Count; i++)
            {
                JObject cell = JObject.Parse(tablerec_result[i].json_str);
                new_jarr.Add(cell);
            }

            // Tables are sent under the key from Value16 with no prefix or suffix, unlike the OCR
            // and layout strings.
            outcome.Add(KeySignStrings.Value16(), new_jarr);
            NativeMethods.SetOcrResult(JsonConvert.SerializeObject(outcome));
            return true;
        }
    }
}
