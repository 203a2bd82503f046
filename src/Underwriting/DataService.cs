/*
 * Exposes XML data lookups that hand the work to a named data collection. Each public method
 * checks its arguments, logs the call, resolves an IDataCollection from ObjectFactory by the
 * supplied identifier, passes it a dictionary of named parameters and returns the XmlElement it
 * builds. The two typed methods build the dictionary themselves from fixed key names. GetData
 * forwards a caller-built dictionary unchanged. Any failure while resolving or building is logged
 * and rethrown as a FaultException that carries only the message, so service callers see no stack
 * trace or exception type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Exceptions;
using Xiap.Framework.ServiceHost;
using Xiap.Framework.Logging;
using Xiap.Framework.Validation;
using System.Reflection;

namespace TeldeLix.Underwriting
{
    public class DataService : IDataService
    {
        /// <summary>
        /// These names serve twice: as the argument name reported by the null checks and as the
        /// dictionary keys the data collection reads. Renaming one changes the keys a configured
        /// collection must expect.
        /// </summary>
        private const string ReferenceArgument = "reference";
        private const string DetailReferenceArgument = "detailReference";
        private const string DateTimeArgument = "dateTime";
        private const string HeaderReferenceArgument = "headerReference";

        /// <summary>
        /// There is one logger per class, named from the declaring type found by reflection.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public DataService()
    	{
    	}

        /// <summary>
        /// Get the header detail in xml format.  Uses the configured DataCollection service to perform the actual build.
        /// </summary>
        /// <param name="headerReference">The header reference.</param>
        /// <param name="dataCollectionIdentifier">The data collection identifier.</param>
        /// <returns>The Data xml element</returns>
        public XmlElement GetHeaderDetail(string headerReference, string dataCollectionIdentifier)
        {
            // The checks run before the try block, so a null argument surfaces as the check's own
            // exception and is not turned into a fault.
            ArgumentCheck.ArgumentNullCheck(headerReference, HeaderReferenceArgument);
            ArgumentCheck.ArgumentNullCheck(dataCollectionIdentifier, "dataCollectionIdentifier");

            _Logger.Info(string.Format("GetHeaderDetail({0}, {1})", headerReference, dataCollectionIdentifier));

            try
            {
                // The identifier picks the registered implementation, so which collection answers
                // depends on configuration. If resolution throws, the error ends up as a fault
                // like any other.
                IDataCollection dataCollection = ObjectFactory.Resolve<IDataCollection>(dataCollectionIdentifier);
                // The collection receives a single entry, keyed "headerReference".
                Dictionary<string, object> dataParameters = new Dictionary<string, object> { { HeaderReferenceArgument, headerReference } };

                return dataCollection.GetData(dataParameters);
            }
            catch (Exception ex)
            {
                // Both the exception and its inner exception are logged before rethrowing; the new
                // fault keeps only the outer message.
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new System.ServiceModel.FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Get a detail data element - an element based on reference, detailReference and date
        /// </summary>
        /// <param name="reference">The  reference number e.g. policy header, claim</param>
        /// <param name="detailReference">The detail reference</param>
        /// <param name="dateTime">The Date (effective).</param>
        /// <param name="dataCollectionIdentifier">The data collection identifier.</param>
        /// <returns>The Data xml element</returns>
        public XmlElement GetDetail(string reference, string detailReference, DateTime dateTime, string dataCollectionIdentifier)
        {
            ArgumentCheck.ArgumentNullCheck(reference, ReferenceArgument);
            ArgumentCheck.ArgumentNullCheck(detailReference, DetailReferenceArgument);
            ArgumentCheck.ArgumentNullCheck(dateTime, DateTimeArgument);
            ArgumentCheck.ArgumentNullCheck(dataCollectionIdentifier, "dataCollectionIdentifier");

            _Logger.Info(string.Format("GetDetail({0}, {1}, {2}, {3})", reference, detailReference, dateTime, dataCollectionIdentifier));

            try
            {
                IDataCollection dataCollection = ObjectFactory.Resolve<IDataCollection>(dataCollectionIdentifier);
                Dictionary<string, object> dataParameters = new Dictionary<string, object>();

                // Example: reference "P1", detailReference "D1" and a date give a dictionary of
                // three entries under "reference", "detailReference" and "dateTime". The date is
                // stored as a DateTime object, not as text.
                dataParameters[ReferenceArgument] = reference;
                dataParameters[DetailReferenceArgument] = detailReference;
                dataParameters[DateTimeArgument] = dateTime;

                return dataCollection.GetData(dataParameters);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new System.ServiceModel.FaultException(ex.Message);
            }
        }


        /// <summary>
        /// Gets the build data.
        /// </summary>
        /// <param name="dataCollection">The Dataprovider id.</param>
        /// <param name="parameters">The dataparameters</param>
        /// <returns>The Data xml element</returns>
        public XmlElement GetData(string dataCollection, Dictionary<string, object> parameters)
        {
            ArgumentCheck.ArgumentNullCheck(dataCollection, "dataCollection");
            ArgumentCheck.ArgumentNullCheck(parameters, "parameters");

            _Logger.Info(string.Format("GetData({0}, {1})", dataCollection, parameters));

            try
            {
                // Unlike the other two methods, the keys here are whatever the caller supplied, so
                // they must match what the chosen collection reads.
                IDataCollection dataProvider = ObjectFactory.Resolve<IDataCollection>(dataCollection);

                return dataProvider.GetData(parameters);
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
                _Logger.Error(exception.InnerException);
                throw new System.ServiceModel.FaultException(exception.Message);
            }
        }
    }
}
