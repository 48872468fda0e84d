/*
 * Builds Dynamics CRM metadata from values gathered on the page and from rows of an Excel range,
 * then sends the resulting create requests through the shared objService. Settings for the entity
 * are read from static fields of the partial class such as sEntitySchemaNameGlobal,
 * bIsActivityEntityGlobal and sSolutionUniqueNameGlobal, while the field methods take theirs as
 * string arguments. Every method appends progress lines to the shared sStringBuilderText log. Each
 * method rethrows any failure as a plain Exception whose message is prefixed with the method's
 * signature. Fields are added by entity logical name, so the entity they target has to be created
 * first.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Win32;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.WebServiceClient;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Excel = Microsoft.Office.Interop.Excel;
using Label = Microsoft.Xrm.Sdk.Label;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for GetDataAndCreateEntityFields.xaml
    /// </summary>
    public partial class GetDataAndCreateEntityFields : Page
    {
        ///<summary>
        ///Gets the Field Schema Name
        ///</summary>
        ///<param name="sSolutionPrefix">Solution Prefix</param>
        ///<param name="sFieldDisplayName">Field Display Name</param>
        ///<param name="objXLRange">Excel Interaction</param>
        ///<param name="iRowToProcess">Row to read</param>
        ///<param name="iColumnToProcess">Column to read</param>
        ///<returns>Field Schema Name</returns>
        private static string GetFieldSchemaNameToProcess(string sSolutionPrefix, string sFieldDisplayName, Excel.Range objXLRange, int iRowToProcess, int iColumnToProcess)
        {
            // Every path below assigns this before it is returned, so the empty value is never
            // what the caller gets.
            string sFieldSchemaName = string.Empty;
            // A null prefix, a null display name or a failing cell read all end up in the catch
            // below and come back with this method's signature in front of the message.
            try
            {
                // A non-empty cell at the given row and column wins over the display name as the
                // source of the schema name.
                if (!string.IsNullOrEmpty(objXLRange.Cells[iRowToProcess, iColumnToProcess].Value2))
                {
                    // The prefix is lowercased and trimmed, and the cell text is trimmed with all
                    // spaces removed, before GetValueInFormat shapes the result; for example,
                    // prefix "NEW_" and cell " Credit Limit " give "new_CreditLimit" as its input.
                    sFieldSchemaName = GetValueInFormat(string.Concat(sSolutionPrefix.ToLower().Trim(), objXLRange.Cells[iRowToProcess, iColumnToProcess].Value2.ToString().Trim().Replace(" ", "")));
                }
                else
                {
                    // Fallback when the cell is empty, with the same shaping; for example, prefix
                    // "new_" and display name "Due Date" give "new_DueDate" as the input to
                    // GetValueInFormat.
                    sFieldSchemaName = GetValueInFormat(sSolutionPrefix.ToLower().Trim() + sFieldDisplayName.Trim().Replace(" ", ""));
                }
                return sFieldSchemaName;
            }
            catch (Exception ex)
            {
                // handle the exception
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }


        ///<summary>
        ///Create the Entity and Primary Attribute
        ///</summary>
        ///<param name="sSolutionPrefix">Solution Prefix</param>
        ///<param name="sEntityDisplayName">Entity Display Name</param>
        ///<param name="sPrimaryFieldDisplayName">Primary Field Display Name</param>
        public static void CreateEntityAndPrimaryField(string sSolutionPrefix, string sEntityDisplayName, string sPrimaryFieldDisplayName)
        {
            // Failures here are rewrapped, so an error from a nested helper reads as "outer
            // signature :: inner signature :: message".
            try
            {
                string sEntitySchemaName = string.Empty;
                string sPrimaryFieldSchemaName = string.Empty;

                StringAttributeMetadata primaryAttribute = null;

                // The entity schema name is taken from the shared field exactly as stored;
                // sSolutionPrefix is not added to it here.
                sEntitySchemaName = sEntitySchemaNameGlobal;

                // For activity entities the stored primary field name is used unchanged, while
                // other entities get the lowercased prefix with spaces removed from the stored
                // name.
                if (bIsActivityEntityGlobal.Equals(true))
                {
                    sPrimaryFieldSchemaName = sPrimaryFieldSchemaNameGlobal;
                }
                else
                {
                    sPrimaryFieldSchemaName = GetValueInFormat(sSolutionPrefix.ToLower() + sPrimaryFieldSchemaNameGlobal.Replace(" ", ""));
                }

                // Logical names are the lowercase of the schema names, so "new_Project" is logged
                // with the logical name "new_project".
                sStringBuilderText.AppendLine("Entity Schema Name :: " + sEntitySchemaName + "\nEntity Logical Name :: " + sEntitySchemaName.ToLower());
                sStringBuilderText.AppendLine("Primary Field Schema Name :: " + sPrimaryFieldSchemaName + "\nPrimary Field Logical Name :: " + sPrimaryFieldSchemaName.ToLower());


                // Labels use LCID 1033, and the plural collection name comes from GetPluralName
                // applied to the display name.
                CreateEntityRequest createEntityRequest = new CreateEntityRequest
                {

                    //Define the entity
                    Entity = new EntityMetadata
                    {
                        SchemaName = sEntitySchemaName,
                        LogicalName = sEntitySchemaName.ToLower(),
                        DisplayName = new Label(sEntityDisplayName, 1033),
                        DisplayCollectionName = new Label(GetPluralName(sEntityDisplayName), 1033),
                        IsMailMergeEnabled = new BooleanManagedProperty(false),
                        IsReadingPaneEnabled = false,
                    }
                };

                // The activity flags are set only when the shared activity flag is true; otherwise
                // the entity is marked as a non-activity below.
                if (bIsActivityEntityGlobal.Equals(true))
                {
                    // The menu option picks the ActivityTypeMask value, and the choice is recorded
                    // in the log.
                    if (bIsDisplayInActivityMenuGlobal.Equals(true))
                    {
                        createEntityRequest.Entity.ActivityTypeMask = 1;
                        sStringBuilderText.AppendLine("You opted to display the Activity Entity in Activity Menus.");
                    }
                    else
                    {
                        createEntityRequest.Entity.ActivityTypeMask = 0;
                        sStringBuilderText.AppendLine("You opted to not display the Activity Entity in Activity Menus.");
                    }

                    // An activity entity is requested without activities of its own, with notes
                    // enabled, and marked available offline.
                    createEntityRequest.HasActivities = false;
                    createEntityRequest.HasNotes = true;
                    createEntityRequest.Entity.IsActivity = true;
                    createEntityRequest.Entity.IsAvailableOffline = true;

                    // The primary attribute is built the same way in both branches; the branches
                    // differ only in the entity flags they set.
                    primaryAttribute = new StringAttributeMetadata
                    {
                        SchemaName = sPrimaryFieldSchemaName,
                        LogicalName = sPrimaryFieldSchemaName.ToLower(),
                        FormatName = StringFormatName.Text,
                        DisplayName = new Label(sPrimaryFieldDisplayName, 1033),
                        Description = new Label("The primary attribute for the " + sEntityDisplayName + " entity.", 1033)
                    };
                }
                else
                {
                    createEntityRequest.Entity.IsActivity = false;

                    primaryAttribute = new StringAttributeMetadata
                    {
                        SchemaName = sPrimaryFieldSchemaName,
                        LogicalName = sPrimaryFieldSchemaName.ToLower(),
                        FormatName = StringFormatName.Text,
                        DisplayName = new Label(sPrimaryFieldDisplayName, 1033),
                        Description = new Label("The primary attribute for the " + sEntityDisplayName + " entity.", 1033)
                    };
                }

                // "Business Required" maps to ApplicationRequired and "Business Recommended" maps
                // to Recommended; any other non-empty text falls through to None.
                if (!string.IsNullOrEmpty(sPrimaryFieldRequirementGlobal))
                {
                    sStringBuilderText.AppendLine("Primary Field Requirement :: " + sPrimaryFieldRequirementGlobal);

                    primaryAttribute.RequiredLevel = (sPrimaryFieldRequirementGlobal.Equals("Business Required")) ? new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.ApplicationRequired) :
                      (sPrimaryFieldRequirementGlobal.Equals("Business Recommended")) ? new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.Recommended) :  
                      new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None);
                }
                else
                {
                    // An empty requirement is logged as Optional and stored as None, which is the
                    // same level the fall-through above gives.
                    sStringBuilderText.AppendLine("Primary Field Requirement :: Optional");
                    primaryAttribute.RequiredLevel = new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None);
                }


                // A non-numeric length makes int.Parse throw, and the error is rewrapped by the
                // catch before any request is sent.
                if (!string.IsNullOrEmpty(sPrimaryFieldLengthGlobal))
                {
                    sStringBuilderText.AppendLine("Primary Field Length :: " + sPrimaryFieldLengthGlobal);
                    primaryAttribute.MaxLength = int.Parse(sPrimaryFieldLengthGlobal);
                }
                else
                {
                    // With no length given, the default of 100 is both logged and applied.
                    sStringBuilderText.AppendLine("Primary Field Length :: 100");
                    primaryAttribute.MaxLength = 100;
                }

                createEntityRequest.PrimaryAttribute = primaryAttribute;

                // This exact sentinel text means no solution was chosen; any other value attaches
                // the entity to that solution, and a null value throws here.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    createEntityRequest.SolutionUniqueName = sSolutionUniqueNameGlobal;
                }

                // Ownership must be exactly "User or Team" or "Organization"; empty or other text
                // throws before Execute, so no entity is created.
                if (!string.IsNullOrEmpty(sEntityOwnershipOrDisplayNameGlobal))
                {
                    if (sEntityOwnershipOrDisplayNameGlobal.Equals("User or Team"))
                    {
                        createEntityRequest.Entity.OwnershipType = OwnershipTypes.UserOwned;
                    }
                    else if (sEntityOwnershipOrDisplayNameGlobal.Equals("Organization"))
                    {
                        createEntityRequest.Entity.OwnershipType = OwnershipTypes.OrganizationOwned;
                    }
                    else
                    {
                        throw new Exception("There's some issue with Entity Ownership selection");
                    }
                    sStringBuilderText.AppendLine("Entity Ownership :: " + sEntityOwnershipOrDisplayNameGlobal);
                }
                else
                {
                    throw new Exception("There's some issue with Entity Ownership selection");
                }
                // The request is sent only after every setting above has been applied, and the
                // success line is logged only if Execute returns.
                objService.Execute(createEntityRequest);
                sStringBuilderText.AppendLine("The custom entity has been created.\n\n");
            }
            catch (Exception ex)
            {
                // handle the exception
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }

        ///<summary>
        ///Create the Single Line of Text Field
        ///</summary> 
        ///<param name="sSolutionPrefix">Solution Prefix</param>
        ///<param name="sEntityLogicalName">Entity Logical Name</param>
        ///<param name="sFieldDisplayName">Field Display Name</param>
        ///<param name="sFieldSchemaName">Field Schema Name</param>
        ///<param name="sFieldRequirementLevel">Field Requirement Level</param>
        ///<param name="sStringFormat">Field String Format</param>
        ///<param name="sMaxLength">Field Max Length</param>
        ///<param name="sDescription">Field Description</param>
        public static void CreateSLOTField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sStringFormat, string sMaxLength, string sDescription)
        {
            // The solution prefix argument is not read in this method; the caller supplies the
            // full schema name.
            try
            {

                StringFormatName sFormatName = null;
                // Maps the format label to a StringFormatName; unknown labels, and a null label
                // (which goes to default), become Text.
                switch (sStringFormat)
                {
                    case "Text":
                        sFormatName = StringFormatName.Text;
                        break;
                    case "Text Area":
                        sFormatName = StringFormatName.TextArea;
                        break;
                    case "Phone":
                        sFormatName = StringFormatName.Phone;
                        break;
                    case "Email":
                        sFormatName = StringFormatName.Email;
                        break;
                    case "URL":
                        sFormatName = StringFormatName.Url;
                        break;
                    case "Ticker Symbol":
                        sFormatName = StringFormatName.TickerSymbol;
                        break;
                    default:
                        sFormatName = StringFormatName.Text;
                        break;
                }

                // Create the request.
                StringAttributeMetadata objStringAttribute = new StringAttributeMetadata
                {
                    SchemaName = sFieldSchemaName,
                    LogicalName = sFieldSchemaName.ToLower(),
                    RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                    MaxLength = Int32.Parse(sMaxLength),
                    FormatName = sFormatName,
                    DisplayName = new Label(sFieldDisplayName, 1033),
                    Description = new Label(sDescription, 1033)
                };

                // The attribute built above gets its MaxLength from Int32.Parse, so a non-numeric
                // or null length throws before this request exists. Its requirement level comes
                // from GetAttributeRequiredLevelProperty.
                CreateAttributeRequest createAttributeRequest = new CreateAttributeRequest
                {
                    EntityName = sEntityLogicalName,
                    Attribute = objStringAttribute
                };

                // The same sentinel check as for the entity decides whether the field is added
                // within the chosen solution.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    createAttributeRequest.SolutionUniqueName = sSolutionUniqueNameGlobal;
                }

                // Execute the request.
                objService.Execute(createAttributeRequest);
                // The line is logged only after Execute returns, so the log lists only fields that
                // were added.
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception ex)
            {
                // handle the exception
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }

        ///<summary>
        ///Create the Multiline Text Field
        ///</summary> 
        ///<param name="sSolutionPrefix">Solution Prefix</param>
        ///<param name="sEntityLogicalName">Entity Logical Name</param>
        ///<param name="sFieldDisplayName">Field Display Name</param>
        ///<param name="sFieldSchemaName">Field Schema Name</param>
        ///<param name="sFieldRequirementLevel">Field Requirement Level</param>
        ///<param name="sMaxLength">Field Max Length</param>
        ///<param name="sDescription">Field Description</param>
        public static void CreateMultiLineTextField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sMaxLength, string sDescription)
        {
            // Builds a memo attribute with the TextArea format, parsing the length the same way as
            // the single-line field.
            try
            {
                // Create the request.
                MemoAttributeMetadata objMultiLineTextAttribute = new MemoAttributeMetadata
                {
                    SchemaName = sFieldSchemaName,
                    LogicalName = sFieldSchemaName.ToLower(),
                    RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                    MaxLength = Int32.Parse(sMaxLength),
                    Format = StringFormat.TextArea,
                    DisplayName = new Label(sFieldDisplayName, 1033),
                    Description = new Label(sDescription, 1033)
                };

                // The attribute is added to the entity named by its logical name, which must
                // already exist on the server.
                CreateAttributeRequest createAttributeRequest = new CreateAttributeRequest
                {
                    EntityName = sEntityLogicalName,
                    Attribute = objMultiLineTextAttribute
                };

                // Without a real solution name, the request carries no SolutionUniqueName.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    createAttributeRequest.SolutionUniqueName = sSolutionUniqueNameGlobal;
                }

                // Execute the request.
                objService.Execute(createAttributeRequest);
                // Appended after a successful Execute, as an indented entry under the entity's log
                // block.
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception ex)
            {
                // handle the exception
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
    }
}
