/*
 * Fetches an agreement's form data from the signing service as CSV and turns its header row and
 * first data row into a field-name-to-value dictionary. A null stream, an unreadable CSV, or a
 * header count that differs from the value count each lead to a logged error and a null result, so
 * callers must check for null before using the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api;
using Adobe.Sign.Logging;
using CsvHelper;
using SharepointOnpremSolution.src.Adobe.SharePoint.List.Manager;

namespace SharepointOnpremSolution.src.Adobe.Sign.Utils
{
    /// <summary>
    /// Stateless, with one public entry point and one private parser.
    /// </summary>
    internal class DataMappingUtil
    {

        /// <summary>
        /// Gets the form fields and their data used to sign an agreement, in Dictionary format. Returns null if
        /// the form data cannot be read.
        /// </summary>
        /// <param name="adobeSignConfig">AdobeSignConfig</param>
        /// <param name="agreementId">Unique identifier of the agreement</param>
        /// <returns> Dictionary with fieldName and its data for each field using which agreement must be signed. </returns> 
        public static Dictionary<string, string> GetDataMappingDictionary(AdobeSignApiConfig adobeSignConfig, string agreementId)
        {
            AgreementsApi agreementsApi = new AgreementsApi();
            MemoryStream fileStream = agreementsApi.GetAgreementFormData(adobeSignConfig, agreementId);
            if (fileStream == null)
            {
                string message = string.Format("GetAgreementFormData API returned null for agreement id {0}", agreementId);
                AdobeSignDiagnosticsService.LogError(message);
                return null;
            }
            // A null result here comes from the parser, which returns null on a read error or a
            // count mismatch, not from the service call.
            Dictionary<string, string> tagDictionary = GetDataMappingFromCSVStream(fileStream);
            if (tagDictionary == null)
            {
                string message = string.Format("GetAgreementFormData API returned null stream for agreement id {0}", agreementId);
                AdobeSignDiagnosticsService.LogError(message);
                return null;
            }
            return tagDictionary;
        }
        /// <summary>
        /// Gets DataMapping information in Dictionary format from CSV Stream.
        /// </summary>
        /// <param name="memStream">Memory stream of a CSV File</param>
        /// <returns>The Dictionary of the DataMapping items.</returns>
        private static Dictionary<string, string> GetDataMappingFromCSVStream(MemoryStream memStream)
        {
            string[] fields = null;
            string[] values = null;
            try
            {
                // Reading starts at the stream's current position, so the stream must be
                // positioned at the start of the CSV.
                CsvReader csv = new CsvReader(new System.IO.StreamReader(memStream));
                // Only the header row and the first data record are read; any further rows are
                // ignored.
                csv.Read();
                csv.ReadHeader();
                fields = csv.Context.HeaderRecord;
                csv.Read();
                values = csv.Context.Record;
                if (fields == null || values == null || fields.Length != values.Length)
                {
                    string message = string.Format("Mismatch in number of agreement fields and their values of DataMapping");
                    AdobeSignDiagnosticsService.LogError(message);
                    return null;

                }

            }
            catch (Exception ex)
            {
                string message = string.Format("Error in reading from CSV Stream of AgreementFormData {0}", ex.Message);
                AdobeSignDiagnosticsService.LogError(message);
                return null;
            }

            var dict = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i++)
            {
                // The indexer overwrites on duplicate header names, so headers "a,b,a" with values
                // "1,2,3" give a=3 and b=2.
                dict[fields[i]] = values[i];
            }
            return dict;
        }
    }
}
