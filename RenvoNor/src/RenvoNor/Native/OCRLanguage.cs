namespace RenvoNor.Native
{
    /// <summary>
    /// The language used by OCR.
    /// </summary>
    public enum OCRLanguage
    {
        /// <summary>
        /// Zero is UNKNOWN, so an unassigned language field reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,
        CHINESE = 1,
        CHINESE_TRA = 2,
        ENGLISH = 3,
        KOREAN = 4,
        JAPANESE = 5,
        LATIN = 6
    }
}
