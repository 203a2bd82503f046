/*
 * Exposes a component-path service that reads, updates and creates business data addressed by
 * XPath strings, each resolved through a transaction-lookup object chosen by the XPath's
 * functional area. Read walks the request items in order, reuses one transaction while consecutive
 * items are judged compatible, and always cancels the transaction at the end, so reads never
 * commit. Update, CompositeUpdate and Create all go through ProcessUpdateRequest or
 * ProcessCreateRequest, which open a transaction from the first component XPath and then hand it
 * to ProcessCreateUpdate. ProcessCreateUpdate finds the target DTOs and routes each merge, add,
 * update or delete item to a helper that builds payloads and sends them to the transaction.
 * Process errors become text in response.Messages with IsComplete false, while other exceptions
 * are logged and rethrown; the public methods rethrow everything as a FaultException that carries
 * only the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Transactions;
using Xiap.Framework;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.Data;
using Xiap.Framework.DataMapping;
using Xiap.Framework.DataMapping.ComponentPath;
using Xiap.Framework.Extensions;
using Xiap.Framework.Logging;
using Xiap.Framework.Messages;
using Xiap.Framework.ProcessHandling;
using Xiap.Framework.Validation;
using Xiap.UW.BusinessTransaction;
using Xiap.Framework.Entity;
namespace TeldeLix.ComponentPath
{
    public class ComponentPath : IComponentPath
    {
        #region Fields
        /// <summary>
        /// Appended to a functional area to form the registration name of the transaction lookup;
        /// for a functional area "Policy" the resolved name is
        /// "Policy-ComponentPathTransactionLookup".
        /// </summary>
        private const string TRANS_LOOKUP_SUFFIX = "-ComponentPathTransactionLookup";
        /// <summary>
        /// Appended to the functional area to name the tree used when a hierarchy is requested,
        /// e.g. "Policy-Full".
        /// </summary>
        private const string TREE_SUFFIX = "-Full";
        /// <summary>
        /// One logger shared by all static and instance methods, keyed on the declaring type.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
        #region Helper Methods
        /// <summary>
        /// This method is used to remove a component path from the XPath
        /// </summary>
        public static string GetParentComponentXpath(string dataXPath)
        {
            // This first assignment is overwritten below; the result is always the text before the
            // last '/' or further trimmed.
            var xpathToUse = dataXPath;
            bool isComponent = false;
            // A path with no '/' gives -1 here, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException.
            var indexOf = dataXPath.LastIndexOf('/');
            xpathToUse = dataXPath.Substring(0, indexOf);
            var lastElement = dataXPath.Substring(indexOf + 1);

            // A last step with ']' but no '[' means the final '/' sat inside a predicate, so the
            // cut must move further left.
            if (lastElement.Contains(']') && !lastElement.Contains('['))
            {
                isComponent = true;
            }

            // Keeps dropping one trailing step at a time until the text after the cut (taken from
            // the full path) contains '['.
            while (isComponent)
            {
                indexOf = xpathToUse.LastIndexOf('/');
                xpathToUse = xpathToUse.Substring(0, indexOf);
                lastElement = dataXPath.Substring(indexOf + 1);
                if (lastElement.Contains('['))
                {
                    isComponent = false;
                }
            }

            return xpathToUse;
        }

        /// <summary>
        /// Returns the specified child dto from the processed data
        /// </summary>
        public static DtoBase ExtractChildDtoAndVersion(Guid child, List<Payload> newData, string type)
        {
            // Shared across all payloads and the recursive search, so a node reachable from
            // several graphs is searched only once and cycles cannot recurse forever.
            List<Guid> visitedDtos = new List<Guid>();

            foreach (var payload in newData)
            {
                if (!visitedDtos.Contains(payload.DtoGraph.Data.DataId))
                {
                    visitedDtos.Add(payload.DtoGraph.Data.DataId);
                    DtoBase foundDto = RetrieveChildDto(visitedDtos, payload.DtoGraph, child);
                    if (foundDto != null)
                    {
                        return foundDto;
                    }
                }
            }

            // Reached when no returned graph holds the requested DataId; the message is built with
            // the component type that was being added.
            throw new InvalidOperationException(MessageServiceFactory.GetMessageBody("NO_DATA_GENERATED_FOR_TYPE", new object[] { type }));
        }


        #endregion
        #region IComponentPath Members

        /// <summary>
        /// Each request item produces exactly one response item, in the same order as the request.
        /// </summary>
        public ReadResponse Read(ReadRequest request)
        {
            IBusinessTransaction transaction = null;

            try
            {
                ArgumentCheck.ArgumentNullCheck(request, "request");
                ArgumentCheck.ArgumentNullOrEmptyCheck(request.Items, "request.Items");


                // Rejects the whole request before any transaction is opened if any single item
                // has a null or empty XPath.
                if (request.Items.Where(rr => rr.XPath == null || rr.XPath == String.Empty).Count() > 0)
                {
                    throw new InvalidOperationException(MessageServiceFactory.GetMessageBody("COMPONENTPATH_INVALID_REQUEST_ITEMS"));
                }

                ReadResponse response = new ReadResponse();
                response.Items = new List<ReadResponseItem>();

                // Kept between iterations so the next item can decide whether the current
                // transaction can be reused.
                XPath prevXpath = null;
                IComponentPathTransactionLookup lookup = null;

                foreach (ReadRequestItem item in request.Items)
                {
                    ReadResponseItem responseItem = null;

                    XPath xpath = XpathExpression.Parse(item.XPath);

                    bool getNewTransaction = false;
                    // The first item, or any change of functional area, forces a new lookup object
                    // and therefore a new transaction.
                    if (prevXpath == null || prevXpath.FunctionalArea != xpath.FunctionalArea)
                    {
                        getNewTransaction = true;
                        lookup = ObjectFactory.Resolve<IComponentPathTransactionLookup>(xpath.FunctionalArea + TRANS_LOOKUP_SUFFIX);
                    }
                    else
                    {
                        // Same functional area: the lookup itself decides whether the two XPaths
                        // can share the current transaction.
                        getNewTransaction = !lookup.AreXpathsApplicableToSameTransaction(prevXpath, xpath);
                    }

                    if (getNewTransaction)
                    {
                        if (transaction != null)
                        {
                            // Only one transaction is held at a time; the previous one is
                            // cancelled before a new one replaces it.
                            transaction.Cancel();
                            transaction = null;
                        }

                        if (_Logger.IsInfoEnabled)
                            _Logger.Info("Initializing the transaction for Xpath: " + item.XPath);

                        // Opened in UseNewTransaction mode with no parameters, empty virtual
                        // transaction id and empty parent reference.
                        transaction = lookup.LookupTransaction(xpath, LookupMode.UseNewTransaction, null, String.Empty, String.Empty);
                    }

                    // Re-parsed with the item's effective date for the data query; the date-free
                    // parse above is only used for transaction matching.
                    XPath fullXPath = XpathExpression.Parse(item.XPath, item.EffectiveDate);

                    // A flat dictionary cannot carry a hierarchy, so this combination fails; note
                    // it is checked only after a transaction was already obtained.
                    if (item.LoadFlatStructure && item.RetrievalType == RetrievalType.ReturnHierarchy)
                        throw new InvalidOperationException(MessageServiceFactory.GetMessageBody("CANNOT_RETURN_HIERARCHY_OF_FLAT_STRUCT"));

                    responseItem = new ReadResponseItem();
                    if (item.LoadFlatStructure)
                    {
                        // Flat loads fill BusinessDataLookup and leave BusinessData unset; the
                        // other branch does the reverse.
                        responseItem.BusinessDataLookup = BusinessDataAccessor.FindDataAsDictionary(fullXPath, transaction.Component, item.ConstraintType);
                    }
                    else
                    {
                        RetrievalMode retrievalMode = LoadRetrievalMode(item.RetrievalType, fullXPath);

                        responseItem.BusinessData = BusinessDataAccessor.FindData(fullXPath, transaction.Component, item.ConstraintType, retrievalMode);
                    }

                    response.Items.Add(responseItem);

                    prevXpath = xpath;
                }

                return response;
            }
            catch (Exception e)
            {
                if (_Logger.IsErrorEnabled)
                {
                    _Logger.Error(e);
                    _Logger.Error(e.InnerException);
                }

                // Any failure, including the argument checks, reaches the caller as a
                // FaultException holding just the message text.
                throw new FaultException(e.Message);
            }
            finally
            {
                // Runs on success as well, so the last transaction is cancelled and nothing read
                // here is ever committed.
                if (transaction != null)
                    transaction.Cancel();
            }
        }

        /// <summary>
        /// Updates one request against an already open transaction; failures reported by processing
        /// appear as response messages rather than exceptions.
        /// </summary>
        public UpdateResponse Update(ComponentPathRequest request)
        {
            ArgumentCheck.ArgumentNullCheck(request, "request");
            ArgumentCheck.ArgumentNullOrEmptyCheck(request.ComponentData, "request.ComponentData");

            // Transaction parameters are reserved for Create, so a request that supplies them is
            // rejected.
            if (request.TransactionParameters != null)
                throw new InvalidOperationException("Request for ComponentPath Update should not have transaction parameters");

            if (_Logger.IsInfoEnabled)
                _Logger.Info("ComponentPath--> Update request started:");

            // Overwrites whatever mode the caller set; updates always look up an open transaction.
            request.TransactionMode = LookupMode.UseOpenTransaction;

            try
            {
                UpdateResponse response = new UpdateResponse();
                response.Messages = new List<string>();

                // The boolean result is ignored; the caller learns of a failure through
                // response.IsComplete and response.Messages.
                ProcessUpdateRequest(request, null, String.Empty, response, false);

                if (_Logger.IsInfoEnabled)
                    _Logger.Info("ComponentPath--> Update request successful.");

                return response;

            }
            catch (Exception e)
            {
                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Processes a parent request and then its child requests, all inside one ambient
        /// System.Transactions scope.
        /// </summary>
        public ComponentPathResponse CompositeUpdate(CompositeComponentPathRequest request)
        {
            try
            {
                ArgumentCheck.ArgumentNullCheck(request, "request");
                ArgumentCheck.ArgumentNullCheck(request.ParentRequest, "request.ParentRequest");

                if (_Logger.IsInfoEnabled)
                    _Logger.Info("ComponentPath--> Composite Update request started:");
                 
                ComponentPathResponse response = new ComponentPathResponse();
                response.Messages = new List<string>();

                TransactionOptions options = new TransactionOptions();
                // ReadUncommitted lets work inside the scope read rows written but not yet
                // committed by the other requests in the same scope.
                options.IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted;
                using (TransactionScope scope = new TransactionScope( TransactionScopeOption.Required, options))
                {
                    // The scope is completed only when the parent and every child succeed;
                    // otherwise disposing it rolls the ambient transaction back.
                    if (ProcessUpdateRequest(request.ParentRequest, request.ChildRequests, String.Empty, response, request.UseParentTransactionReference))
                        scope.Complete();
                }

                if (_Logger.IsInfoEnabled)
                    _Logger.Info("ComponentPath--> Composite Update request successful");

                return response;

            }
            catch (Exception e)
            {
                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Creates new business data: the parameters are handed to the transaction lookup, which is
        /// expected to create a fresh transaction.
        /// </summary>
        public CreateResponse Create(ComponentPathRequest request, string[] parameters)
        {
            ArgumentCheck.ArgumentNullCheck(request, "request");
            ArgumentCheck.ArgumentNullOrEmptyCheck(request.ComponentData, "request.ComponentData");
            // An empty parameter array is rejected as well as a null one.
            ArgumentCheck.ArgumentNullOrEmptyCheck(parameters, "parameters");

            if(request.TransactionParameters != null)
                throw new InvalidOperationException("Request for ComponentPath Create should not have transaction parameters");

            if (_Logger.IsInfoEnabled)
            {
                StringBuilder sb = new StringBuilder();
                // Each parameter is followed by ", ", so the logged list ends with a trailing
                // separator.
                parameters.ForEach(a => sb.Append(a).Append(", "));
                _Logger.Info(String.Format("ComponentPath--> create request, Parameters are{0}: ", sb.ToString()));
            }

            // The caller-supplied parameters are written into the request, which is why the
            // request itself must arrive without any.
            request.TransactionParameters = parameters;
            request.TransactionMode = LookupMode.CreateNewTransaction;

            try
            {
                CreateResponse response = new CreateResponse();
                response.Messages = new List<string>();

                // Its return value is ignored; on success the new transaction's reference is in
                // response.Reference.
                ProcessCreateRequest(request, response);

                if (_Logger.IsInfoEnabled)
                    _Logger.Info("ComponentPath--> create request successful for reference: " + response.Reference);

                return response;

            }
            catch (Exception e)
            {
                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Adds in two passes: the first payload creates or links the child and lets the
        /// transaction fill in defaults, the second sends the returned child back with the
        /// requested values applied.
        /// </summary>
        private static void ProcessAddData(IBusinessTransaction transaction, DtoBase parentDto, DtoBase childDto, AddData addData)
        {
            Payload payload = CreateAddDtoPayload(parentDto, childDto, addData.NewComponentType, addData);
            // First pass runs with no validation; the returned payloads hold the graph as the
            // transaction produced it.
            List<Payload> newData = ((IEFBusinessTransaction)transaction).ProcessData(new List<Payload>{payload}, null, ValidationLevel.None(), true);
            // Any Error-level result stops the add here, and the ProcessException is turned into
            // response messages higher up.
            if (transaction.Results.MaximumSeverity >= XiapSeverityLevel.Error)
            {
                throw new ProcessException(transaction.Results);
            }

            //Retrieve Newly added dto
            DtoBase newDtoToUpdate = ExtractChildDtoAndVersion(payload.DtoGraph.Data.DataId, newData, addData.NewComponentType);

            //attached updated Dto
            Payload updatePayload = CreateUpdatePayload(parentDto, newDtoToUpdate, addData);
            ((IEFBusinessTransaction)transaction).ProcessData(new List<Payload> { updatePayload });
        }   

        /// <summary>
        /// Overload for adding a brand-new child; passing a null existing DTO makes
        /// CreateAddDtoPayload build one.
        /// </summary>
        private static void ProcessAddData(IBusinessTransaction transaction, DtoBase parentDto, AddData addData)
        {
            ProcessAddData(transaction, parentDto, null, addData);
        }

        /// <summary>
        /// Builds a payload that reattaches a copy of the added child to its parent, marked
        /// Changed, with the requested values set.
        /// </summary>
        private static Payload CreateUpdatePayload(DtoBase parentDto, DtoBase newData, AddData addData)
        {
            // A detached copy is used so the graph returned by the transaction is not modified
            // directly; the copy carries no child relations.
            DtoBase clonedNode = CopyDtoNode(newData);
            clonedNode.Data.BusinessDataState = BusinessDataState.Changed;

            // Because CopyDtoNode drops relations, the single version DTO, if any, is copied and
            // reattached separately.
            DtoBase childNodeVersion = ExtractVersionDto(newData);
            if (childNodeVersion != null)
            {
                DtoBase clonedVersionNode = CopyDtoNode(childNodeVersion);
                clonedVersionNode.Data.BusinessDataState = BusinessDataState.Changed;

                AttachDtoVersion(clonedNode, clonedVersionNode);
            }

            if (addData.Data != null)
                UpdateData(clonedNode, addData.Data, true);

            // The relationship name is resolved from the parent's component type to the new
            // component type, so the payload lands under the same relation used in the add.
            NodeTypeRelationship ntr =
                ComponentRelationships.ResolveRelationship(PropertyAccessorCache.LoadPropertyConverter(DataHelper.PropertyTypeName(parentDto.Data)).BusinessComponentType,
                    addData.NewComponentType);

            return new Payload(parentDto.Data.DataId, clonedNode, ntr.Relationship);
        }

        /// <summary>
        /// Places the version DTO on the parent through the relationship that the component type
        /// declares for versions.
        /// </summary>
        private static void AttachDtoVersion(DtoBase parent, DtoBase version)
        {
            MappingPropertyAccessor accessor = (MappingPropertyAccessor)PropertyAccessorCache.LoadPropertyConverter(DataHelper.PropertyTypeName(parent.Data));

            string versionRelationship = ComponentRelationships.ResolveVersionRelationship(accessor.BusinessComponentType).Relationship;

            accessor.SetProperty(parent, versionRelationship, version);
        }

        /// <summary>
        /// Creates a new DTO of the same mapped type holding a copy of the node's data; child
        /// relations are not copied.
        /// </summary>
        private static DtoBase CopyDtoNode(DtoBase node)
        {
            MappingPropertyAccessor accessor = (MappingPropertyAccessor)PropertyAccessorCache.LoadPropertyConverter(DataHelper.PropertyTypeName(node.Data));

            DtoBase newDto = accessor.CreateNewDto();

            BusinessData newData = accessor.CreateNewBusinessDataObject();

            newDto.Data = newData;
            newDto.IsFull = node.IsFull;

            newData.UpdateData(node.Data);

            // These three are set after UpdateData so the copy keeps the original identity,
            // definition and editability whatever UpdateData copies.
            newData.DefinitionKey = node.Data.DefinitionKey;
            newData.DataId = node.Data.DataId;
            newData.IsEditable = node.Data.IsEditable;

            return newDto;
        }

        /// <summary>
        /// Depth-first search of a DTO graph for the node whose DataId matches, following every
        /// property the mapping accessor lists.
        /// </summary>
        private static DtoBase RetrieveChildDto(List<Guid> visitedDtos, DtoBase dtoGraph, Guid child)
        {
            // The root is compared first, so a match at the top returns without inspecting any
            // relations.
            if (dtoGraph.Data.DataId == child)
                return dtoGraph;
            else
            {
                MappingPropertyAccessor accessor = (MappingPropertyAccessor)PropertyAccessorCache.LoadPropertyConverter(DataHelper.PropertyTypeName(dtoGraph.Data));

                foreach (string propertyName in accessor.GetPropertyNames())
                {
                    IEnumerable<DtoBase> children = accessor.GetProperty(dtoGraph, propertyName);
                    // A relation with no value is skipped rather than treated as an empty
                    // collection.
                    if(children != null)
                    foreach (DtoBase childDto in children)
                    {
                        // Nodes already seen, in this graph or an earlier payload, are not
                        // searched again.
                        if (!visitedDtos.Contains(childDto.Data.DataId))
                        {
                            visitedDtos.Add(childDto.Data.DataId);
                            DtoBase foundDto = RetrieveChildDto(visitedDtos, childDto, child);
                            if (foundDto != null)
                                return foundDto;
                        }
                    }
                }
                // Null tells the caller to try the next sibling or payload.
                return null;
            }
        }

        /// <summary>
        /// Sets the values on the DTO itself, then sends it with an empty parent id and no
        /// relationship, so the transaction applies it in place.
        /// </summary>
        private static void ProcessUpdateData(IBusinessTransaction transaction, DtoBase dto, UpdateData updateData)
        {
            // Validation is on, so an unknown key throws before anything is sent.
            UpdateData(dto, updateData.Data, true);
            Payload updatePayload = new Payload(Guid.Empty, dto, null);
            ((IEFBusinessTransaction)transaction).ProcessData(new List<Payload> { updatePayload });
        }

        /// <summary>
        /// The DeleteData argument is not used; only the DTO found by the XPath decides what is
        /// deleted.
        /// </summary>
        private static void ProcessDeleteData(IBusinessTransaction transaction, DtoBase dto, DeleteData deleteData)
        {
            Payload payload = BuildPayloadForDelete(dto);
            ((IEFBusinessTransaction)transaction).ProcessData(new List<Payload> {payload});
        }

        /// <summary>
        /// Writes each dictionary entry either to the component or to its single version, then
        /// optionally fails on keys that could not be written.
        /// </summary>
        private static void UpdateData(DtoBase dto, Dictionary<string, object> data, bool validateProperties)
        {
            BusinessData businessData = dto.Data;
            PrimitivePropertyAccessor accessor =
                PropertyAccessorCache.LoadPrimitivePropertyAccessor(businessData.GetType().Name);

            // Null when the component is not versionable or has no version attached; version keys
            // then cannot be applied.
            DtoBase dtoVersion = ExtractVersionDto(dto);
            PrimitivePropertyAccessor versionAccessor = dtoVersion != null ?
                PropertyAccessorCache.LoadPrimitivePropertyAccessor(dtoVersion.Data.GetType().Name)
                : null;

            // Working list of keys still unapplied; each key that is written is removed from it.
            List<string> propertyNames = data.Keys.ToList();

            foreach (KeyValuePair<String, object> property in data)
            {
                string key = property.Key;

                bool isVersionProperty = BusinessDataAccessor.IsVersionProperty(key);
                // Version keys are stripped of their version marker before being set on the
                // version's data, which is then marked Changed.
                if (isVersionProperty && versionAccessor != null)
                {
                    string actualPropertyName = BusinessDataAccessor.ExtractVersionPropertyName(key);
                    versionAccessor.SetProperty(dtoVersion.Data, actualPropertyName, property.Value);
                    dtoVersion.Data.BusinessDataState = BusinessDataState.Changed;
                    propertyNames.Remove(key);
                }
                else if (!isVersionProperty)
                {
                    accessor.SetProperty(businessData, key, property.Value);
                    businessData.BusinessDataState = BusinessDataState.Changed;
                    propertyNames.Remove(key);
                }
            }

            // Example: keys {"Name", versionKey} on a component with no version leave one key, so
            // with validation on this throws and lists that key; with validation off it is
            // silently ignored.
            if (propertyNames.Count > 0 & validateProperties)
            {
                StringBuilder sb = new StringBuilder();
                propertyNames.ForEach(a => sb.Append(a).Append(", "));
                throw new ArgumentException(MessageServiceFactory.GetMessageBody("UNABLE_TO_UPDATE_PROPERTIES", new object[] { sb.ToString() }));
            }
        }

        /// <summary>
        /// Returns the one version DTO of a component, null when there is none or the type has no
        /// versions.
        /// </summary>
        private static DtoBase ExtractVersionDto(DtoBase dto)
        {
            MappingPropertyAccessor accessor =
                (MappingPropertyAccessor)PropertyAccessorCache.LoadPropertyConverter(DataHelper.PropertyTypeName(dto.Data));

            if (!accessor.IsVersionableComponent())
                return null;

            string versionPropertyName = ComponentRelationships.ResolveVersionRelationship(accessor.BusinessComponentType).Relationship;
            IEnumerable<DtoBase> versions = accessor.GetProperty(dto, versionPropertyName);

            // Zero versions gives null; more than one is an error because callers expect at most
            // one version per DTO.
            if (versions == null || versions.Count() == 0)
                return null;
            else if (versions.Count() > 1)
                throw new InvalidOperationException(MessageServiceFactory.GetMessageBody("CAN_ONLY_HAVE_ONE_VERSION_IN_DTO", new object[] { dto.GetType().Name }));

            return versions.First();
        }

        /// <summary>
        /// Builds the first-pass add payload under the parent's relationship for the requested
        /// component type, either as a new child or as a link to an existing one.
        /// </summary>
        private static Payload CreateAddDtoPayload(DtoBase parentDto, DtoBase existingChildDto, string componentTypeToAdd, AddData addData)
        {
            MappingPropertyAccessor accessor =
                (MappingPropertyAccessor)PropertyAccessorCache.LoadPropertyConverter(DataHelper.PropertyTypeName(parentDto.Data));

            NodeTypeRelationship ntr =
                ComponentRelationships.ResolveRelationship(accessor.BusinessComponentType, componentTypeToAdd);

            DtoBase dtoToAdd = existingChildDto;
            // No existing DTO: creates one of the type declared on the parent's relationship
            // property.
            if (dtoToAdd == null)
            {
                MappingPropertyAccessor subDtoAccessor =
                    (MappingPropertyAccessor)
                    PropertyAccessorCache.LoadPropertyConverter(
                    accessor.GetBusinessComponentPropertyDescription(ntr.Relationship).Type.Name);

                dtoToAdd = subDtoAccessor.CreateNewDto();
                dtoToAdd.Data = subDtoAccessor.CreateNewBusinessDataObject(BusinessDataVariant.Original);

                // Values are set without validation here; unknown keys are caught later when the
                // second pass applies them again with validation.
                UpdateData(dtoToAdd, addData.Data, false);

                dtoToAdd.Data.BusinessDataState = BusinessDataState.New;
                // Marked New and full so the transaction inserts a complete record.
                dtoToAdd.IsFull = true;
            }
            else
            {
                // An existing DTO is marked Unchanged, so only the link is added and its own data
                // is left as it is.
                dtoToAdd.Data.BusinessDataState = BusinessDataState.Unchanged;
            }

            return new Payload(parentDto.Data.DataId, dtoToAdd, ntr.Relationship);
        }

        /// <summary>
        /// Marks the DTO Deleted and full; like updates, it is sent with an empty parent id and no
        /// relationship.
        /// </summary>
        private static Payload BuildPayloadForDelete(DtoBase dto)
        {
            dto.Data.BusinessDataState = BusinessDataState.Deleted;
            dto.IsFull = true;
            return new Payload(Guid.Empty, dto, null);
        }

        /// <summary>
        /// Runs one request in its own transaction, completes it, then runs each child request
        /// recursively; true only if the request and all children succeed.
        /// </summary>
        private static bool ProcessUpdateRequest(ComponentPathRequest request, ComponentPathRequest[] childTransactionRequests, string virtualTransactionId, ComponentPathResponse response, bool useParentReference = false, string parentReference = null)
        {
            if (_Logger.IsInfoEnabled)
                _Logger.Info("ComponentPath--> Processing request");

            IBusinessTransaction transaction = null;

            try
            {
                // Child calls receive the parent reference here, so the lookup can tie the child
                // transaction to the parent.
                transaction = CreateTransactionForRequest(request, virtualTransactionId, parentReference);

                ProcessCreateUpdate(transaction, request);
                // The parent is completed before any child runs, so the children see a completed
                // parent transaction.
                transaction.Complete();

                //Process any child transactions
                if (childTransactionRequests != null)
                {
                    // Children get the parent's reference only when requested; otherwise they get
                    // null.
                    parentReference = useParentReference ? transaction.Reference : null;
                    
                    foreach (ComponentPathRequest childRequest in childTransactionRequests)
                    {
                        // Children are run without grandchildren and with an empty virtual
                        // transaction id; the first failing child stops the loop.
                        if (!ProcessUpdateRequest(childRequest, null, String.Empty, response, useParentReference, parentReference))
                        {
                            response.IsComplete = false;

                            if(transaction != null)
                                transaction.Cancel();

                            return false;
                        }
                    }
                }

                response.IsComplete = true;
                // Children set Reference as they finish, but the parent writes last, so a
                // successful call leaves the top-level reference.
                response.Reference = transaction.Reference;

                if (_Logger.IsInfoEnabled)
                    _Logger.Info("ComponentPath--> Request processed successfully");

                return true;
            }
            catch (ProcessException exp)
            {
                if (_Logger.IsInfoEnabled)
                    _Logger.Info("ComponentPath--> Request failed with process exceptions");

                _Logger.Error(exp);
                _Logger.Error(exp.InnerException);

                // Each result becomes "title\r\nmessage" and is appended, so messages from several
                // failed requests accumulate in one response.
                response.Messages.AddRange(exp.Errors.Results
                    .Select(a => String.Format("{0}\r\n{1}", a.MessageTitle, a.Message))
                    .ToList());

                if (transaction != null)
                    transaction.Cancel();

                return false;
            }
            catch (Exception e)
            {
                if (transaction != null)
                    transaction.Cancel();

                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                // Non-process errors cancel the transaction and propagate, reaching the public
                // method's FaultException wrapper.
                throw e;
            }
        }
        
        /// <summary>
        /// Opens a new transaction, applies the request, completes it and records its reference;
        /// process errors are reported the same way as in ProcessUpdateRequest.
        /// </summary>
        private static bool ProcessCreateRequest(ComponentPathRequest request, ComponentPathResponse response)
        {
            List<ComponentPathRequest> childTransactionRequests = null;

            IBusinessTransaction transaction = null;

            if (_Logger.IsInfoEnabled)
                _Logger.Info("ComponentPath--> Processing request");

            try
            {
                transaction = CreateTransactionForRequest(request, String.Empty);

                ProcessCreateUpdate(transaction, request);

                //create business data for new transaction
                if (childTransactionRequests != null)
                {
                    foreach (ComponentPathRequest childRequest in childTransactionRequests)
                    {
                        if (!ProcessUpdateRequest(childRequest, null, transaction.Context.TransactionId, response))
                        {
                            response.IsComplete = false;

                            if (transaction != null)
                                transaction.Cancel();

                            return false;
                        }
                    }
                }

                // Completion happens only after every component item was applied without an
                // exception.
                transaction.Complete();
                response.IsComplete = true;
                response.Reference = transaction.Reference;
                return true;
            }
            catch (ProcessException exp)
            {
                _Logger.Error(exp);
                _Logger.Error(exp.InnerException);

                response.Messages.AddRange(exp.Errors.Results
                    .Select(a => String.Format("{0}\r\n{1}", a.MessageTitle, a.Message))
                    .ToList());

                if (transaction != null)
                    transaction.Cancel();

                return false;
            }
            catch (Exception e)
            {
                if (transaction != null)
                    transaction.Cancel();

                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw e;
            }
        }

        /// <summary>
        /// Looks up the transaction for the request's first component xpath.
        /// </summary>
        private static IBusinessTransaction CreateTransactionForRequest(ComponentPathRequest request, string virtualTransactionId, string parentReference = null)
        {
            // Only the first component item's XPath picks the functional area and the transaction;
            // later items run in that same transaction.
            XPath xpath = XpathExpression.Parse(request.ComponentData[0].XPath);

            IComponentPathTransactionLookup lookup = ObjectFactory.Resolve<IComponentPathTransactionLookup>(xpath.FunctionalArea + TRANS_LOOKUP_SUFFIX);

            // Mode and parameters come from the request as set by Update or Create.
            return lookup.LookupTransaction(xpath, request.TransactionMode, request.TransactionParameters, virtualTransactionId, parentReference);
        }

        private static List<DtoBase> GetComponentDtos(IBusinessTransaction transaction, string xpath, ConstraintType? constraintType)
        {
            var parsedXPath = XpathExpression.Parse(xpath);
            // When no constraint is given, PreferUpdatedIfExists is used.
            var ctType = constraintType.HasValue ? constraintType.Value : ConstraintType.PreferUpdatedIfExists;
            return BusinessDataAccessor.FindData(parsedXPath, transaction.Component, ctType, RetrievalMode.SingleNode(), false);
        }

        /// <summary>
        /// Checks the request data and update the transaction accordingly.
        /// </summary>
        /// <param name="request">The tx level request</param>
        /// <param name="transaction">The tx to update</param>
        private static void ProcessCreateUpdate(IBusinessTransaction transaction, ComponentPathRequest request)
        {

            // Attached values are set before any data item is processed, so they are in place for
            // every payload.
            if (request.TransactionValues != null)
            {
                transaction.Context.SetAttachedValues(request.TransactionValues);
            }

            foreach (ComponentData data in request.ComponentData)
            {
                // For add, update and delete the XPath names the nodes acted on; for merge it is
                // cut back to the parent component.
                string parentComponentXPath = data.XPath;
                int componentStartIndex = 0;
                if (data is MergeData)
                {
                    parentComponentXPath = GetParentComponentXpath(data.XPath);
                    // The parent path's length is the index of the '/' that starts the child step
                    // in the full XPath; GetComponentType relies on this.
                    componentStartIndex = parentComponentXPath.Length;
                }

                List<DtoBase> dtos = GetComponentDtos(transaction, parentComponentXPath, data.ConstraintType);

                // Each matching node gets the same operation, so an XPath matching several nodes
                // adds, updates or deletes on all of them.
                foreach (DtoBase parentDto in dtos)
                {
                    //identify type of the data
                    if (data is MergeData)
                    {
                        //is xpath not exists, add data else update
                        MergeData mergeData = (MergeData)data;
                        // The full merge XPath decides between update and add; if a matching node
                        // exists it is updated, otherwise a child is added.
                        DtoBase existingDto = GetComponentDtos(transaction, mergeData.XPath, mergeData.ConstraintType).FirstOrDefault();
                        if (existingDto != null)
                        {
                            ProcessUpdateData(transaction, existingDto, mergeData);
                        }
                        else
                        {
                            // The root step name is the text between the leading '/' and the next
                            // '/', e.g. "Policy" for "/Policy/Section[1]/Detail"; a path with a
                            // single step makes this Substring throw.
                            var rootStepEnd = data.XPath.IndexOf('/', 1);
                            var parentType = data.XPath.Substring(1, rootStepEnd - 1);
                            string childComponentType = GetComponentType(data.XPath, componentStartIndex);
                            var compPathConfig = ComponentPathConfig.Instance.LoadMappingDefinitions(parentType);
                            // The child step may be an alias or the real type name; an alias maps
                            // to its To value, and a name matching no alias or To makes First
                            // throw InvalidOperationException.
                            if (compPathConfig.Any(x => x.Alias == childComponentType))
                                childComponentType = compPathConfig.First(x => x.Alias == childComponentType).To;
                            else
                                childComponentType = compPathConfig.First(x => x.To == childComponentType).To;
                            // The merge values are sent as an add under the parent path, with the
                            // resolved type.
                            AddData addData = new AddData();
                            addData.Data = mergeData.Data;
                            addData.XPath = parentComponentXPath;
                            addData.NewComponentType = childComponentType;
                            ProcessAddData(transaction, parentDto, addData);
                        }
                    }
                    else if (data is AddData)
                    {
                        AddData addData = (AddData)data;
                        // An empty ExistingComponentXPath means create a new child; otherwise the
                        // first DTO that path finds is linked instead.
                        if (String.IsNullOrEmpty(addData.ExistingComponentXPath))
                        {
                            //Add data
                            ProcessAddData(transaction, parentDto, addData);
                        }
                        else
                        {
                            //retrieve the existing dto to be linked 
                            List<DtoBase> foundDtos = GetComponentDtos(transaction, addData.ExistingComponentXPath, addData.ConstraintType);
                            // If the existing path finds nothing, the item is skipped with no
                            // error.
                            if (foundDtos != null && foundDtos.Count > 0)
                            {
                                ProcessAddData(transaction, parentDto, foundDtos.First(), addData);
                            }
                        }
                    }
                    else if (data is UpdateData)
                    {
                        //Update data
                        ProcessUpdateData(transaction, parentDto, (UpdateData)data);
                    }
                    else if (data is DeleteData)
                    {
                        ProcessDeleteData(transaction, parentDto, (DeleteData)data);
                    }
                    else
                    {
                        // Any ComponentData subclass other than these four is rejected with its
                        // XPath in the message.
                        throw new FaultException(MessageServiceFactory.GetMessageBody("INVALID_PROCESSING_TYPE", new object[] { data.XPath }));
                    }
                }
            }
        }

        

        /// <summary>
        /// Extracts the name of the step that starts at the '/' at componentStartIndex, without any
        /// predicate.
        /// </summary>
        private static string GetComponentType(string xpath, int componentStartIndex)
        {
            string childComponentType;
            // Example "/Policy/Section[1]/Detail[Code='A']" with start 18: the '[' is at 25, so
            // Substring(19, 25 - 19) gives "Detail"; with no predicate, Substring(19, length - 19)
            // gives the rest.
            var predicateStart = xpath.IndexOf('[', componentStartIndex);
            if (predicateStart != -1)
                childComponentType = xpath.Substring(componentStartIndex + 1, predicateStart - ++componentStartIndex);
            else
                childComponentType = xpath.Substring(++componentStartIndex, xpath.Length - componentStartIndex);
            return childComponentType;
        }

        /// <summary>
        /// Maps the request's retrieval type onto the accessor's retrieval mode; any other value
        /// throws.
        /// </summary>
        private static RetrievalMode LoadRetrievalMode(RetrievalType type, XPath xpath)
        {
            switch (type)
            {
                case RetrievalType.SingleNode:
                    return RetrievalMode.SingleNode();

                case RetrievalType.ReturnHierarchy:
                    // The hierarchy tree name is the functional area plus the "-Full" suffix.
                    return RetrievalMode.NodeAndChildren(xpath.FunctionalArea + TREE_SUFFIX);

                default:
                    throw new InvalidOperationException(MessageServiceFactory.GetMessageBody("UNSUPPORTED_RETIEVAL_TYPE", new object[] { type }));
            }
        }

        #endregion
    }
}
