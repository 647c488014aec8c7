/*
 * Defines the managed result types for native document analysis: an error-code enumeration, an
 * internal status tag, and classes that hold OCR lines, detection boxes and table recognition
 * output. Each result class sets a fixed STATUS value in its constructor, so an object carries its
 * kind alongside its data. The public classes are filled field by field in ResultParser, and their
 * ToString overrides build JSON-like text that the parser writes to the log. No member here reads
 * native memory; every field holds managed arrays, lists, strings or numbers.
 */
using System;
using System.Collections.Generic;

namespace ComDocumentAIKit
{
    public class ComDocumentAIResult
    {
        /// <summary>
        /// Zero is the only non-negative member and every other member is negative. Each member has
        /// an explicit value, so adding or reordering members leaves the existing numbers
        /// unchanged.
        /// </summary>
        public enum ErrorCode
        {
            e_SUCCESS = 0,
            e_FAIL = -1,
            e_INVALID_ARG = -2,
            e_INVALID_HANDLE = -3,
            e_FILE_NOT_FOUND = -4,

            e_MODEL_LICENSE_MISMATCH = -20,
            e_MODEL_INVALID_FORMAT = -21,
            e_MODEL_FUNCTION_UNSUPPORTED = -22,
            e_MODEL_FORMAT_UNSUPPORTED = -23,
            e_MODEL_SDK_MISMATCH = -24,

            e_IMAGE_DATA_EMPTY = -40,
            e_IMAGE_W_H_ERROR = -41,
            e_IMAGE_UNSUPPORTED_FORMAT = -42,

            e_SDK_EXPIRE = -60,
            e_LICENSE_UNINITIALIZED = -61,
            e_MISSING_ARG = -62,
            e_LICENSE_INVALID = -100,
            e_LICENSE_EXPIRE = -101,
            e_LICENSE_PLATFORM_UNSUPPORTED = -102,
            e_LICENSE_UNSUPPORTED_API = -103,
            e_INVALID_TABLE = -200
        }

        /// <summary>
        /// The constructors assign these tags as follows: RawResult_ gets DEFAULT, OCRResult
        /// DET_LOGI_TEXT, DetectionResult BOX, DetectionResult_ RESULT and TableRecResult
        /// RESULT_TD. None of them assigns BEFORE.
        /// </summary>
        internal enum STATUS
        {
            BEFORE = 0,
            BOX = 1,
            DET_LOGI_TEXT = 2,
            DEFAULT = 3,
            RESULT = 4,
            RESULT_TD = 5
        }

        /// <summary>
        /// Byte buffer paired with a shape list. Both start empty rather than null, so a caller can
        /// append to them straight away.
        /// </summary>
        internal class RawResult_
        {
            public List<byte> data { get; set; }
            public List<long> shape { get; set; }

            /// <summary>
            /// The setter is private, so the tag stays whatever the constructor set.
            /// </summary>
            public STATUS _status { get; private set; }

            public RawResult_()
            {
                data = new List<byte>();
                shape = new List<long>();
                _status = STATUS.DEFAULT;
            }

            /// <summary>
            /// Formats only the shape, not the bytes. For example, a shape of {2, 3} gives "[2,3]"
            /// and an empty shape gives "[]".
            /// </summary>
            public override string ToString()
            {
                string str = "[";
                int count = shape.Count;
                for (int i = 0; i < count; i++)
                {
                    // A comma follows every element except the last one.
                    if (i < count - 1)
                    {
                        str += shape[i].ToString() + ",";
                    }
                    else
                    {
                        str += shape[i].ToString();
                    }
                }
                str += "]";
                return str;
            }
        }

        /// <summary>
        /// One recognized text region: eight box ints, the text, a recognition score, and an
        /// orientation label with its own score.
        /// </summary>
        public class OCRResult
        {
            private int[] _boxes;
            public int[] boxes
            {
                get { return _boxes; }
                set { _boxes = value; }
            }

            private string _text;
            public string text
            {
                get { return _text; }
                set { _text = value; }
            }

            private float _rec_scores;
            public float rec_scores
            {
                get { return _rec_scores; }
                set { _rec_scores = value; }
            }

            private float _cls_scores;
            public float cls_scores
            {
                get { return _cls_scores; }
                set { _cls_scores = value; }
            }

            private int _cls_labels;
            public int cls_labels
            {
                get { return _cls_labels; }
                set { _cls_labels = value; }
            }

            internal STATUS _status { get; private set; }
            public OCRResult()
            {
                // ToString reads these eight ints as four (x, y) corner pairs in x0,y0,x1,y1
                // order. ParseOCRResults replaces the array with the marshalled one when detection
                // data exists, and otherwise leaves it as eight zeros.
                _boxes = new int[8];
                _status = STATUS.DET_LOGI_TEXT;
            }

            /// <summary>
            /// The finalizer zeroes and drops the box array. It runs on the garbage collector's
            /// finalizer thread at an unspecified time.
            /// </summary>
            ~OCRResult()
            {
                if (_boxes != null)
                {
                    Array.Clear(_boxes, 0, _boxes.Length);
                    _boxes = null;
                }
            }
            /// <summary>
            /// Picks the output by which data is present. Boxes take priority and bring every field
            /// with them. Without boxes, the two scores decide whether the text part, the
            /// orientation part or both appear. For example, boxes null, rec_scores 0.9 and
            /// cls_scores 0 emit only ocrText and ocrProb.
            /// </summary>
            public override string ToString()
            {
                string str = "{";
                if (_boxes != null)
                {
                    str = "{";
                    str += "\"oriRect\":[";
                    // Corner i reads _boxes[2i] and _boxes[2i+1], so i = 2 reads indices 4 and 5.
                    // The array must therefore hold at least eight ints.
                    for (int i = 0; i < 4; i++)
                    {
                        str += "{\"_x\":" + _boxes[i * 2] + ",\"_y\":" + _boxes[i * 2 + 1] + "}";
                        if (i != 3)
                        {
                            str += ",";
                        }

                    }
                    str += "],";
                    str += "\"ocrText\":\"" + text + "\",\"ocrProb\":" + rec_scores.ToString() + ",";
                    str += "\"oriDegree\":" + cls_labels.ToString() + ",\"oriProb\":" + cls_scores.ToString();
                    str += "}";
                    return str;
                }
                else if (rec_scores > 0 && cls_scores > 0)
                {
                    str = "{";
                    str += "\"ocrText\":\"" + text + "\",\"ocrProb\":" + rec_scores.ToString() + ",";
                    str += "\"oriDegree\":" + cls_labels.ToString() + ",\"oriProb\":" + cls_scores.ToString();
                    str += "}";
                    return str;
                }
                else if (rec_scores == 0 && cls_scores > 0)
                {
                    str = "{";
                    str += "\"oriDegree\":" + cls_labels.ToString() + ",\"oriProb\":" + cls_scores.ToString();
                    str += "}";
                    return str;
                }
                else if (rec_scores > 0 && cls_scores == 0)
                {
                    str = "{";
                    str += "\"ocrText\":\"" + text + "\",\"ocrProb\":" + rec_scores.ToString();
                    str += "}";
                    return str;
                }
                else
                    str += "}";
                return str;
            }
        }

        /// <summary>
        /// A single detection: four float box coordinates, one score and one label string.
        /// </summary>
        public class DetectionResult
        {

            private float[] _boxes;
            public float[] boxes
            {
                get { return _boxes; }
                set { _boxes = value; }
            }

            private float _scores;
            public float scores
            {
                get { return _scores; }
                set { _scores = value; }
            }

            private string _labels;
            public string labels
            {
                get { return _labels; }
                set { _labels = value; }
            }

            internal STATUS _status { get; private set; }

            public DetectionResult()
            {
                // The four slots follow the left, top, right, bottom order that
                // ParseDetectionResults writes.
                _boxes = new float[4];
                _status = STATUS.BOX;
            }

            ~DetectionResult()
            {
                if (_boxes != null)
                {
                    Array.Clear(_boxes, 0, _boxes.Length);
                    _boxes = null;
                }
            }

            /// <summary>
            /// Writes box, scores and labels as one object, so the box array needs at least four
            /// elements.
            /// </summary>
            public override string ToString()
            {
                string str = "{";
                if (boxes != null)
                    str += "\"" + "box" + "\":" + "[" + boxes[0] + "," + boxes[1] + "," + boxes[2] + "," + boxes[3] + "],\"scores\":" + scores + ",\"labels\":\"" + labels + "\"}";

                return str;
            }
        }

        /// <summary>
        /// A column-oriented detection set held in parallel lists, where index i of boxes, labels
        /// and scores describes one entry.
        /// </summary>
        internal class DetectionResult_
        {

            private List<int> _boxes;
            public List<int> boxes
            {
                get { return _boxes; }
                set { _boxes = value; }
            }

            private List<string> _labels;
            public List<string> labels
            {
                get { return _labels; }
                set { _labels = value; }
            }

            private List<float> _scores;
            public List<float> scores
            {
                get { return _scores; }
                set { _scores = value; }
            }

            public STATUS _status { get; private set; }

            public DetectionResult_()
            {
                _boxes = new List<int>();
                _labels = new List<string>();
                _scores = new List<float>();
                _status = STATUS.RESULT;
            }

            /// <summary>
            /// The loop runs to boxes.Count, so labels and scores must be at least as long as
            /// boxes. Each entry writes its box as a single int; for example, box 5 with label "a"
            /// gives {"box":5,"labels":"a",...}. Scores are formatted with float.ToString under the
            /// current culture.
            /// </summary>
            public override string ToString()
            {
                string str = "[";
                for (int i = 0; i < boxes.Count; i++)
                    str += (i > 0 ? "," : "") + "{\"" + "box" + "\":" + boxes[i].ToString() + ",\"labels\":\"" + labels[i].ToString() + "\",\"scores\":" + scores[i].ToString() + "}";
                str += "]";
                return str;
            }
        }

        /// <summary>
        /// Table recognition output: a bounding box, row heights and column widths, ruling lines,
        /// cell row and column ranges, per-cell text pieces, and the JSON and HTML strings from
        /// native code.
        /// </summary>
        public class TableRecResult
        {
            public string table_type { get; set; }
            public string json_str { get; set; }
            public string html_str { get; set; }
            public int num;
            public int[] bound { get; set; }
            public List<int> height_of_rows { get; set; }
            public List<int> width_of_cols { get; set; }
            /// <summary>
            /// Holds one inner list per entry in cells, in the same order. Each tuple is the text,
            /// a four-int box and a score.
            /// </summary>
            public List<List<Tuple<string, int[], float>>> cells_text { get; set; }
            public List<int[]> horizon_lines { get; set; }
            public List<int[]> vertical_lines { get; set; }
            /// <summary>
            /// Each tuple is {start_row, end_row, start_col, end_col}, then {left, top, right,
            /// bottom}, then the cell text, as ParseTableResults fills them.
            /// </summary>
            public List<Tuple<int[], int[], string>> cells { get; set; }
            public int row_count;
            public int col_count;
            public float angle;
            public float confidence;

            internal STATUS _status { get; private set; }

            public TableRecResult()
            {
                // The collections start empty rather than null because ParseTableResults appends
                // to them directly.
                bound = new int[4];
                height_of_rows = new List<int>();
                width_of_cols = new List<int>();
                horizon_lines = new List<int[]>();
                vertical_lines = new List<int[]>();
                cells = new List<Tuple<int[], int[], string>>();
                cells_text = new List<List<Tuple<string, int[], float>>>();
                _status = STATUS.RESULT_TD;
            }

            /// <summary>
            /// Clears and releases every collection. It dereferences each list property, so each
            /// one must be non-null when the finalizer runs.
            /// </summary>
            ~TableRecResult()
            {
                if (bound != null)
                {
                    Array.Clear(bound, 0, bound.Length);
                    bound = null;
                }
                height_of_rows.Clear();
                height_of_rows = null;
                width_of_cols.Clear();
                width_of_cols = null;
                horizon_lines.Clear();
                horizon_lines = null;
                vertical_lines.Clear();
                vertical_lines = null;
                cells.Clear();
                cells = null;
                cells_text.Clear();
                cells_text = null;
            }

            /// <summary>
            /// Wraps json_str without parsing it. For example, a json_str of "{}" gives
            /// {"tableRec":{}}.
            /// </summary>
            public override string ToString()
            {
                string str = "{\"tableRec\":" + json_str + "}";
                return str;
            }
        }
    }
}
