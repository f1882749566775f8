/*
 * Tells a list, a document library and a page apart, with values fixed at 0, 1 and 2.
 */
namespace Adobe.Sign.Utils
{
    public enum SharePointDataType
    {
        LIST = 0,
        DOCUMENT_LIBRARY = 1,
        PAGE = 2
    }
}
