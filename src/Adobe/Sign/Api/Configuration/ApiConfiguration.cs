/*
 * Holds shared read-only settings: the default service address and sub-path that
 * AdobeSignApiConfig combines, plus timeouts, size limits, timer-job window bounds, a retry count
 * and length limits. The fields are static readonly rather than const, so other assemblies read
 * them at run time instead of copying the values in when they are built.
 */
namespace Adobe.Sign.Api.Configuration
{
	/// <summary>
	/// Shared Configuration variables used by all API and client code.
	/// </summary>
	internal class ApiConfiguration
	{

		public static readonly string DEFAULT_ADOBE_SIGN_API_URL = "https://api.echosign.com";
		public static readonly string DEFAULT_RESOURCE_SUB_PATH = "/api/rest/v5";
        public static readonly bool DOWNLOAD_AUDIT_TRAIL = false;
        public static readonly bool CUSTOM_USER_PROFILE_INFO = false;
        public static readonly int REST_CLIENT_TIMEOUT = 600000;
        public static readonly int REST_CLIENT_READ_WRITE_TIMEOUT = 600000;
        /// <summary>
        /// 50 × 1024 × 1024 gives 52,428,800 bytes.
        /// </summary>
        public static readonly int MAX_FILE_SIZE_FOR_SEND = 52428800;  // 50MB file size limit
        /// <summary>
        /// The status refresh service passes this to Task.Delay, so its second update starts at
        /// least 15,000 ms after the first.
        /// </summary>
        public static readonly int STATUS_REFRESH_DELAY = 15000; // In milliseconds. 15 seconds

        public static readonly string INTEGRATION_PLATFORM = "SharePointOnPrem";
        public static readonly string APP_VERSION = "4.1.5.0";
        /// <summary>
        /// The window is given as separate hour, minute and second parts; together with the end
        /// values below it spans 00:00:00 to 03:59:59.
        /// </summary>
        public static readonly int TIMER_JOB_BEGIN_HOUR = 00;
        public static readonly int TIMER_JOB_BEGIN_MINUTE = 00;
        public static readonly int TIMER_JOB_BEGIN_SECOND = 00;

        public static readonly int TIMER_JOB_END_HOUR = 03;
        public static readonly int TIMER_JOB_END_MINUTE = 59;
        public static readonly int TIMER_JOB_END_SECOND = 59;

        public static readonly double MINIMUM_MINUTE_DIFFERENCE = 58;
        public static readonly int MIN_ADOBE_SIGN_PASSWORD_LENGTH = 12;
        public static readonly int MAX_RETRY_COUNT = 1;

        //SharePoint Property values
        /// <summary>
        /// Gets the maximum URL length for Files
        /// </summary>
        public static readonly int MAX_FILE_URL_LENGTH = 260;
        /// <summary>
        /// Gets the maximum name length for Files
        /// </summary>
        public static readonly int MAX_FILE_NAME_LENGTH = 128;
        /// <summary>
        /// Gets the maximum URL length for Folder
        /// </summary>
        public static readonly int MAX_FOLDER_URL_LENGTH = 128;
    } //End of ApiConfiguration Class

}
