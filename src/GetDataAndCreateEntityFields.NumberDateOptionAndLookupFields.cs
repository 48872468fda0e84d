/*
 * Creates fields on an existing entity through the organization service: whole number, decimal,
 * floating point, date and time, currency, option (two options, option set, multi-select) and
 * lookup. Each method turns its string inputs into attribute metadata with labels in language 1033
 * and a logical name that is the schema name in lower case. If the shared
 * sSolutionUniqueNameGlobal holds anything other than its placeholder text, the request is tied to
 * that solution. The request is then executed through the shared objService, and a progress line
 * is appended to the shared sStringBuilderText. Any failure is rethrown as a new Exception whose
 * message starts with the failing method's signature; option sets get their options added only
 * after the attribute exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Label = Microsoft.Xrm.Sdk.Label;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for GetDataAndCreateEntityFields.xaml
    /// </summary>
    public partial class GetDataAndCreateEntityFields : Page
    {
        #region "Create Each Field Records"

        #region "Whole Number Field"

        /// <summary>
        /// Builds an IntegerAttributeMetadata for the entity in sEntityLogicalName. The requirement
        /// level text is mapped by GetAttributeRequiredLevelProperty, and a schema name such as
        /// "new_Count" gets the logical name "new_count". The parameters named MinLength and
        /// MaxLength are applied as the attribute's MinValue and MaxValue.
        /// </summary>
        public static void CreateWholeNumberField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sStringFormat, string sMinLength, string sMaxLength, string sDescription)
        {
            try
            {
                //Wole Number Attribute
                var intAttribute = new IntegerAttributeMetadata
                {
                    SchemaName = sFieldSchemaName,
                    LogicalName = sFieldSchemaName.ToLower(),
                    RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                    DisplayName = new Label(sFieldDisplayName, 1033),
                    Description = new Label(sDescription, 1033)
                };

                // Only the "None" branch sets a range, and any unrecognised format text falls into
                // it because default shares that case. Duration, Time Zone and Language keep
                // whatever range the service applies by default.
                switch (sStringFormat)
                {
                    case "None":
                    default:
                        intAttribute.Format = IntegerFormat.None;
                        if (!String.IsNullOrEmpty(sMaxLength))
                        {
                            // int.Parse throws on text that is not a number or is out of range,
                            // such as "3000000000". The catch below wraps that error before any
                            // request is sent.
                            intAttribute.MaxValue = int.Parse(sMaxLength);
                        }
                        if (!String.IsNullOrEmpty(sMinLength))
                        {
                            intAttribute.MinValue = int.Parse(sMinLength);
                        }
                        break;
                    case "Duration":
                        intAttribute.Format = IntegerFormat.Duration;
                        break;
                    case "Time Zone":
                        intAttribute.Format = IntegerFormat.TimeZone;
                        break;
                    case "Language":
                        intAttribute.Format = IntegerFormat.Language;
                        break;
                }


                var objIntegerRequest = new CreateAttributeRequest
                {
                    EntityName = sEntityLogicalName,
                    Attribute = intAttribute
                };

                // The global holds this exact placeholder text when no solution is chosen. In that
                // case SolutionUniqueName stays unset and the field is created without naming a
                // solution.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    objIntegerRequest.SolutionUniqueName = sSolutionUniqueNameGlobal;
                }
                
                // Execute runs synchronously, so the progress line below is written only after the
                // service has accepted the new attribute.
                objService.Execute(objIntegerRequest);
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception e)
            {
                // Builds the message from the method signature and the inner message, for example
                // "Void CreateWholeNumberField(System.String, ...) :: <inner message>". Only the
                // inner message text is carried over, not the inner exception object.
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + e.Message);
            }
        }

        #endregion

        #region "Decimal Number"

        /// <summary>
        /// Follows the same sequence as the whole number method, but builds a
        /// DecimalAttributeMetadata. Precision, maximum and minimum are each applied only when
        /// their text is non-empty.
        /// </summary>
        public static void CreateDecimalNumberField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sPrecision, string sMinLength, string sMaxLength, string sDescription)
        {
            try
            {
                var objDecimalAttribute = new DecimalAttributeMetadata
                {
                    SchemaName = sFieldSchemaName,
                    LogicalName = sFieldSchemaName.ToLower(),
                    RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                    DisplayName = new Label(sFieldDisplayName, 1033),
                    Description = new Label(sDescription, 1033)
                };
                if (!String.IsNullOrEmpty(sPrecision))
                {
                    // A blank precision leaves the property unset, so the service's default number
                    // of decimal places applies.
                    objDecimalAttribute.Precision = int.Parse(sPrecision);
                }
                if (!String.IsNullOrEmpty(sMaxLength))
                {
                    // The bound is parsed as a long and widened to decimal, so only whole-number
                    // limits are accepted. Text such as "10.5" throws a FormatException, which the
                    // catch wraps.
                    objDecimalAttribute.MaxValue = long.Parse(sMaxLength);
                }
                if (!String.IsNullOrEmpty(sMinLength))
                {
                    objDecimalAttribute.MinValue = long.Parse(sMinLength);
                }

                var objDecimalRequest = new CreateAttributeRequest
                {
                    EntityName = sEntityLogicalName,
                    Attribute = objDecimalAttribute
                };

                // This uses the same placeholder test as the other methods, and the field is added
                // to the named solution only when a real name is present.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    objDecimalRequest.SolutionUniqueName = sSolutionUniqueNameGlobal; // Unique solution name of entity
                }

                objService.Execute(objDecimalRequest);
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception e)
            {
                // The wrapped message names CreateDecimalNumberField, so a caller can tell which
                // field kind failed.
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + e.Message);
            }
        }

        #endregion

        #region "Floating Point Number"

        /// <summary>
        /// Creates a floating point (double) attribute using the same sequence as the decimal
        /// method. Precision is parsed as an int, and the bounds are parsed as longs.
        /// </summary>
        public static void CreateFloatingPointNumberField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sPrecision, string sMinLength, string sMaxLength, string sDescription)
        {
            try
            {
                var objFloatingPointAttribute = new DoubleAttributeMetadata
                {
                    SchemaName = sFieldSchemaName,
                    LogicalName = sFieldSchemaName.ToLower(),
                    RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                    DisplayName = new Label(sFieldDisplayName, 1033),
                    Description = new Label(sDescription, 1033)
                };
                if (!String.IsNullOrEmpty(sPrecision))
                {
                    objFloatingPointAttribute.Precision = int.Parse(sPrecision);
                }
                if (!String.IsNullOrEmpty(sMaxLength))
                {
                    // The long result widens to the double MaxValue, so "1000" becomes 1000.0.
                    // Fractional text like "99.9" fails in long.Parse.
                    objFloatingPointAttribute.MaxValue = long.Parse(sMaxLength);
                }
                if (!String.IsNullOrEmpty(sMinLength))
                {
                    objFloatingPointAttribute.MinValue = long.Parse(sMinLength);
                }

                var objFloatRequest = new CreateAttributeRequest
                {
                    EntityName = sEntityLogicalName,
                    Attribute = objFloatingPointAttribute
                };
                // The solution is attached only when the global differs from the placeholder text.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    objFloatRequest.SolutionUniqueName = sSolutionUniqueNameGlobal; // Unique solution name of entity
                }
                objService.Execute(objFloatRequest);
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception e)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + e.Message);
            }
        }

        #endregion

        #region "Date & Time Field"

        /// <summary>
        /// Creates a date and time attribute. The behaviour and format strings are translated to
        /// SDK enums before the request is sent.
        /// </summary>
        public static void CreateDateTimeField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sBehaviour, string sFormat, string sDescription)
        {
            try
            {
                //Date Field
                var dateTimeMetadata = new DateTimeAttributeMetadata
                {
                    SchemaName = sFieldSchemaName,
                    LogicalName = sFieldSchemaName.ToLower(),
                    RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                    DisplayName = new Label(sFieldDisplayName, 1033),
                    Description = new Label(sDescription, 1033)
                };

                if (!String.IsNullOrEmpty(sBehaviour))
                {
                    // The recognised texts map to their matching behaviour. Any other text,
                    // including a misspelling, becomes UserLocal.
                    switch (sBehaviour)
                    {
                        case "User Local": dateTimeMetadata.DateTimeBehavior = DateTimeBehavior.UserLocal; break;
                        case "Date Only": dateTimeMetadata.DateTimeBehavior = DateTimeBehavior.DateOnly; break;
                        case "Time-Zone Independent": dateTimeMetadata.DateTimeBehavior = DateTimeBehavior.TimeZoneIndependent; break;
                        default: dateTimeMetadata.DateTimeBehavior = DateTimeBehavior.UserLocal; break;
                    }
                }
                else
                {
                    // With no behaviour text, UserLocal is used, the same as the fallback in the
                    // switch above.
                    dateTimeMetadata.DateTimeBehavior = DateTimeBehavior.UserLocal;
                }

                // The requested format is honoured only when both strings are non-empty and the
                // behaviour is not "Date Only". For example, behaviour "User Local" with format
                // "Date and Time" gives DateAndTime, while an empty behaviour with the same format
                // falls to the else branch and gives DateOnly.
                if (!String.IsNullOrEmpty(sFormat) && !String.IsNullOrEmpty(sBehaviour) && !sBehaviour.Equals("Date Only"))
                {
                    switch (sFormat)
                    {
                        case "Date Only": dateTimeMetadata.Format = DateTimeFormat.DateOnly; break;
                        case "Date and Time": dateTimeMetadata.Format = DateTimeFormat.DateAndTime; break;
                        default: dateTimeMetadata.Format = DateTimeFormat.DateOnly; break;
                    }

                }
                else
                {
                    // This keeps a "Date Only" behaviour paired with the DateOnly format, because
                    // the branch above never runs in that case.
                    dateTimeMetadata.Format = DateTimeFormat.DateOnly;
                }

                var objCreateDateTimeAttributeRequest = new CreateAttributeRequest
                {
                    EntityName = sEntityLogicalName,
                    Attribute = dateTimeMetadata
                };
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    objCreateDateTimeAttributeRequest.SolutionUniqueName = sSolutionUniqueNameGlobal; // Unique solution name of entity
                }
                // The request is sent only after both the behaviour and the format have been
                // settled above.
                objService.Execute(objCreateDateTimeAttributeRequest);
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception e)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + e.Message);
            }
        }

        #endregion

        #region "Currency"

        /// <summary>
        /// Creates a currency (money) attribute. The precision text chooses where precision comes
        /// from, and the optional bounds are parsed as whole numbers.
        /// </summary>
        public static void CreateCurrencyField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sPrecision, string sMinValue, string sMaxValue, string sDescription)
        {
            try
            {

                var moneyAttribute = new MoneyAttributeMetadata
                {
                    SchemaName = sFieldSchemaName,
                    LogicalName = sFieldSchemaName.ToLower(),
                    RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                    DisplayName = new Label(sFieldDisplayName, 1033),
                    Description = new Label(sDescription, 1033)
                };
                if (!String.IsNullOrEmpty(sPrecision))
                {
                    // The two named choices set PrecisionSource to 1 and 2 and leave Precision
                    // unset. Any other text is treated as a fixed count of decimal places with
                    // source 0; for example, "2" gives PrecisionSource 0 and Precision 2, while
                    // non-numeric text throws in int.Parse.
                    if (sPrecision.Equals("Pricing Decimal Precision"))
                    {
                        moneyAttribute.PrecisionSource = 1;
                    }
                    else if (sPrecision.Equals("Currency Precision"))
                    {
                        moneyAttribute.PrecisionSource = 2;
                    }
                    else
                    {
                        moneyAttribute.PrecisionSource = 0;
                        moneyAttribute.Precision = int.Parse(sPrecision);
                    }
                }
                if (!String.IsNullOrEmpty(sMaxValue))
                {
                    // Bounds are parsed as longs and widened, so "1000000" is accepted but "10.50"
                    // throws.
                    moneyAttribute.MaxValue = long.Parse(sMaxValue);
                }
                if (!String.IsNullOrEmpty(sMinValue))
                {
                    moneyAttribute.MinValue = long.Parse(sMinValue);
                }

                var moneyRequest = new CreateAttributeRequest
                {
                    EntityName = sEntityLogicalName,
                    Attribute = moneyAttribute
                };
                // The solution is attached only when one was chosen, using the same placeholder
                // comparison as the other field kinds.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    moneyRequest.SolutionUniqueName = sSolutionUniqueNameGlobal; // Unique solution name of entity
                }
                objService.Execute(moneyRequest);
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception e)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + e.Message);
            }
        }

        #endregion

        #region "Option Field"

        /// <summary>
        /// Creates a two options, option set or multi-select field from a semicolon-separated list
        /// of labels. For the two set types, the attribute is created empty and then filled one
        /// option at a time through InsertOptions.
        /// </summary>
        public static void CreateOptionField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sOptionType, string sOptionValues, string sDescription)
        {
            try
            {
                // For example, "Red; Green;Blue" gives three entries, and each is trimmed where it
                // is used. An empty string still yields one empty entry, so the logged count is 1.
                var strValuesArray = sOptionValues.Split(';');

                sStringBuilderText.AppendLine("For " + sFieldDisplayName + ", Count is :: " + strValuesArray.Length);

                // The starting option value is the text of arrArguments[1] with "0000" appended
                // and then parsed. For example, "10" becomes 100000, while "999999" becomes
                // 9999990000, which exceeds int and throws an OverflowException.
                var iOptionValue = int.Parse(arrArguments[1] + "0000");
                // This is the step added between consecutive option values, also read from the
                // shared arrArguments.
                var iOptionSetDifference = int.Parse(arrArguments[4]);

                BooleanAttributeMetadata objBooleanAttribute = null;
                PicklistAttributeMetadata objPicklistAttributeMetadata = null;
                MultiSelectPicklistAttributeMetadata objMultiSelectPicklist = null;
                // Only the entity name is set here; the switch below supplies the attribute that
                // matches the chosen type.
                var requestAttribute = new CreateAttributeRequest { EntityName = sEntityLogicalName };

                if (!String.IsNullOrEmpty(sOptionType))
                {
                    switch (sOptionType)
                    {
                        // The first label becomes the true option with value 1, and the second
                        // becomes false with value 0. Fewer than two entries throws
                        // IndexOutOfRangeException, and any extra entries are ignored.
                        case "Two Options":
                            objBooleanAttribute = new BooleanAttributeMetadata
                            {
                                SchemaName = sFieldSchemaName,
                                LogicalName = sFieldSchemaName.ToLower(),
                                RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                                DisplayName = new Label(sFieldDisplayName, 1033),
                                Description = new Label(sDescription, 1033)
                            };
                            objBooleanAttribute.OptionSet = new BooleanOptionSetMetadata(
                                new OptionMetadata(new Label(strValuesArray[0].Trim(), 1033), 1),
                                new OptionMetadata(new Label(strValuesArray[1].Trim(), 1033), 0)
                                );
                            requestAttribute.Attribute = objBooleanAttribute;
                            break;
                        // Creates a local picklist with an empty option set. Its options can only
                        // be inserted after Execute has created the attribute.
                        case "Option Set":
                            objPicklistAttributeMetadata = new PicklistAttributeMetadata
                            {
                                SchemaName = sFieldSchemaName,
                                LogicalName = sFieldSchemaName.ToLower(),
                                RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                                OptionSet = new OptionSetMetadata
                                {
                                    IsGlobal = false,
                                    OptionSetType = OptionSetType.Picklist
                                },
                                DisplayName = new Label(sFieldDisplayName, 1033),
                                Description = new Label(sDescription, 1033)
                            };
                            requestAttribute.Attribute = objPicklistAttributeMetadata;
                            break;
                        // This branch is the same as the single-select case but uses
                        // MultiSelectPicklistAttributeMetadata, still with OptionSetType.Picklist.
                        case "MultiSelect Option Set":
                            objMultiSelectPicklist = new MultiSelectPicklistAttributeMetadata
                            {
                                SchemaName = sFieldSchemaName,
                                LogicalName = sFieldSchemaName.ToLower(),
                                RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                                OptionSet = new OptionSetMetadata
                                {
                                    IsGlobal = false,
                                    OptionSetType = OptionSetType.Picklist
                                },
                                DisplayName = new Label(sFieldDisplayName, 1033),
                                Description = new Label(sDescription, 1033)
                            };
                            requestAttribute.Attribute = objMultiSelectPicklist;
                            break;
                        default: break;
                    }
                }

                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    requestAttribute.SolutionUniqueName = sSolutionUniqueNameGlobal; // Unique solution name of entity
                }
                // The attribute must exist before the loop below, because InsertOptions targets it
                // by entity and lowercased logical name.
                objService.Execute(requestAttribute);

                // Two options fields already received their labels at creation, so they are
                // skipped here. For the other types, each label is inserted with the current
                // value, and then the step is added; with a start of 100000 and a step of 1,
                // "Red;Green" gives Red 100000 and Green 100001.
                if (!sOptionType.Equals("Two Options") && !String.IsNullOrEmpty(sOptionValues))
                {
                    foreach (var individualValue in strValuesArray)
                    {
                        InsertOptions(sEntityLogicalName, sFieldSchemaName.ToLower(), individualValue.Trim(), iOptionValue);
                        iOptionValue = iOptionValue + iOptionSetDifference;
                    }
                }

                // This line is reached only after every option insert has succeeded, because a
                // failure in InsertOptions jumps to the catch.
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception e)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + e.Message);
            }
        }

        #endregion

        #region "Lookup Attribute"

        /// <summary>
        /// Creates a lookup field by sending a one-to-many relationship request with the lookup
        /// attribute embedded in it. The method returns true once Execute succeeds, and any failure
        /// surfaces as the wrapped exception instead.
        /// </summary>
        public static bool CreateLookUpField(string sSolutionPrefix, string sEntityLogicalName, string sFieldDisplayName, string sFieldSchemaName, string sFieldRequirementLevel, string sReferencedEntityLogicalName, string sDescription)
        {
            var bResult = false;
            try
            {
                // The referenced entity's primary key attribute becomes the relationship's
                // ReferencedAttribute, so the lookup points at that key.
                var sReferencedAttribute = GetEntityPrimaryKey(sReferencedEntityLogicalName);

                // The associated menu label is the pluralised display name from GetPluralName.
                // Deleting a referenced record only removes the link, and no other action
                // cascades. The relationship schema name strips every occurrence of the prefix
                // from each part and adds it once at the front; for example, prefix "new_",
                // referenced "new_project", entity "new_task" and field "new_ProjectId" give
                // "new_project_task_ProjectId".
                var req = new CreateOneToManyRequest
                {
                    Lookup = new LookupAttributeMetadata
                    {
                        SchemaName = sFieldSchemaName,
                        LogicalName = sFieldSchemaName.ToLower(),
                        RequiredLevel = GetAttributeRequiredLevelProperty(sFieldRequirementLevel),
                        DisplayName = new Label(sFieldDisplayName, 1033),
                        Description = new Label(sDescription, 1033)
                    },
                    OneToManyRelationship = new OneToManyRelationshipMetadata
                    {
                        AssociatedMenuConfiguration = new AssociatedMenuConfiguration
                        {
                            Behavior = AssociatedMenuBehavior.UseCollectionName,
                            Label = new Label(GetPluralName(sFieldDisplayName), 1033)
                        },
                        CascadeConfiguration = new CascadeConfiguration
                        {
                            Delete = CascadeType.RemoveLink,
                            Assign = CascadeType.NoCascade,
                            Merge = CascadeType.NoCascade,
                            Reparent = CascadeType.NoCascade,
                            Share = CascadeType.NoCascade,
                            Unshare = CascadeType.NoCascade
                        },
                        ReferencedEntity = sReferencedEntityLogicalName,
                        ReferencedAttribute = sReferencedAttribute,
                        ReferencingEntity = sEntityLogicalName,
                        SchemaName = sSolutionPrefix + sReferencedEntityLogicalName.Replace(sSolutionPrefix, "") + "_" + sEntityLogicalName.Replace(sSolutionPrefix, "") + "_" + sFieldSchemaName.Replace(sSolutionPrefix, "")
                    },

                };

                // The relationship and its lookup are placed in the chosen solution only when the
                // global differs from the placeholder.
                if (!sSolutionUniqueNameGlobal.Equals("Solution Unique Name is Empty"))
                {
                    req.SolutionUniqueName = sSolutionUniqueNameGlobal; // Unique solution name of entity
                }

                objService.Execute(req);
                // The result is set only after Execute returns, so a thrown error never reaches
                // this assignment.
                bResult = true;
                sStringBuilderText.AppendLine("\t - " + sFieldDisplayName + " attribute has been added to the entity.");
            }
            catch (Exception e)
            {
                // The message is prefixed with CreateLookUpField's signature, matching the other
                // field-creation methods.
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + e.Message);
            }
            return bResult;
        }
        #endregion

        #endregion



    }
}
