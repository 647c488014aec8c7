using RenvoNor.Native;
using System;
using RenvoNor.Converter;

namespace RenvoNor.Options
{
    /// <summary>
    /// The pages and tags of PDF to be converted to HTML.
    /// </summary>
    public enum PageAndNavigationPaneOptions
    {
        /// <summary>
        /// Values run 0 to 3 in declaration order, so a zero-initialised field selects SinglePage;
        /// reordering members changes what stored numbers mean.
        /// </summary>
        SinglePage, // Single page and Table of Contents
        SinglePageNavigationByBookmarks, //Single page and navigation pane panel
        MultiplePages, //Multi-page and TOC
        MultiplePagesSplitByBookmarks, //One chapter per page, navigation pane panel
    }

    /// <summary>
    /// The format of generated file of converting PDF to Image.
    /// </summary>
    public enum ImgType
    {
        /// <summary>
        /// JPEG is 0, so an unset field of this type means JPEG; PNG is 1.
        /// </summary>
        JPEG,
        PNG
    }

    /// <summary>
    /// The sheets of Excel mode.
    /// </summary>
    public enum WorksheetOptions
    {
        /// <summary>
        /// One table on a worksheet.
        /// </summary>
        ForEachTable,
        /// <summary>
        /// One page on a worksheet.
        /// </summary>
        ForEachPage,
        /// <summary>
        /// Only one worksheet.
        /// </summary>
        ForTheDocument,
    };

    /// <summary>
    /// The layout of converted Word.
    /// </summary>
    public enum LayoutOptions
    {
        /// <summary>
        /// It will be saved as a Word document in the form of flow layout, removing the occluded parts. It will lose the original typesetting of page, (default option).
        /// </summary>
        RetainFlowingText,
        /// <summary>
        /// It will be saved as a Word document in the way of editable box, and that can retain the original typesetting alignmen, but will affect the reading if there are too many text boxes on the page.
        /// </summary>
        RetainPageLayout,
    }

    /// <summary>
    /// The content to be converted to Excel or CSV.
    /// </summary>
    public enum ContentOptions
    {
        /// <summary>
        /// Just text
        /// </summary>
        OnlyText,
        /// <summary>
        /// Just table.
        /// </summary>
        OnlyTable,
        /// <summary>
        /// Table and text, (default option)
        /// </summary>
        AllContent,
    }
}
