/*
 * Numbers the book file formats the domain can tell apart, with None as zero when no format is
 * set.
 */
namespace SoltaRia.AEM.Domain
{
    public enum BookType
    {
        None = 0,
        PDF = 1,
        TXT = 2,
        CHM = 3,
        FB2 = 4,
        LRF = 5,
        EPUB = 6,
        MOBI = 7,
        MP3 = 8,
        DJVU = 9,
        Archive=10,
        HTML = 11,
        DOC =12,
        DOCX = 13,
        RTF =14,
    }
}
