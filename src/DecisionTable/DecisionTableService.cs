/*
 * Runs a decision table as a framework business transaction looked up by name, built from the
 * table code and effective date. Each of the twenty incoming conditions is converted to the data
 * type of the component's matching condition field, the transaction is completed, and the twenty
 * actions are copied into the reply. The finally block cancels the transaction whenever one was
 * created, including after a successful run. Any failure is logged along with its inner exception
 * and rethrown as a FaultException that carries only the message.
 */
using Xiap.Framework;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.Common.DecisionTable;
using Xiap.Framework.Configuration;
using Xiap.Framework.Logging;
using Xiap.Framework.Validation;
using System;
using System.ServiceModel;
using Xiap.Framework.Data;
using Xiap.Framework.Metadata;
using System.Security.Principal;
using System.ServiceModel.Activation;
using System.Reflection;
using System.Globalization;

namespace TeldeLix.DecisionTable
{
    public class DecisionTableService : IDecisionTableService
    {
        //Member Variables
        private const string DecisionTableTransactionTypeName = "Framework.DecisionTable";
        /// <summary>
        /// A static logger shared by all instances, keyed on this type.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);  // logging class

        #region IDecisionTableService Methods
        /// <summary>
        /// Executes a transaction with the matching or default DecisionTable code
        /// and effective date with 20 optional parameters.
        /// </summary>
        /// <param name="decisionTableParameters">The parameter set for executing
        /// the Decision Table.</param>
        /// <returns>The 20 action outcome values as defined by the Decision Table
        /// results.</returns>
        public DecisionTableResults ExecuteDecisionTable(
            DecisionTableParameters decisionTableParameters)
        {
            // Declared outside the try so the finally block can reach it. It stays null if the
            // failure happens before the transaction is created, and then nothing is cancelled.
            DecisionTableTransaction dtt = null;

            // Argument checking, transaction creation, conversions and Complete all sit in this
            // try, so any exception reaches the single catch below.
            try
            {
                // validate input
                ArgumentCheck.ArgumentNullCheck(decisionTableParameters, "decisionTableParameters");

                // Create DecisionTable businesstransaction
                string[] parameters = GetParameters(decisionTableParameters);
                // The parameter order (table code, then effective date text) is the one
                // GetParameters builds.
                dtt = (DecisionTableTransaction)BusinessTransactionFactory.GetBusinessTransactionByName(
                    DecisionTableTransactionTypeName, parameters);

                // Initialise the condition fields
                DecisionTableComponent component = dtt.Component as DecisionTableComponent;
                // A value that fails to parse is stored as the original text rather than rejected,
                // so a typed field can receive a string.
                component.Condition1 = GetFieldTypeValue(component.Condition1Field,
                    Convert.ToString(decisionTableParameters.Condition1));
                component.Condition2 = GetFieldTypeValue(component.Condition2Field,
                    Convert.ToString(decisionTableParameters.Condition2));
                component.Condition3 = GetFieldTypeValue(component.Condition3Field,
                    Convert.ToString(decisionTableParameters.Condition3));
                component.Condition4 = GetFieldTypeValue(component.Condition4Field,
                    Convert.ToString(decisionTableParameters.Condition4));
                component.Condition5 = GetFieldTypeValue(component.Condition5Field,
                    Convert.ToString(decisionTableParameters.Condition5));
                component.Condition6 = GetFieldTypeValue(component.Condition6Field,
                    Convert.ToString(decisionTableParameters.Condition6));
                component.Condition7 = GetFieldTypeValue(component.Condition7Field,
                    Convert.ToString(decisionTableParameters.Condition7));
                component.Condition8 = GetFieldTypeValue(component.Condition8Field,
                    Convert.ToString(decisionTableParameters.Condition8));
                component.Condition9 = GetFieldTypeValue(component.Condition9Field,
                    Convert.ToString(decisionTableParameters.Condition9));
                component.Condition10 = GetFieldTypeValue(component.Condition10Field,
                    Convert.ToString(decisionTableParameters.Condition10));
                component.Condition11 = GetFieldTypeValue(component.Condition11Field,
                    Convert.ToString(decisionTableParameters.Condition11));
                component.Condition12 = GetFieldTypeValue(component.Condition12Field,
                    Convert.ToString(decisionTableParameters.Condition12));
                component.Condition13 = GetFieldTypeValue(component.Condition13Field,
                    Convert.ToString(decisionTableParameters.Condition13));
                component.Condition14 = GetFieldTypeValue(component.Condition14Field,
                    Convert.ToString(decisionTableParameters.Condition14));
                component.Condition15 = GetFieldTypeValue(component.Condition15Field,
                    Convert.ToString(decisionTableParameters.Condition15));
                component.Condition16 = GetFieldTypeValue(component.Condition16Field,
                    Convert.ToString(decisionTableParameters.Condition16));
                component.Condition17 = GetFieldTypeValue(component.Condition17Field,
                    Convert.ToString(decisionTableParameters.Condition17));
                component.Condition18 = GetFieldTypeValue(component.Condition18Field,
                    Convert.ToString(decisionTableParameters.Condition18));
                component.Condition19 = GetFieldTypeValue(component.Condition19Field,
                    Convert.ToString(decisionTableParameters.Condition19));
                component.Condition20 = GetFieldTypeValue(component.Condition20Field,
                    Convert.ToString(decisionTableParameters.Condition20));

                // Complete the transaction
                dtt.Complete();
                // The results are copied out before the finally block cancels the transaction.
                return GetDecisionTableResult(component);
            }
            catch (Exception ex)
            {
                // The client receives only the top-level message; details stay in the log.
                _Logger.Error(ex);
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
            finally
            {
                // This runs on success and failure alike, so a completed transaction is also
                // cancelled once its results have been read.
                if (dtt != null)
                {
                    dtt.Cancel();
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A fixed invariant pattern keeps the date text independent of the server culture.
        /// </summary>
        private string[] GetParameters(
            DecisionTableParameters decisionTableParameters)
        {
            return new string[] {
                    decisionTableParameters.DecisionTableCode,
                    decisionTableParameters.EffectiveDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
                };
        }

        private DecisionTableResults GetDecisionTableResult(
            DecisionTableComponent component)
        {
            return new DecisionTableResults()
            {
                Action1 = component.Action1,
                Action2 = component.Action2,
                Action3 = component.Action3,
                Action4 = component.Action4,
                Action5 = component.Action5,
                Action6 = component.Action6,
                Action7 = component.Action7,
                Action8 = component.Action8,
                Action9 = component.Action9,
                Action10 = component.Action10,
                Action11 = component.Action11,
                Action12 = component.Action12,
                Action13 = component.Action13,
                Action14 = component.Action14,
                Action15 = component.Action15,
                Action16 = component.Action16,
                Action17 = component.Action17,
                Action18 = component.Action18,
                Action19 = component.Action19,
                Action20 = component.Action20
            };
        }

        /// <summary>
        /// Chooses a parse from the field's data type: Decimal, DateTime and Bool use their own
        /// TryParse, ClassificationReference parses as int and BigReference as long. String and
        /// every other type return the text unchanged. For example, a ClassificationReference field
        /// given "42" yields the int 42, while "x7" stays the string "x7".
        /// </summary>
        private object GetFieldTypeValue(Field field, string value)
        {
            switch (field.TypeInfo.DataType)
            {
                case DataTypeEnum.String:
                    return value;
                case DataTypeEnum.Decimal:
                    decimal decimalOutput;
                    // The object cast gives both branches one type so the conditional compiles,
                    // boxing the parsed value. Decimal parsing uses the current culture.
                    return decimal.TryParse(value, out decimalOutput) ? decimalOutput : (object)value;
                case DataTypeEnum.DateTime:
                    DateTime dateTimeOutput;
                    // This parse uses the current culture, unlike the invariant pattern used for
                    // EffectiveDate.
                    return DateTime.TryParse(value, out dateTimeOutput) ? dateTimeOutput : (object)value;
                case DataTypeEnum.Bool:
                    bool boolOutput;
                    // Only True or False text is accepted, ignoring case and surrounding
                    // whitespace, so "1" or "yes" stay strings.
                    return bool.TryParse(value, out boolOutput) ? boolOutput : (object)value;
                case DataTypeEnum.ClassificationReference:
                    int intOutput;
                    // A number outside the int range fails to parse and stays text.
                    return int.TryParse(value, out intOutput) ? intOutput : (object)value;
                case DataTypeEnum.BigReference:
                    long longOutput;
                    return long.TryParse(value, out longOutput) ? longOutput : (object)value;
                // Unlisted data types receive the raw text.
                default:
                    return value;
            }
        }
        #endregion
    }
}
