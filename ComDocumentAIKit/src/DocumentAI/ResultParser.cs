/*
 * Converts native result arrays, each given as a base pointer plus an element count, into lists of
 * the managed result classes. Each parser steps through the block by adding j times the marshalled
 * struct size to the base address and copies each element with Marshal.PtrToStructure. Table
 * parsing then follows nested pointers for row heights, column widths, lines, cells and the text
 * pieces inside each cell. Every parser logs each item it produces through Logger before
 * returning. The pointers are only read here, so the native memory must stay valid for the whole
 * call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ComDocumentAIKit;
using Shared;

namespace DocumentAINative
{
    internal class ResultParser : ComDocumentAIKit.ComDocumentAI
    {
        /// <summary>
        /// Merges two parallel native arrays, detection boxes and recognition info, into one list
        /// by index. Either pointer may be IntPtr.Zero, and with both zero the list is empty. For
        /// example, a null det pointer with a rec count of 3 yields three items whose boxes keep
        /// the constructor's eight zeros.
        /// </summary>
        internal static List<ComDocumentAIKit.ComDocumentAIResult.OCRResult> ParseOCRResults(IntPtr det_results, IntPtr rec_results, int count)
        {
            List<ComDocumentAIKit.ComDocumentAIResult.OCRResult> list = new List<ComDocumentAIKit.ComDocumentAIResult.OCRResult>();
            if (det_results != IntPtr.Zero)
            {
                OCRBoxInfo[] array = new OCRBoxInfo[count];
                for (int j = 0; j < count; j++)
                {
                    ComDocumentAIKit.ComDocumentAIResult.OCRResult item = new ComDocumentAIKit.ComDocumentAIResult.OCRResult();
                    // Element j starts at base + j * Marshal.SizeOf(OCRBoxInfo). For example, with
                    // a 32-byte struct, j = 2 starts 64 bytes in.
                    array[j] = (OCRBoxInfo)Marshal.PtrToStructure((IntPtr)(det_results.ToInt64() + j * Marshal.SizeOf(typeof(OCRBoxInfo))), typeof(OCRBoxInfo));
                    // Replaces the constructor's array with the marshalled one, so the box length
                    // is whatever OCRBoxInfo holds.
                    item.boxes = array[j].boxes;
                    list.Add(item);
                }

            }
            if (rec_results != IntPtr.Zero)
            {
                OCRRecInfo[] array2 = new OCRRecInfo[count];
                for (int l = 0; l < count; l++)
                {
                    array2[l] = (OCRRecInfo)Marshal.PtrToStructure((IntPtr)(rec_results.ToInt64() + l * Marshal.SizeOf(typeof(OCRRecInfo))), typeof(OCRRecInfo));
                    // Matches by position only: rec entry l fills the detection item at index l,
                    // or is appended as a text-only item when no such detection item exists.
                    if (list.Count > l)
                    {
                        list[l].text = ComDocumentAI.PtrToString(array2[l].text);
                        list[l].rec_scores = array2[l].rec_score;
                        list[l].cls_labels = array2[l].cls_label;
                        // The orientation score is set to 1 rather than read from the native
                        // struct.
                        list[l].cls_scores = 1f;
                    }
                    else
                    {
                        ComDocumentAIKit.ComDocumentAIResult.OCRResult oCRResult = new ComDocumentAIKit.ComDocumentAIResult.OCRResult();
                        oCRResult.text = ComDocumentAI.PtrToString(array2[l].text);
                        oCRResult.rec_scores = array2[l].rec_score;
                        oCRResult.cls_labels = array2[l].cls_label;
                        oCRResult.cls_scores = 1f;
                        list.Add(oCRResult);
                    }
                }
            }
            // Logs each item's ToString output, and does nothing when the list is empty.
            foreach (ComDocumentAIKit.ComDocumentAIResult.OCRResult item2 in list)
            {
                Logger.getInstance().WriteLog(item2.ToString());
            }
            return list;
        }

        /// <summary>
        /// Copies count DetectionInfo structs into DetectionResult objects. The native label
        /// pointer is converted to a string, and the box fields go into a float array in left, top,
        /// right, bottom order. A zero pointer yields an empty list.
        /// </summary>
        internal static List<ComDocumentAIKit.ComDocumentAIResult.DetectionResult> ParseDetectionResults(IntPtr results, int count)
        {
            List<ComDocumentAIKit.ComDocumentAIResult.DetectionResult> list = new List<ComDocumentAIKit.ComDocumentAIResult.DetectionResult>();
            if (results != IntPtr.Zero)
            {
                DetectionInfo[] array = new DetectionInfo[count];
                for (int j = 0; j < count; j++)
                {
                    array[j] = (DetectionInfo)Marshal.PtrToStructure((IntPtr)(results.ToInt64() + j * Marshal.SizeOf(typeof(DetectionInfo))), typeof(DetectionInfo));
                    ComDocumentAIKit.ComDocumentAIResult.DetectionResult detectionResult = new ComDocumentAIKit.ComDocumentAIResult.DetectionResult();
                    detectionResult.labels = ComDocumentAI.PtrToString(array[j].label);
                    detectionResult.boxes = new float[4]
                    {
                        array[j].box.left,
                        array[j].box.top,
                        array[j].box.right,
                        array[j].box.bottom
                    };
                    detectionResult.scores = array[j].score;
                    list.Add(detectionResult);
                }
            }
            foreach (ComDocumentAIKit.ComDocumentAIResult.DetectionResult item in list)
            {
                Logger.getInstance().WriteLog(item.ToString());
            }
            return list;
        }

        /// <summary>
        /// Builds one TableRecResult per native TableInfo, copying the scalar fields first. The
        /// nested arrays are read, and the table added, only when both html_str and json_str are
        /// non-null. A table missing either string is left out, so the list can hold fewer than
        /// count items; for example, count 2 with the second json_str null returns one table.
        /// </summary>
        internal static List<ComDocumentAIKit.ComDocumentAIResult.TableRecResult> ParseTableResults(IntPtr results, int count)
        {
            List<ComDocumentAIKit.ComDocumentAIResult.TableRecResult> list = new List<ComDocumentAIKit.ComDocumentAIResult.TableRecResult>();
            if (results != IntPtr.Zero)
            {
                TableInfo[] array = new TableInfo[count];
                for (int j = 0; j < count; j++)
                {
                    ComDocumentAIKit.ComDocumentAIResult.TableRecResult tableRecResult = new ComDocumentAIKit.ComDocumentAIResult.TableRecResult();
                    array[j] = (TableInfo)Marshal.PtrToStructure((IntPtr)(results.ToInt64() + j * Marshal.SizeOf(typeof(TableInfo))), typeof(TableInfo));
                    tableRecResult.bound = new int[4]
                    {
                        array[j].bound.left,
                        array[j].bound.top,
                        array[j].bound.right,
                        array[j].bound.bottom
                    };
                    tableRecResult.row_count = array[j].row_count;
                    tableRecResult.col_count = array[j].col_count;
                    tableRecResult.angle = array[j].angle;
                    tableRecResult.table_type = ComDocumentAI.PtrToString(array[j].table_type);
                    tableRecResult.num = array[j].num;
                    tableRecResult.html_str = array[j].html_str;
                    tableRecResult.json_str = array[j].json_str;
                    tableRecResult.confidence = array[j].confidence;
                    // row_count and col_count from the struct bound how many ints are read from
                    // height_of_rows and width_of_cols.
                    if (tableRecResult.html_str != null && tableRecResult.json_str != null)
                    {
                        for (int k = 0; k < tableRecResult.row_count; k++)
                        {
                            // Reads int k at byte offset k * Marshal.SizeOf(int), so with 4-byte
                            // ints row 3 sits at offset 12.
                            tableRecResult.height_of_rows.Add((int)Marshal.PtrToStructure((IntPtr)(array[j].height_of_rows.ToInt64() + k * Marshal.SizeOf(typeof(int))), typeof(int)));
                        }
                        for (int l = 0; l < tableRecResult.col_count; l++)
                        {
                            tableRecResult.width_of_cols.Add((int)Marshal.PtrToStructure((IntPtr)(array[j].width_of_cols.ToInt64() + l * Marshal.SizeOf(typeof(int))), typeof(int)));
                        }
                        // horizon_line_count decides how many LineInfo structs are read from
                        // horizon_lines. Each one becomes {x1, y1, x2, y2}.
                        LineInfo[] array2 = new LineInfo[array[j].horizon_line_count];
                        for (int n2 = 0; n2 < array[j].horizon_line_count; n2++)
                        {
                            array2[n2] = (LineInfo)Marshal.PtrToStructure((IntPtr)(array[j].horizon_lines.ToInt64() + n2 * Marshal.SizeOf(typeof(LineInfo))), typeof(LineInfo));
                            tableRecResult.horizon_lines.Add(new int[4]
                            {
                                array2[n2].x1,
                                array2[n2].y1,
                                array2[n2].x2,
                                array2[n2].y2
                            });
                        }
                        // Uses the same layout as the horizontal lines, driven by
                        // vertical_line_count.
                        LineInfo[] array3 = new LineInfo[array[j].vertical_line_count];
                        for (int num2 = 0; num2 < array[j].vertical_line_count; num2++)
                        {
                            array3[num2] = (LineInfo)Marshal.PtrToStructure((IntPtr)(array[j].vertical_lines.ToInt64() + num2 * Marshal.SizeOf(typeof(LineInfo))), typeof(LineInfo));
                            tableRecResult.vertical_lines.Add(new int[4]
                            {
                                array3[num2].x1,
                                array3[num2].y1,
                                array3[num2].x2,
                                array3[num2].y2
                            });
                        }
                        // For each cell, appends its range and box tuple to cells and its text
                        // pieces to cells_text. This keeps the two lists index-aligned, so
                        // cells[i] and cells_text[i] describe the same cell.
                        CellInfo[] array4 = new CellInfo[array[j].cell_count];
                        for (int num4 = 0; num4 < array[j].cell_count; num4++)
                        {
                            array4[num4] = (CellInfo)Marshal.PtrToStructure((IntPtr)(array[j].cells.ToInt64() + num4 * Marshal.SizeOf(typeof(CellInfo))), typeof(CellInfo));
                            tableRecResult.cells.Add(new Tuple<int[], int[], string>(new int[4]
                            {
                                array4[num4].start_row,
                                array4[num4].end_row,
                                array4[num4].start_col,
                                array4[num4].end_col
                            }, new int[4]
                            {
                                array4[num4].box.left,
                                array4[num4].box.top,
                                array4[num4].box.right,
                                array4[num4].box.bottom
                            }, array4[num4].text));
                            // The text pieces come from the cell's own texts pointer, text_count
                            // elements long. A count of zero still adds an empty inner list, so
                            // the alignment holds.
                            CellTextInfo[] array5 = new CellTextInfo[array4[num4].text_count];
                            List<Tuple<string, int[], float>> item = new List<Tuple<string, int[], float>>();
                            for (int num6 = 0; num6 < array4[num4].text_count; num6++)
                            {
                                array5[num6] = (CellTextInfo)Marshal.PtrToStructure((IntPtr)(array4[num4].texts.ToInt64() + num6 * Marshal.SizeOf(typeof(CellTextInfo))), typeof(CellTextInfo));
                                item.Add(new Tuple<string, int[], float>(array5[num6].text, new int[4]
                                {
                                    array5[num6].box.left,
                                    array5[num6].box.top,
                                    array5[num6].box.right,
                                    array5[num6].box.bottom
                                }, array5[num6].score));
                            }
                            tableRecResult.cells_text.Add(item);
                        }
                        list.Add(tableRecResult);
                    }
                }
            }
            // Each table is logged as {"tableRec":json_str} through TableRecResult.ToString.
            foreach (ComDocumentAIKit.ComDocumentAIResult.TableRecResult item2 in list)
            {
                Logger.getInstance().WriteLog(item2.ToString());
            }
            return list;
        }
    }
}
