/*
 * Holds static state shared by the page's entity and field creation workflow, along with helpers
 * that send CRM metadata requests through the single static IOrganizationService in objService.
 * objService must be assigned before any helper that calls Execute. Progress lines are collected
 * in sStringBuilderText. The create and insert requests are tied to a solution unless
 * sSolutionUniqueNameGlobal holds the exact text "Solution Unique Name is Empty". Every helper
 * catches any exception and rethrows a new Exception whose message is the method signature, then "
 * :: ", then the caught message, so callers get one flat message string.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for GetDataAndCreateEntityFields.xaml
    /// </summary>
    public partial class GetDataAndCreateEntityFields : Page
    {

        #region Declaration Part

        #region Created Lists

        /// <summary>
        /// All fields below are static, so every instance of this page in the process shares them
        /// and values persist until something assigns them again.
        /// </summary>
        public static List<String> liEntityOwnership = new List<String>();

        public static List<String> liAllEntitiesDisplayName = new List<String>();

        public static List<String> liAllEntitiesLogicalName = new List<String>();

        public static List<String> liPresentFieldSchemas = new List<String>();

        #endregion

        #region Created Dictionary

        /// <summary>
        /// Keys are unique, so adding an existing key with Add throws, while the indexer overwrites
        /// it.
        /// </summary>
        public static Dictionary<String, String> dictAllEntities = new Dictionary<String, String>();

        #endregion

        #region Created StringBuilders

        /// <summary>
        /// Log text that CreateCustomerField and GetEntityPrimaryKey append lines to; it only grows
        /// until something clears it.
        /// </summary>
        public static StringBuilder sStringBuilderText = new StringBuilder();

        public static StringBuilder sStringBuilderFieldNotCreated = new StringBuilder();

        #endregion

        #region Created Strings

        /// <summary>
        /// Only the exact sentinel text "Solution Unique Name is Empty" stops CreateCustomerField
        /// and InsertOptions from setting SolutionUniqueName. Any other value, including this empty
        /// initial one, is passed on as the solution name.
        /// </summary>
        public static String sSolutionUniqueNameGlobal = String.Empty;

        public static String sOrgUniqueNameGlobal = String.Empty;

        public static String sProcessTypeGlobal = String.Empty;

        public static String sEntityOwnershipOrDisplayNameGlobal = String.Empty;

        public static String sEntitySchemaNameGlobal = String.Empty;

        public static String sEntityDisplayNameGlobalForPDF = String.Empty;

        public static String sEntitySchemaNameGlobalForPDF = String.Empty;

        public static String sPrimaryFieldSchemaNameGlobal = String.Empty;
        
        public static String sPrimaryFieldRequirementGlobal = String.Empty;

        public static String sPrimaryFieldLengthGlobal = String.Empty;

        public static String sExcelFilePathGlobal = String.Empty;

        #endregion

        #region Created Strings
        /// <summary>
        /// Fixed at six slots, each null until assigned.
        /// </summary>
        public static String[] arrArguments = new String[6];         
        #endregion

        #region Created Nullable Boolean Variables

        /// <summary>
        /// These nullable flags start as false, not null, so a null value only appears if code
        /// assigns it.
        /// </summary>
        public static Boolean? bPublishGlobal = false;

        public static Boolean? bIsActivityEntityGlobal = false;

        public static Boolean? bIsDisplayInActivityMenuGlobal = false;

        #endregion

        #region Created Boolean Variables

        public static Boolean bUpdateCountInLicenseRecord = false;

        #endregion

        #region Created IOrganizationService

        /// <summary>
        /// Null until assigned; every helper here that calls Execute dereferences it, so calling
        /// one earlier throws, and the catch block wraps that exception.
        /// </summary>
        public static IOrganizationService objService = null;

        #endregion

        #region Created Strings

        public static String sCRMURL = String.Empty;

        public static String sEntityCreationStatusCheck = String.Empty;

        #endregion

        #endregion
        #region CreateCustomerField
        /// <summary>
        /// Method to create Customer field for a given entity.
        /// </summary>
        /// <param name="sSolutionPrefix">Solution Prefix</param>
        /// <param name="sEntityLogicalName">Logical Name of Entity</param>
        /// <param name="sFieldDisplayName">Display Name of Field</param>
        /// <param name="sFieldSchemaName">Schema Name of Field</param>
        /// <param name="sFieldRequirementLevel">Requirement Level of Field</param>
        /// <param name="sDescription">Description of Field</param>
        /// <returns></returns>
        public static Boolean CreateCustomerField(String sSolutionPrefix, String sEntityLogicalName, String sFieldDisplayName, String sFieldSchemaName, String sFieldRequirementLevel, String sDescription)
        {
            // Starts false, but a failure throws instead of returning, so whenever the method
            // returns, the value is true.
            Boolean bIsFieldCreated = false;

            try
            {
                // Creates one lookup attribute that can point to either an account or a contact,
                // backed by two one-to-many relationships that share the same referencing entity.
                // Labels use LCID 1033, and the logical name is the schema name in lower case.
                CreateCustomerRelationshipsRequest objCreateCustomerReq = new CreateCustomerRelationshipsRequest
                {
                    Lookup = new LookupAttributeMetadata
                    {
                        //Define the schemaname for the new Lookup field
                        SchemaName = sFieldSchemaName,
                        LogicalName = sFieldSchemaName.ToLower(),
                        RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                        DisplayName = new Microsoft.Xrm.Sdk.Label(sFieldDisplayName, 1033),
                        Description = new Microsoft.Xrm.Sdk.Label(sDescription, 1033)
                    },
                    OneToManyRelationships = new OneToManyRelationshipMetadata[2]
                    {
                        new OneToManyRelationshipMetadata
                        {
                            // Relationship names drop every occurrence of the prefix from the
                            // entity and field names, then add it back once at the front. For
                            // example, prefix "new_", entity "new_project" and field
                            // "new_Customer" give "new_account_project_Customer" and
                            // "new_contact_project_Customer".
                            ReferencedEntity = "account",
                            ReferencingEntity = sEntityLogicalName,
                            SchemaName = sSolutionPrefix+"account_" + sEntityLogicalName.Replace(sSolutionPrefix,"") + "_" + sFieldSchemaName.Replace(sSolutionPrefix,"") 
                        },
                        new OneToManyRelationshipMetadata
                        {
                            ReferencedEntity = "contact",
                            ReferencingEntity = sEntityLogicalName,
                            SchemaName = sSolutionPrefix+"contact_" + sEntityLogicalName.Replace(sSolutionPrefix,"") + "_" + sFieldSchemaName.Replace(sSolutionPrefix,"") 
                        }
                    }
                };

                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    objCreateCustomerReq.SolutionUniqueName = sSolutionUniqueNameGlobal;
                }
                
                // Execute throws if the server rejects the request, so the flag and the log line
                // below are only reached after the server accepts it.
                objService.Execute(objCreateCustomerReq);
                bIsFieldCreated = true;
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
            return bIsFieldCreated;
        }
        #endregion

        #region InsertOptions
        /// <summary>
        /// Method to insert an option value in global/local option sets.
        /// </summary>
        /// <param name="sEntityLogicalName">Logical Name of Entity</param>
        /// <param name="sAttributeLogicalName">Logical Name of Attribute</param>
        /// <param name="sLabel">Lable of the option to insert</param>
        /// <param name="iValue">Option Set Value</param>
        public static void InsertOptions(String sEntityLogicalName, String sAttributeLogicalName, String sLabel, int iValue)
        {
            try
            {
                // Inserts an option with a caller-chosen value, not a server-assigned one, and an
                // English label (LCID 1033) into the option set of the given entity attribute.
                InsertOptionValueRequest insert = new InsertOptionValueRequest
                {
                    EntityLogicalName = sEntityLogicalName,
                    AttributeLogicalName = sAttributeLogicalName,
                    Label = new Microsoft.Xrm.Sdk.Label(sLabel, 1033),
                    Value = iValue
                };

                // Uses the same sentinel check as CreateCustomerField, so the option is added to
                // the shared solution unless the sentinel text is set.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    insert.SolutionUniqueName = sSolutionUniqueNameGlobal;
                }
                
                objService.Execute(insert);
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
        #endregion

        #region CanEntityBeReferenced
        /// <summary>
        /// Method to check if the entity can be referenced in relationship.
        /// </summary>
        /// <param name="sReferencedEntityLogicalName">Logical Name of Referenced Entity</param>
        /// <returns></returns>
        public static Boolean CanEntityBeReferenced(String sReferencedEntityLogicalName)
        {
            try
            {
                CanBeReferencedRequest reqCanBeReferenced = new CanBeReferencedRequest();
                reqCanBeReferenced.EntityName = sReferencedEntityLogicalName;
                // Returns the server's answer directly; the cast relies on Execute returning a
                // CanBeReferencedResponse for this request.
                return ((CanBeReferencedResponse)objService.Execute(reqCanBeReferenced)).CanBeReferenced;
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
        #endregion

        #region CanEntityBeReferencing
        /// <summary>
        /// Method to check if the entity can be referencing in relationship.
        /// </summary>
        /// <param name="sReferencingEntityLogicalName">Logical Name of Referencing Entity</param>
        /// <returns></returns>
        public static Boolean CanEntityBeReferencing(String sReferencingEntityLogicalName)
        {
            try
            {
                CanBeReferencingRequest reqCanBeReferencing = new CanBeReferencingRequest();
                reqCanBeReferencing.EntityName = sReferencingEntityLogicalName;
                // Mirrors CanEntityBeReferenced, but asks whether the entity can hold the lookup
                // side of a relationship.
                return ((CanBeReferencingResponse)objService.Execute(reqCanBeReferencing)).CanBeReferencing;
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
        #endregion

        #region IsEntityLogicalNameAlreadyExists
        /// <summary>
        /// Method to check if entity exists.
        /// </summary>
        /// <param name="sEntityLogicalName">Logical Name of Entity</param>
        /// <returns></returns>
        public static Boolean IsEntityLogicalNameAlreadyExists(String sEntityLogicalName)
        {
            Boolean bIsEntityExists = false;
            try
            {
                // Does a linear scan over the entity metadata from GetAllEntities and stops at the
                // first match.
                foreach (EntityMetadata objEntityMetadata in GetAllEntities())
                {
                    // Only the input is lower-cased, and Equals is an ordinal, case-sensitive
                    // comparison, so "Account" matches a metadata logical name of "account" but
                    // not one stored with capitals.
                    if (objEntityMetadata.LogicalName.Equals(sEntityLogicalName.ToLower()))
                    {
                        bIsEntityExists = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
            return bIsEntityExists;
        }
        #endregion

        #region GetEntityPrimaryKey
        /// <summary>
        /// Method to get the primary key of the entity.
        /// </summary>
        /// <param name="sEntityLogicalName">Logical Name of Entity</param>
        /// <returns></returns>
        public static String GetEntityPrimaryKey(String sEntityLogicalName)
        {
            try
            {
                RetrieveEntityRequest retrieveEntityRequest = new RetrieveEntityRequest();
                retrieveEntityRequest.LogicalName = sEntityLogicalName;
                // RetrieveAsIfPublished makes the server include unpublished customizations, so an
                // entity created in this session but not yet published can still be found.
                retrieveEntityRequest.RetrieveAsIfPublished = true;
                RetrieveEntityResponse retrieveEntityResponse = (RetrieveEntityResponse)objService.Execute(retrieveEntityRequest);
                // Writes the key to the shared log before returning the same lower-cased
                // PrimaryIdAttribute value.
                sStringBuilderText.AppendLine("For Entity with Logical name " + sEntityLogicalName + ", Primary Key is :: " + retrieveEntityResponse.EntityMetadata.PrimaryIdAttribute.ToLower());

                return retrieveEntityResponse.EntityMetadata.PrimaryIdAttribute.ToLower();
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
        #endregion

        #region GetAttributeRequiredLevelProperty
        /// <summary>
        /// Method to get attribute required level property.
        /// </summary>
        /// <param name="sFieldRequirementLevel"></param>
        /// <returns></returns>
        private static AttributeRequiredLevelManagedProperty GetAttributeRequiredLevelProperty(String sFieldRequirementLevel)
        {
            AttributeRequiredLevelManagedProperty objRequiredLevel = null;
            try
            {
                // Maps the UI requirement text to a managed requirement level. "Optional" and any
                // unrecognized text, including null, map to None. "Business Required" maps to
                // ApplicationRequired, and "Business Recommended" maps to Recommended. The match
                // is exact and case-sensitive.
                switch (sFieldRequirementLevel)
                {
                    case "Optional":
                        objRequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None);
                    break;
                    case "Business Required":
                        objRequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.ApplicationRequired);
                        break;
                    case "Business Recommended":
                        objRequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.Recommended);
                        break;
                    default:
                        objRequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None);
                        break;
                } 
                return objRequiredLevel;
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
        #endregion

        #region RetrieveEntityDisplayName
        /// <summary>
        /// Method to retrieve the entity display name.
        /// </summary>
        /// <param name="sEntityLogicalName">Logical Name of Entity</param>
        /// <returns></returns>
        private static String RetrieveEntityDisplayName(String sEntityLogicalName)
        {
            // Stays empty if the response or its metadata is null, so the caller gets an empty
            // string rather than an exception in those cases.
            String sEntityDisplayName = String.Empty;
            RetrieveEntityRequest objRetrieveEntityRequest = null;
            RetrieveEntityResponse objRetrieveEntityResponse = null;
            EntityMetadata objEntityMetadata = null;

            try
            {
                objRetrieveEntityRequest = new RetrieveEntityRequest();
                objRetrieveEntityRequest.LogicalName = sEntityLogicalName;
                objRetrieveEntityRequest.RetrieveAsIfPublished = true;
                // EntityFilters.All requests the entity's full metadata, even though only the
                // display name is read below.
                objRetrieveEntityRequest.EntityFilters = EntityFilters.All;

                objRetrieveEntityResponse = (RetrieveEntityResponse)objService.Execute(objRetrieveEntityRequest);

                if (objRetrieveEntityResponse != null)
                {
                    objEntityMetadata = objRetrieveEntityResponse.EntityMetadata;
                    if (objEntityMetadata != null)
                    {
                        // Reads the label in the user's language, not the 1033 label that the
                        // creation helpers set.
                        sEntityDisplayName = objEntityMetadata.DisplayName.UserLocalizedLabel.Label;
                    }
                }

                return sEntityDisplayName;
            }
            catch (Exception ex)
            {
                // Unlike the other helpers, this one reports the inner exception's message when
                // there is one, which usually holds the server's fault text.
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
            }
        }
        #endregion

        #region GetValueInFormat
        /// <summary>
        /// Method to get the value in particular format.
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public static String GetValueInFormat(String sValue)
        {
            try
            {
                String sFormattedValue = String.Empty;
                // The pattern matches a single allowed character: an ASCII letter, a digit, an
                // underscore or whitespace.
                Regex objRegEx = new Regex(@"[a-zA-Z0-9_\s]");
                // Deleting every allowed character leaves text only if the input contains
                // something disallowed. Only then is the value rebuilt. A null input makes Replace
                // throw, and the catch block wraps it.
                if (!String.IsNullOrEmpty(objRegEx.Replace(sValue, "")))
                {
                    // Joins the allowed characters in their original order and drops the rest. For
                    // example, "Order #1" leaves "#" after the Replace, so the result is built
                    // from the matches as "Order 1".
                    foreach (Match objMatch in Regex.Matches(sValue, objRegEx.ToString()))
                    {
                        sFormattedValue += objMatch.ToString();
                    }

                    return sFormattedValue;
                }
                // Input made only of allowed characters is returned unchanged, and so is an empty
                // string.
                return sValue;
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
        #endregion

        #region GetPluralName
        /// <summary>
        /// Builds an English plural from the last character of the name. Only lowercase 's' and 'y'
        /// get special handling, so "BUS" becomes "BUSs".
        /// </summary>
        public static String GetPluralName(String sEntityName)
        {
            try
            {
                String sPluralName = String.Empty;
                // Last() throws InvalidOperationException on an empty string, and a null name
                // throws as well; both are wrapped by the catch block.
                char cLastCharOfSingularName = sEntityName.Last();
                switch(cLastCharOfSingularName)
                {
                    case 's':
                        // For example, "Status" becomes "Statuses".
                        sPluralName = sEntityName + "es";
                    break;
                    
                    case 'y':
                        // Replaces the final 'y' with "ies"; for example, "Category" becomes
                        // "Categories".
                        sPluralName = sEntityName.Substring(0, sEntityName.Length - 1) + "ies";
                    break;

                    default:
                        // Every other ending just gets "s"; for example, "Project" becomes
                        // "Projects".
                        sPluralName = sEntityName + "s";
                    break;
                }
                return sPluralName;
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
        #endregion
    }
}
