/*
 * Turns exceptions into display text for the add-in's pages and can hand the request to
 * SharePoint's error page. Three handleException overloads cover plain exceptions, signing-service
 * API errors and the add-in's own coded ApplicationException, and the compiler picks one by the
 * argument's static type. Plain exceptions are logged and shown as they are. The other two
 * overloads look up localized strings through AppUtils.GetLocalizedString in the current UI
 * culture. Each overload transfers to the error page by default; passing false returns the text so
 * the caller can show it instead.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Utils;
using RestSharp;
using System;
using System.Globalization;
using Adobe.Sign.Api;
using Adobe.Sign.Logging;
using Adobe.Sign.Model;

namespace Adobe.Sign.Utils
{
    /// <summary>
    /// This class provides methods to handle different types of exceptions and errors.
    /// </summary>
    public sealed class ExceptionUtility
    {
        /**
         * Prints the error message onto Diagnostic Logs. 
         * If the 'transferToErrorPage' field is true, Transfers the request to the specified URL.
         * Returns the string to display.
         */
        public static string handleException(Exception exception, bool transferToErrorPage = true)
        {
            // Message and stack trace are logged as two separate entries before any transfer, so
            // both are recorded even when the request goes on to the error page.
            AdobeSignDiagnosticsService.LogError(exception.Message);
            AdobeSignDiagnosticsService.LogError(exception.StackTrace);
            if (transferToErrorPage)
            {
                // The raw exception message is shown and returned with no localization, unlike the
                // two overloads below.
                SPUtility.TransferToErrorPage(exception.Message);
            }
            return exception.Message;
        }
        /**
         * Maps the error code of the response to a localized message.
         * If the 'transferToErrorPage' field is true, Transfers the request to the specified URL.
         * Returns the string to display.
         */
        public static string handleException(ApiException exception, bool transferToErrorPage = true)
        {
            // Starts from the exception's own message, which is the result whenever the service
            // gave no usable body, for example when the request never completed.
            string errorMessage = exception.Message;
            // Only a completed response with a parsed body carries a service error code, so the
            // code lookup is skipped for timeouts, broken connections or empty bodies.
            if (exception.ResposeStatus == ResponseStatus.Completed && exception.ResponseBody != null)
            {
                // The service's own message is the fallback for any code not listed below, so an
                // unknown code still gives readable text, just not localized.
                errorMessage = exception.ResponseBody.Message;
                string resourceKey = null;
                // Each branch compares the body's Code with the ToString() text of an
                // AdobeSignErrorCodes value. Most codes map to a resource key of the same name,
                // but INVALID_ACCESS_TOKEN is reported as INVALID_INTEGRATION_KEY and
                // LARGE_FILE_SIZE as INVALID_DOCUMENT_SIZE.
                if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.INVALID_ACCESS_TOKEN.ToString()))
                {
                    resourceKey = "INVALID_INTEGRATION_KEY";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.INVALID_USER.ToString()))
                {
                    resourceKey = "INVALID_USER";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.USER_ALREADY_EXISTS.ToString()))
                {
                    resourceKey = "USER_ALREADY_EXISTS";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.ACCOUNT_LIMIT_EXCEEDED.ToString()))
                {
                    resourceKey = "ACCOUNT_LIMIT_EXCEEDED";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.INVALID_EMAIL.ToString()))
                {
                    resourceKey = "INVALID_EMAIL";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.PERMISSION_DENIED.ToString()))
                {
                    resourceKey = "PERMISSION_DENIED";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.INVALID_AGREEMENT_ID.ToString()))
                {
                    resourceKey = "INVALID_AGREEMENT_ID";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.EMPTY_EXTERNALID_PARAMETER.ToString()))
                {
                    resourceKey = "EMPTY_EXTERNALID_PARAMETER";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.SERVICE_UNAVAILABLE.ToString()))
                {
                    resourceKey = "SERVICE_UNAVAILABLE";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.AGREEMENT_DELETED.ToString()))
                {
                    resourceKey = "AGREEMENT_DELETED";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.NO_FORM_DATA.ToString()))
                {
                    resourceKey = "NO_FORM_DATA";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.AGREEMENT_REMOVED.ToString()))
                {
                    resourceKey = "AGREEMENT_REMOVED";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.AGREEMENT_NOT_AVAILABLE.ToString()))
                {
                    resourceKey = "AGREEMENT_NOT_AVAILABLE";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.AGREEMENT_NOT_EXPOSED.ToString()))
                {
                    resourceKey = "AGREEMENT_NOT_EXPOSED";
                }
                else if (exception.ResponseBody.Code.Equals(AdobeSignErrorCodes.LARGE_FILE_SIZE.ToString()))
                {
                    resourceKey = "INVALID_DOCUMENT_SIZE";
                }
                // A key is set only when one of the listed codes matched; the localized string
                // then replaces the service message, in the UI language of the current thread.
                if (!string.IsNullOrEmpty(resourceKey))
                {
                    errorMessage = AppUtils.GetLocalizedString(resourceKey,CultureInfo.CurrentUICulture.LCID);
                }
            }
            // The transfer happens after the message is settled, so the error page shows the
            // localized text rather than the raw service message.
            if (transferToErrorPage)
            {
                SPUtility.TransferToErrorPage(errorMessage);
            }
            return errorMessage;
        }

        /**
         * Returns error message from ApplicationException.
         * If the 'transferToErrorPage' field is true, Transfers the request to the specified URL.
         * Returns the string to display.
         */
        public static string handleException(ApplicationException exception, bool transferToErrorPage = true)
        {
            // The text of the exception's Code is used directly as the resource key, so the
            // displayed message depends on a resource entry named after that code.
            string errorMessage = AppUtils.GetLocalizedString(exception.Code.ToString(), CultureInfo.CurrentUICulture.LCID);
            if (transferToErrorPage)
            {
                SPUtility.TransferToErrorPage(errorMessage);
            }
            return errorMessage;
        }
    }
}
