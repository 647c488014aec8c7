/*
 * Declares sequential-layout structs that mirror the native library's records, so the marshaller
 * copies them field by field in declaration order. ComDocumentAIKit holds the image and rectangle
 * types. DocumentAIInternal holds dewarp and recognition records, and DocumentAINative holds the
 * OCR, detection and table records that a result parser reads out of native arrays. Field order,
 * types and fixed sizes must match the native definitions exactly, because reordering or resizing
 * one field shifts every field after it.
 */
using System;
using System.Runtime.InteropServices;

namespace ComDocumentAIKit
{
    /// Image held by the native library: 8-bit gray (channels 1) or RGB (channels 3) pixels, row after row.
    [StructLayout(LayoutKind.Sequential)]
    internal struct CSImage
    {
        public int width;
        public int height;
        public int channels;
        /// <summary>
        /// Both are pointers into native memory; the struct is passed back by ref to CSImageRelease
        /// after use.
        /// </summary>
        public IntPtr data;
        public IntPtr native_image;
    }

    /// <summary>
    /// Four ints, 16 bytes, in the order left, top, right, bottom; embedded by value in
    /// CellTextInfo, CellInfo and TableInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CSRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// Encoding of an image buffer (sdk_image_create_by_buffer, which nothing calls yet).
    internal enum CSImageEncodingType
    {
    }
}

namespace DocumentAIInternal
{
    /// <summary>
    /// Only a container for nested structs; it has no members of its own.
    /// </summary>
    internal class InternalStruct
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct InternalDewarpImage
        {
            /// <summary>
            /// Its only field is a CSImage held by value, so its layout is the same as CSImage.
            /// </summary>
            public ComDocumentAIKit.CSImage image;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct InternalRecResult
        {
            /// <summary>
            /// The native record embeds a fixed 512-byte buffer here; the marshalled array always
            /// has 512 elements, so its length says nothing about the length of the text.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] label;
            public float rec_scores;
            public int cls_labels;
        }
    }
}

namespace DocumentAINative
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct OCRBoxInfo
    {
        /// <summary>
        /// Eight ints stored inline in the record, not a pointer to a separate array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] boxes;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct OCRRecInfo
    {
        /// <summary>
        /// A raw pointer rather than a marshalled string, so it has to be converted while the
        /// native result array is still alive.
        /// </summary>
        public IntPtr text;
        public float rec_score;
        public int cls_label;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct DetectionBox
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct DetectionInfo
    {
        public DetectionBox box;
        /// <summary>
        /// Like OCRRecInfo.text, this pointer is only valid until the native result is released.
        /// </summary>
        public IntPtr label;
        public float score;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct LineInfo
    {
        public int x1;
        public int y1;
        public int x2;
        public int y2;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CellTextInfo
    {
        /// <summary>
        /// LPUTF8Str makes the marshaller convert a native UTF-8 char pointer into a string when
        /// the record is read.
        /// </summary>
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string text;
        public ComDocumentAIKit.CSRect box;
        public float score;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CellInfo
    {
        public int start_row;
        public int end_row;
        public int start_col;
        public int end_col;
        public ComDocumentAIKit.CSRect box;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string text;
        public int text_count;
        public IntPtr texts;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct TableInfo
    {
        public ComDocumentAIKit.CSRect bound;
        public int row_count;
        public int col_count;
        public float angle;
        public float confidence;
        public int num;
        public IntPtr table_type;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string html_str;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string json_str;
        public IntPtr height_of_rows;
        public IntPtr width_of_cols;
        public int horizon_line_count;
        public IntPtr horizon_lines;
        public int vertical_line_count;
        public IntPtr vertical_lines;
        public int cell_count;
        public IntPtr cells;
    }
}
