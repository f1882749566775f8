/*
 * Uploads a file to the signing service as a transient document, in a multipart form with the
 * parts File, File-Name and, when a MIME type is given, Mime-Type.
 */
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.TransientDocuments;
using Adobe.Sign.Api.Utils;
using RestSharp;

namespace Adobe.Sign.Api
{
    public class TransientDocumentsApi : ITransientDocumentsApi
    {
        public TransientDocumentResponse CreateTransientDocument(AdobeSignApiConfig config, byte[] file, string fileName, string mimeType)
        {
            return ApiClient.Send<TransientDocumentResponse>(config, "transientDocuments", Method.POST, MimeTypes.APPLICATION_JSON, MimeTypes.MULTIPART_FORMDATA, null,
                request =>
                {
                    request.AddFile("File", file, fileName, mimeType ?? MimeTypes.APPLICATION_OCTET_STREAM);
                    request.AddParameter("File-Name", fileName);
                    if (mimeType != null)
                    {
                        request.AddParameter("Mime-Type", mimeType);
                    }
                });
        }
    }
}
