/*
 * Gathers standard media-type strings for JSON, multipart form uploads, PDF, generic binary and
 * CSV content in one place.
 */
namespace Adobe.Sign.Api.Utils
{
    public static class MimeTypes
    {
        public const string APPLICATION_JSON = "application/json";
        public const string MULTIPART_FORMDATA = "multipart/form-data";
        public const string APPLICATION_PDF = "application/pdf";
        public const string APPLICATION_OCTET_STREAM = "application/octet-stream";
        public const string APPLICATION_TEXT_CSV = "text/csv";
    }
}
