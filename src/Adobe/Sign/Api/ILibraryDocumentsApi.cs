/*
 * Declares the call that creates a library document from a LibraryCreationInfo and returns a
 * LibraryCreationResponse; as with the other API interfaces, settings arrive with each call in an
 * AdobeSignApiConfig.
 */
using Adobe.Sign.Api.Model.LibraryDocuments;
using Adobe.Sign.Api.Configuration;

namespace Adobe.Sign.Api
{
    public interface ILibraryDocumentsApi
    {
        /// <summary>
        ///     POST Library Document Creation
        ///     Create Library document
        /// </summary>
        /// <param name="config"></param>
        /// <param name="libraryCreationInfo"></param>
        /// <returns>LibraryCreationResponse</returns>
        LibraryCreationResponse CreateLibraryDocument(AdobeSignApiConfig config,
            LibraryCreationInfo libraryCreationInfo);
    }
}
