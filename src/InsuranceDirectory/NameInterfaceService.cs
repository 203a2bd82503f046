/*
 * Creates and amends directory name records, with their addresses, usages, financial accounts and
 * company or person detail, from incoming NameData, using external references as the matching key.
 * Both public methods first require an external reference on the name and on every child item.
 * They then open a business transaction, pass it through the private Process helpers, which match
 * incoming children against the transaction's name and either edit or add them, and finish with
 * Complete. Amending also removes stored children whose references are absent from the request
 * before completing. The ignoreNull flag is passed down to the UpdateData calls and field
 * comparisons, and input problems surface as FaultException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Xiap.Framework;
using Xiap.InsuranceDirectory.BusinessTransaction;
using Xiap.InsuranceDirectory.BusinessComponent;
using Xiap.InsuranceDirectory.Data.DataContract;
using static Xiap.Metadata.Data.Enums.StaticValues;


namespace TeldeLix.InsuranceDirectory
{
  /// <summary>
  /// Holds no fields; each call resolves its own query service and builds its own transaction, so
  /// nothing is shared between calls.
  /// </summary>
  public class NameInterfaceService : INameInterfaceService
  {
    /// <summary>
    /// Adds a name only when its external reference is not yet stored. Complete runs last, so a
    /// fault thrown by any earlier step leaves the transaction uncompleted.
    /// </summary>
    public void CreateName(Xiap.InsuranceDirectory.Data.DataContract.NameData nameData, NameType nameType, bool ignoreNull)
    {
      
      // A blank reference on the name or on any address, usage or financial account rejects the
      // request before any lookup is made.
      if (CheckExternalReference(nameData))
      {
        
        // A non-null result means the reference is already taken, which leads to the fault below.
        Name name = Xiap.Framework.ObjectFactory.Resolve<IInsuranceDirectoryQuery>().GetExternalReference(nameData.ExternalReference);

        if (name == null)
        {
          // The factory starts a new name of the requested type, whose own fields are then copied
          // from the data under the ignoreNull rule.
          IInsuranceDirectoryBusinessTransaction transaction = InsuranceDirectoryBusinessTransactionFactory.CreateName(nameType, false);
          transaction.Name.UpdateData(nameData,ignoreNull);

          // With isUpdate left false, any incoming child that matches an existing child on the new
          // name faults as a duplicate. For example, two addresses both referenced R: the first is
          // added, and the second then finds one match and throws.
          ProcessNameToAddress(nameData, transaction, ignoreNull);
          ProcessNameUsage(nameData, transaction, ignoreNull);
          ProcessNameFinancialAccount(nameData, transaction, ignoreNull);
          // The caller's nameType picks company or person detail; any other type leaves detail
          // untouched.
          ProcessNameType(nameData, nameType, transaction, ignoreNull);
          transaction.Complete();
        }
        else
        {
          throw new FaultException("Externalreference Already Exists");
        }

      }
      else
      {
        throw new FaultException("Externalreference missing in one of the components");
      }

    }
    //end CreateName

    public void UpdateName(Xiap.InsuranceDirectory.Data.DataContract.NameData nameData, bool ignoreNull)
    {
      // Amends a stored name located by its reference, after the same reference check used on
      // creation.
      if (CheckExternalReference(nameData))
      {
        Name name = Xiap.Framework.ObjectFactory.Resolve<IInsuranceDirectoryQuery>().GetName(nameData.ExternalReference);


        // Only a found name carrying a reference and a positive id is amended; otherwise the
        // request faults as not found.
        if (name.ExternalReference != null && name.NameID > 0)
        {
          // Amending reopens the stored name by id, and the cast exposes DeleteComponent, which
          // the delete steps below need.
          IInsuranceDirectoryBusinessTransaction transaction = InsuranceDirectoryBusinessTransactionFactory.AmendName(name.NameID, false);
          AbstractIDBusinessTransaction idTransaction = (AbstractIDBusinessTransaction)transaction;

          // The stored NameType decides between company and person detail, so the type cannot be
          // changed through this call.
          ProcessNameType(nameData, (Xiap.Metadata.Data.Enums.StaticValues.NameType)name.NameType.Value,transaction,ignoreNull,true);
          // With isUpdate true, a child with exactly one stored match is edited in place, and a
          // child with no match is added.
          ProcessNameToAddress(nameData, transaction,ignoreNull,true);
          ProcessNameUsage(nameData, transaction, ignoreNull, true);
          ProcessNameFinancialAccount(nameData, transaction, ignoreNull, true);

          //delete not passed nameusages, namefinancialaccounts, nametoaddresses
          DeleteNameUsages(nameData, transaction, idTransaction);
          // Financial accounts and address links are all removed when the request carries none of
          // them, whereas usages must be present or the delete step throws.
          DeleteNameFinancialAccounts(nameData, transaction, idTransaction);
          DeleteNameToAddress(nameData, transaction, idTransaction);
     
          // Complete runs only after every edit and deletion has been applied, so they are
          // committed together.
          transaction.Complete();
        }
        else
        {
          throw new FaultException("Externalreference not Found");

        }

      }
      else
      {
        throw new FaultException("Externalreference missing in one of the components");
      }
    }


    #region Private methods

    /// <summary>
    /// Returns true only when the name's reference is non-empty and no item in any present child
    /// list has a null or empty reference. Null or empty child lists pass; a usage list holding
    /// references U1 and an empty string fails.
    /// </summary>
    private bool CheckExternalReference(NameData nameData)
    {
      if (!string.IsNullOrEmpty(nameData.ExternalReference))
      {
        if (nameData.NameUsages != null && nameData.NameUsages.Count > 0)
        {
          if (nameData.NameUsages.Where(nameUsageData => string.IsNullOrEmpty(nameUsageData.ExternalReference)).Select(nameUsageData => nameUsageData.ExternalReference).ToList().Count() >= 1)
          {
            return false;
          }
        }
        if (nameData.AddressData != null && nameData.AddressData.Count > 0)
        {
          if (nameData.AddressData.Where(addressData => string.IsNullOrEmpty(addressData.ExternalReference)).ToList().Count() >= 1)
          {
            return false;
          }
        }
        if (nameData.NameFinancialAccounts != null && nameData.NameFinancialAccounts.Count > 0)
        {
          if (nameData.NameFinancialAccounts.Where(nameFinancialAccountData => string.IsNullOrEmpty(nameFinancialAccountData.ExternalReference)).ToList().Count() >= 1)
          {
            return false;
          }
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Matches each incoming address against the name's current links by external reference.
    /// Returns true whenever no fault is thrown.
    /// </summary>
    private bool ProcessNameToAddress(NameData nameData, IInsuranceDirectoryBusinessTransaction transaction, bool ignoreNull, bool isUpdate = false)
    {
      NameToAddress nameToAddress;

      if (nameData.AddressData != null && nameData.AddressData.Count > 0)
      {
        foreach (Xiap.InsuranceDirectory.Data.DataContract.AddressData addressData in nameData.AddressData)
        {
          // An update with exactly one match edits that match. No match adds a new link. Any other
          // match faults as a duplicate.
          List<Xiap.InsuranceDirectory.BusinessComponent.NameToAddress> lstNameToAddress = transaction.Name.NameToAddresses.Where(n => n.ExternalReference == addressData.ExternalReference).ToList();

          // On creation even a single match falls through to the duplicate branch, because only
          // updates may edit an existing link.
          if (isUpdate == true && lstNameToAddress.Count == 1)
          {
            nameToAddress = lstNameToAddress.First();

            UpdateNameToAddress(nameToAddress, addressData, ignoreNull, isUpdate);
          }
          else if (lstNameToAddress.Count < 1)
          {
            // A new link receives a fresh Address filled from the data. The shared link step then
            // sets dates, usage type, main flag and reference.
            nameToAddress = transaction.Name.AddNewNameToAddress();
            Address tempAddress = new Address();
            tempAddress.UpdateData(addressData, ignoreNull);
            nameToAddress.Address = tempAddress;

            UpdateNameToAddress(nameToAddress, addressData, ignoreNull, isUpdate);
          }
          else
          {
            throw new FaultException(string.Format("Duplicate ExternalReferences found for Address for Externalreference {0}", addressData.ExternalReference));
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Applies the same reference matching to name usages; it returns true unless a duplicate
    /// faults.
    /// </summary>
    private bool ProcessNameUsage(NameData nameData, IInsuranceDirectoryBusinessTransaction transaction, bool ignoreNull, bool isUpdate = false)
    {
      NameUsage nameUsage;

      if (nameData.NameUsages != null && nameData.NameUsages.Count > 0)
      {
        foreach (Xiap.InsuranceDirectory.Data.DataContract.NameUsageData nameUsageData in nameData.NameUsages)
        {
          List<Xiap.InsuranceDirectory.BusinessComponent.NameUsage> lstNameUsage = transaction.Name.NameUsages.Where(n => n.ExternalReference == nameUsageData.ExternalReference).ToList();

          if (lstNameUsage.Count == 1 & isUpdate == true)
          {
            nameUsage = transaction.Name.NameUsages.Where(n => n.ExternalReference == nameUsageData.ExternalReference).First<NameUsage>();
            // Only a saved usage with a positive id passes that id into the incoming data.
            // UpdateData is then called without the ignoreNull argument.
            if (nameUsage.NameUsageID > 0)
            {
              nameUsageData.NameUsageID = nameUsage.NameUsageID;
            }
            nameUsage.UpdateData(nameUsageData);
          }
          else if (lstNameUsage.Count < 1)
          { //if no nameUsage found with that externalreferene then add new one
            // The new usage takes its type code from the data. Missing start and end dates are
            // then set to StartOfTime and EndOfTime, giving an open-ended validity.
            nameUsage = transaction.Name.AddNewNameUsage(nameUsageData.NameUsageTypeCode);
            nameUsage.UpdateData(nameUsageData);
            if (nameUsage.StartDate.HasValue == false)
            {
              nameUsage.StartDate = Xiap.Framework.XiapConstants.StartOfTime;
            }

            if (nameUsage.EndDate.HasValue == false)
            {
              nameUsage.EndDate = Xiap.Framework.XiapConstants.EndOfTime;
            }
          }
          else
          {
            throw new FaultException(string.Format("Duplicate ExternalReferences found for NameUsage for ExternalRefernce {0}", nameUsageData.ExternalReference));
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Applies the same reference matching to financial accounts. On update, the stored id is
    /// copied into the data whatever its value.
    /// </summary>
    private bool ProcessNameFinancialAccount(NameData nameData, IInsuranceDirectoryBusinessTransaction transaction, bool ignoreNull, bool isUpdate = false)
    {
      if (nameData.NameFinancialAccounts != null && nameData.NameFinancialAccounts.Count > 0)
      {
        foreach (Xiap.InsuranceDirectory.Data.DataContract.NameFinancialAccountData nameFinancialAccountData in nameData.NameFinancialAccounts)
        {
          NameFinancialAccount nameFinancialAccount;

          List<Xiap.InsuranceDirectory.BusinessComponent.NameFinancialAccount> lstNameFinancialAccount = transaction.Name.NameFinancialAccounts.Where(n => n.ExternalReference == nameFinancialAccountData.ExternalReference).ToList();

          if (isUpdate == true && lstNameFinancialAccount.Count == 1)
          {
            nameFinancialAccount = lstNameFinancialAccount.First();
            nameFinancialAccountData.NameFinancialAccountID = nameFinancialAccount.NameFinancialAccountID;
            nameFinancialAccount.UpdateData(nameFinancialAccountData, ignoreNull);
          }
          else if (lstNameFinancialAccount.Count < 1)
          {
            nameFinancialAccount = transaction.Name.AddNewNameFinancialAccount(nameFinancialAccountData.NameFinancialAccountTypeCode);
            nameFinancialAccount.UpdateData(nameFinancialAccountData, ignoreNull);
            // The date defaults test the incoming data rather than the account, so a null date in
            // the data always yields the StartOfTime or EndOfTime bound.
            if (nameFinancialAccountData.StartDate.HasValue == false)
            {
              nameFinancialAccount.StartDate = Xiap.Framework.XiapConstants.StartOfTime;
            }

            if (nameFinancialAccountData.EndDate.HasValue == false)
            {
              nameFinancialAccount.EndDate = Xiap.Framework.XiapConstants.EndOfTime;
            }
          }
          else
          {
            throw new FaultException(string.Format("Duplicate ExternalReferences found for NameFinancialAccount for ExternalReferences {0}", nameFinancialAccountData.ExternalReference));
          }
        }

      }
      return true;
    }

    /// <summary>
    /// Works on the detail version flagged as latest and faults when none exists. On update, the
    /// stored version id is copied into the data, and the default dates are applied only on
    /// creation.
    /// </summary>
    private bool ProcessNameType(NameData nameData, NameType nameType, IInsuranceDirectoryBusinessTransaction transaction, bool ignoreNull, bool isUpdate = false)
    {

      if (nameType == NameType.Company)
      {
        Xiap.InsuranceDirectory.BusinessComponent.CompanyDetailVersion companyDetailVersion = (from c in transaction.Name.CompanyDetailVersion
                                                                                               where c.IsLatestVersion == true
                                                                                               select c).FirstOrDefault<Xiap.InsuranceDirectory.BusinessComponent.CompanyDetailVersion>();

        if (companyDetailVersion != null)
        {
          if (isUpdate)
          {

            // Setting the stored version id on the incoming detail data lets UpdateData apply the
            // data to the same version it was read from.
            nameData.CompanyDetailData.CompanyDetailVersionID = companyDetailVersion.CompanyDetailVersionID;
          }
          companyDetailVersion.UpdateData(nameData.CompanyDetailData, ignoreNull);

          //set default start date
          if (isUpdate == false)
          {
            // On update, an absent date in the data is left to UpdateData and its ignoreNull
            // handling instead of being defaulted here.
            if (!nameData.CompanyDetailData.VersionStartDate.HasValue)
            {
              companyDetailVersion.VersionStartDate = Xiap.Framework.XiapConstants.StartOfTime;
            }
          }
          //set default end date
          if (isUpdate == false)
          {
            if (!nameData.CompanyDetailData.VersionEndDate.HasValue)
            {
              companyDetailVersion.VersionEndDate = Xiap.Framework.XiapConstants.EndOfTime;
            }
          }
        }
        else
        {
          throw new FaultException("Company Version not Found ");
        }
      }
      else if (nameType == NameType.Person)
      {
        Xiap.InsuranceDirectory.BusinessComponent.PersonDetailVersion personDetailVersion = (from c in transaction.Name.PersonDetailVersion
                                                                                             where c.IsLatestVersion == true
                                                                                             select c).FirstOrDefault<Xiap.InsuranceDirectory.BusinessComponent.PersonDetailVersion>();
        if (personDetailVersion != null)
        {
          if (isUpdate)
          {

            nameData.PersonDetailData.PersonDetailVersionID = personDetailVersion.PersonDetailVersionID;
          }
          personDetailVersion.UpdateData(nameData.PersonDetailData, ignoreNull);

          //set default start date
          if (isUpdate == false)
          {
            if (!nameData.PersonDetailData.VersionStartDate.HasValue)
            {
              personDetailVersion.VersionStartDate = Xiap.Framework.XiapConstants.StartOfTime;
            }
          }
          //set default end date
          if (isUpdate == false)
          {
            if (!nameData.PersonDetailData.VersionEndDate.HasValue)
            {
              personDetailVersion.VersionEndDate = Xiap.Framework.XiapConstants.EndOfTime;
            }
          }
        }
        else
        {
          throw new FaultException("Person Version not Found ");
        }
      }

      return true;
    }

    /// <summary>
    /// Requires at least one usage in the request, throwing ApplicationException rather than
    /// FaultException otherwise. It deletes stored usages whose references the request omits; for
    /// example, stored U1, U2, U3 against requested U1, U3 deletes U2.
    /// </summary>
    private bool DeleteNameUsages(NameData nameData, IInsuranceDirectoryBusinessTransaction transaction, AbstractIDBusinessTransaction idTransaction)
    {
      if (nameData.NameUsages == null || nameData.NameUsages.Count < 1)
      {
        throw new ApplicationException("One NameUsage must exist");
      }
      else
      {
        // Except yields distinct references, so two stored usages sharing one reference produce a
        // single entry, and only the first match is deleted.
        List<string> lstReferenceToDelete = transaction.Name.NameUsages.Select(nameUsage => nameUsage.ExternalReference).Except(nameData.NameUsages.Select(nameUsageFromData => nameUsageFromData.ExternalReference)).ToList();
        foreach (string externalReferenceToDelete in lstReferenceToDelete)
        {
          var nameUsage = transaction.Name.NameUsages.Where(n => n.ExternalReference == externalReferenceToDelete).FirstOrDefault();
          idTransaction.DeleteComponent(nameUsage, false);
        }
      }
      return true;
    }

    /// <summary>
    /// Deletes stored financial accounts whose references the request omits. A null or empty list
    /// in the request deletes every stored account.
    /// </summary>
    private bool DeleteNameFinancialAccounts(NameData nameData, IInsuranceDirectoryBusinessTransaction transaction, AbstractIDBusinessTransaction idTransaction)
    {
      List<String> lstReferenceToDelete;

      if (nameData.NameFinancialAccounts != null && nameData.NameFinancialAccounts.Count > 0)
      {
        lstReferenceToDelete = transaction.Name.NameFinancialAccounts.Select(nameFinancialAccount => nameFinancialAccount.ExternalReference).Except(nameData.NameFinancialAccounts.Select(nameFinancialAccountFromData => nameFinancialAccountFromData.ExternalReference)).ToList();
      }
      else
      {
        lstReferenceToDelete = transaction.Name.NameFinancialAccounts.Select(nameFinancialAccount => nameFinancialAccount.ExternalReference).ToList();
      }

      foreach (string externalReferenceToDelete in lstReferenceToDelete)
      {
        var nameFinancialAccount = transaction.Name.NameFinancialAccounts.Where(n => n.ExternalReference == externalReferenceToDelete).FirstOrDefault();
        idTransaction.DeleteComponent(nameFinancialAccount, false);
      }

      return true;
    }

    /// <summary>
    /// Deletes stored address links whose references the request omits. A null or empty address
    /// list in the request deletes every stored link.
    /// </summary>
    private bool DeleteNameToAddress(NameData nameData, IInsuranceDirectoryBusinessTransaction transaction, AbstractIDBusinessTransaction idTransaction)
    {
      List<String> lstReferenceToDelete;
      if (nameData.AddressData != null && nameData.AddressData.Count > 0)
      {
        lstReferenceToDelete = transaction.Name.NameToAddress.Select(nameToAddress => nameToAddress.ExternalReference).Except(nameData.AddressData.Select(addressData => addressData.ExternalReference)).ToList();
      }
      else
      {
        lstReferenceToDelete = transaction.Name.NameToAddress.Select(nameToAddress => nameToAddress.ExternalReference).ToList();
      }

      foreach (string externalReferenceToDelete in lstReferenceToDelete)
      {
        var nameToAddress = transaction.Name.NameToAddresses.Where(n => n.ExternalReference == externalReferenceToDelete).FirstOrDefault();
        idTransaction.DeleteComponent(nameToAddress, false);
      }

      return true;
    }

    /// <summary>
    /// Fills missing link dates with open-ended defaults, then copies the usage type and reference
    /// when they differ. IsMainAddress is copied whenever it differs, whatever ignoreNull says.
    /// Returns the same link it was given.
    /// </summary>
    private Xiap.InsuranceDirectory.BusinessComponent.NameToAddress UpdateNameToAddress(Xiap.InsuranceDirectory.BusinessComponent.NameToAddress nameToAddress, Xiap.InsuranceDirectory.Data.DataContract.AddressData addressData, bool ignoreNull, bool isUpdate = false)
    {
      if (nameToAddress.StartDate == null)
      {
        nameToAddress.StartDate = Xiap.Framework.XiapConstants.StartOfTime;
      }

      if (nameToAddress.EndDate == null)
      {
        nameToAddress.EndDate = Xiap.Framework.XiapConstants.EndOfTime;
      }
      // With stored type H and a null incoming type, ignoreNull false overwrites the type with
      // null, while ignoreNull true keeps H.
      if (ignoreNull == false && nameToAddress.AddressUsageTypeCode != addressData.AddressUsageTypeCode || (ignoreNull == true && addressData.AddressUsageTypeCode !=null && nameToAddress.AddressUsageTypeCode != addressData.AddressUsageTypeCode) )
      {
        nameToAddress.AddressUsageTypeCode = addressData.AddressUsageTypeCode;
      }

      if (ignoreNull == false && nameToAddress.IsMainAddress != addressData.IsMainAddress|| ignoreNull == true && nameToAddress.IsMainAddress != addressData.IsMainAddress)
      {
        nameToAddress.IsMainAddress = addressData.IsMainAddress;
      }

      if (ignoreNull == false && nameToAddress.ExternalReference != addressData.ExternalReference || (ignoreNull == true && addressData.ExternalReference != null && nameToAddress.ExternalReference != addressData.ExternalReference))
      {
        nameToAddress.ExternalReference = addressData.ExternalReference;
      }


      // A saved address with a positive id passes that id into the data, while a new unsaved
      // address keeps whatever id the data holds. Address.UpdateData is then called without
      // ignoreNull.
      if (nameToAddress.Address.AddressID > 0) 
      {
        addressData.AddressID = nameToAddress.Address.AddressID;
      }
      nameToAddress.Address.UpdateData(addressData);

      return nameToAddress;
    }
    #endregion
  }
}
