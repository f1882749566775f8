/*
 * Declares the upload of a file as a transient document, which returns a
 * TransientDocumentResponse.
 */
using Adobe.Sign.Api.Model.TransientDocuments;
using Adobe.Sign.Api.Configuration;

namespace Adobe.Sign.Api
{
    /// <summary>
    /// The whole file is passed as one byte array, with its name and MIME type given separately;
    /// the MimeTypes constants hold the common type strings.
    /// </summary>
    public interface ITransientDocumentsApi
    {
        /// <summary>
        ///     POST Transient Document Creation
        ///     Upload transient document
        /// </summary>
        /// <param name="config"></param>
        /// <param name="file"></param>
        /// <param name="fileName"></param>
        /// <param name="mimeType"></param>
        /// <returns>TransientDocumentResponse</returns>
        TransientDocumentResponse CreateTransientDocument(AdobeSignApiConfig config, byte[] file, string fileName,
            string mimeType);
    }
}
