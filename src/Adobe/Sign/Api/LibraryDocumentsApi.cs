/*
 * Creates a library template on the signing service.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.LibraryDocuments;
using Adobe.Sign.Api.Utils;
using RestSharp;

namespace Adobe.Sign.Api
{
    public class LibraryDocumentsApi : ILibraryDocumentsApi
    {
        public LibraryCreationResponse CreateLibraryDocument(AdobeSignApiConfig config, LibraryCreationInfo libraryCreationInfo)
        {
            // CommonUtil.Serialize turns the creation info into a JSON request body, and the JSON
            // reply becomes a LibraryCreationResponse; an error status throws ApiException inside
            // ApiClient.
            return ApiClient.Send<LibraryCreationResponse>(config, "libraryDocuments", Method.POST, MimeTypes.APPLICATION_JSON, MimeTypes.APPLICATION_JSON, libraryCreationInfo);
        }
    }
}
