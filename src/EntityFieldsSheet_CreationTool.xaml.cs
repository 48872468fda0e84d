/*
 * Reads an Excel workbook that lists the fields to add to an entity and creates each field,
 * creating the entity first when the process type asks for it. Static state selects the path: the
 * process type decides between creating the entity and looking up an existing one, and the entity
 * names for the PDF are stored for later use. Each worksheet whose name matches a known field type
 * is read from row 2 on. Each named row passes a trial limit, a check for an existing field and,
 * for lookups, a relationship check before that type's create method runs. Excel is closed and
 * quit in a finally block, so this also happens on the early return.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Excel = Microsoft.Office.Interop.Excel;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for EntityFieldsSheet_CreationTool.xaml
    /// </summary>
    public partial class GetDataAndCreateEntityFields : Page
    {
        /// <summary>
        /// Creates the entity and its primary field for the entity process types, then each field that
        /// the workbook lists: a worksheet for each field type, named after it, and a field for each row
        /// from row 2 on
        /// </summary>
        public static void GetAndProcessExcelFile()
        {
            Excel.Application objXLApplication = null;
            Excel.Workbook objXLWorkbook = null;
            // The first argument becomes the prefix, so "new" gives "new_". It is passed to the
            // entity and field creators and to the schema name builder.
            string sSolutionPrefix = arrArguments[0] + "_";
            string sEntityLogicalName = string.Empty;
            // A worksheet name must equal one of these strings exactly, with matching case, for
            // the sheet to be read. The same strings are the cases of the switch below.
            string[] arrFieldTypes = { "Single Line of Text", "Multiple Lines of Text", "Whole Number", "Decimal Number", "Floating Point Number",
                                       "Date and Time", "Currency", "Option Set", "Lookup", "Customer" };

            try
            {
                // Both entity process types create the entity before anything else. Any other
                // process type works on an existing entity that was chosen in the UI.
                if (sProcessTypeGlobal.Equals("Entity and Field Creation") || sProcessTypeGlobal.Equals("Entity Creation"))
                {
                    sEntityDisplayNameGlobalForPDF = arrArguments[2];
                    sEntitySchemaNameGlobalForPDF = sEntitySchemaNameGlobal;

                    CreateEntityAndPrimaryField(sSolutionPrefix, arrArguments[2], arrArguments[3]);
                    bUpdateCountInLicenseRecord = true;

                    if (sProcessTypeGlobal.Equals("Entity Creation"))
                    {
                        // Entity Creation ends here. The finally block still runs, but both Excel
                        // references are still null, so nothing is closed.
                        return;
                    }
                    // The lower-cased schema name serves as the logical name, so "new_Project"
                    // gives "new_project".
                    sEntityLogicalName = sEntitySchemaNameGlobal.ToLower();
                }
                else
                {
                    // In Field Creation the combo box shows "Display (logical)", which dictAllEntities
                    // maps back to the logical name of the chosen entity.
                    sEntityLogicalName = dictAllEntities[sEntityOwnershipOrDisplayNameGlobal];
                    // No separate schema name is looked up here, so the logical name fills the
                    // PDF's schema name.
                    sEntitySchemaNameGlobalForPDF = sEntityLogicalName;
                    sEntityDisplayNameGlobalForPDF = RetrieveEntityDisplayName(sEntityLogicalName);
                }

                // AddRange appends the entity's existing attribute names to the static list rather
                // than replacing what is already in it.
                liPresentFieldSchemas.AddRange(GetAllAttributesLogicalName(sEntityLogicalName, objService));

                // Both references are assigned before they are used, so the finally block can
                // close whatever was opened before a failure.
                objXLApplication = new Excel.Application();
                objXLWorkbook = objXLApplication.Workbooks.Open(sExcelFilePathGlobal);

                foreach (Excel.Worksheet objXLWorksheet in objXLWorkbook.Worksheets)
                {
                    // The sheet name is the field type. It selects the create method and appears
                    // in every message about a skipped row.
                    string sFieldType = objXLWorksheet.Name;

                    // A worksheet that is not named after a field type is left alone.
                    if (!arrFieldTypes.Contains(sFieldType))
                    {
                        continue;
                    }

                    // Cells on a range are indexed from the range's top-left cell, so the row and
                    // column numbers below are relative to the used range.
                    Excel.Range objXLRange = objXLWorksheet.UsedRange;
                    // This counter restarts for each sheet, so the trial limit applies per field
                    // type. It counts only named rows: with a limit of 5, the sixth named row in a
                    // sheet is the first one refused, even if blank rows lie between them.
                    int iFieldInSheet = 0;

                    // Row 1 holds the headings; a row without a display name is passed over.
                    for (int iRow = 2; iRow <= objXLRange.Rows.Count; iRow++)
                    {
                        string sFieldDisplayName = GetCellText(objXLRange, iRow, 1);

                        if (string.IsNullOrEmpty(sFieldDisplayName))
                        {
                            continue;
                        }

                        iFieldInSheet++;

                        // A true result means the row is skipped. The message has already been
                        // recorded by the check.
                        if (PreventFieldCreationPerToolLicense(sFieldDisplayName, sFieldType, iFieldInSheet, 5))
                        {
                            continue;
                        }

                        // Column 2 of the row is given to the helper together with the prefix and
                        // the display name to produce the schema name.
                        string sFieldSchemaName = GetFieldSchemaNameToProcess(sSolutionPrefix, sFieldDisplayName, objXLRange, iRow, 2);

                        if (CheckFieldAlreadyCreated(sFieldDisplayName, sFieldSchemaName, sFieldType))
                        {
                            continue;
                        }

                        // A lookup needs a relationship in which the entity in column 4 is referenced
                        // and this entity references it.
                        if (sFieldType.Equals("Lookup") && !(CanEntityBeReferenced(GetCellText(objXLRange, iRow, 4)) && CanEntityBeReferencing(sEntityLogicalName)))
                        {
                            // The logical name in the message is the lower-cased schema name,
                            // matching the form used in the list of existing names.
                            sStringBuilderFieldNotCreated.AppendLine("\t - " + "Field with Display Name \"" + sFieldDisplayName + "\" and Type \"" + sFieldType + "\" will be having Logical Name \"" + sFieldSchemaName.ToLower() + "\". Entity \"" + GetCellText(objXLRange, iRow, 4) + "\" can't be referenced by Entity \"" + sEntityLogicalName + "\" in a relationship, hence it can't be created." + Environment.NewLine);
                            continue;
                        }

                        // Column 3 holds the requirement level. Columns 4 and beyond mean
                        // different things for each type and are passed as raw cell text.
                        string sFieldRequirementLevel = GetCellText(objXLRange, iRow, 3);

                        switch (sFieldType)
                        {
                            case "Single Line of Text":
                                CreateSLOTField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5), GetCellText(objXLRange, iRow, 6));
                                break;
                            case "Multiple Lines of Text":
                                CreateMultiLineTextField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5));
                                break;
                            case "Whole Number":
                                CreateWholeNumberField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5), GetCellText(objXLRange, iRow, 6), GetCellText(objXLRange, iRow, 7));
                                break;
                            case "Decimal Number":
                                CreateDecimalNumberField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5), GetCellText(objXLRange, iRow, 6), GetCellText(objXLRange, iRow, 7));
                                break;
                            case "Floating Point Number":
                                CreateFloatingPointNumberField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5), GetCellText(objXLRange, iRow, 6), GetCellText(objXLRange, iRow, 7));
                                break;
                            case "Date and Time":
                                CreateDateTimeField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5), GetCellText(objXLRange, iRow, 6));
                                break;
                            case "Currency":
                                CreateCurrencyField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5), GetCellText(objXLRange, iRow, 6), GetCellText(objXLRange, iRow, 7));
                                break;
                            case "Option Set":
                                CreateOptionField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5), GetCellText(objXLRange, iRow, 6));
                                break;
                            case "Lookup":
                                CreateLookUpField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4), GetCellText(objXLRange, iRow, 5));
                                break;
                            case "Customer":
                                CreateCustomerField(sSolutionPrefix, sEntityLogicalName, sFieldDisplayName, sFieldSchemaName, sFieldRequirementLevel, GetCellText(objXLRange, iRow, 4));
                                break;
                        }

                        // The new schema name joins the present ones, so a later row with the same
                        // name is reported instead of failing on the server.
                        liPresentFieldSchemas.Add(sFieldSchemaName.ToLower());
                        // The flag is set after each row that reaches the switch.
                        bUpdateCountInLicenseRecord = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The rethrown message starts with the method signature, for example "Void
                // GetAndProcessExcelFile() :: " followed by the inner message. Only the message
                // text is carried over.
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
            finally
            {
                // The null checks cover failures that happen before Excel or the workbook was
                // opened.
                if (objXLWorkbook != null)
                {
                    objXLWorkbook.Close();
                }
                if (objXLApplication != null)
                {
                    objXLApplication.Quit();
                }
            }
        }

        /// <summary>
        /// Reads a cell of the sheet as text: a number 100 gives "100", an empty cell an empty string
        /// </summary>
        private static string GetCellText(Excel.Range objXLRange, int iRowToProcess, int iColumnToProcess)
        {
            // Value2 returns numbers as doubles and dates as serial numbers rather than DateTime.
            // A number cell holding 100 gives "100", and an empty cell's null becomes an empty
            // string through Convert.ToString(object).
            return Convert.ToString((object)objXLRange.Cells[iRowToProcess, iColumnToProcess].Value2);
        }

        /// <summary>
        /// Prevents a field from being created when the trial limit of fields per data type is exceeded
        /// </summary>
        public static bool PreventFieldCreationPerToolLicense(string sFieldDisplayName, string sFieldType, int iRowInProcess, int iRowCountForTrail)
        {
            bool isFieldAddedBasedOnProcessingLimit = false;

            try
            {
                // The limit applies only when the status equals "trial active" exactly.
                // iRowInProcess is the count of named fields in the sheet, not the sheet row. The
                // message states 5 whatever iRowCountForTrail is.
                if (sEntityCreationStatusCheck.Equals("trial active") && iRowInProcess > iRowCountForTrail)
                {
                    sStringBuilderFieldNotCreated.AppendLine("\t - For trial version you can only process a maximum of 5 fields per type. " +
                                                             "Hence, Field with Display Name \"" + sFieldDisplayName + "\" and Type \"" + sFieldType + "\" won't be created." + Environment.NewLine);
                    isFieldAddedBasedOnProcessingLimit = true;
                }

            }
            catch (Exception ex)
            {
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }

            // True tells the caller to skip the field.
            return isFieldAddedBasedOnProcessingLimit;
        }


        /// <summary>
        /// Checks whether the excel sheet can be opened before processing
        /// </summary>
        private static bool ProcessExcelAndOpenWithoutError(string sFileLocation)
        {
            bool isFileOpenSuccess = false;
            try
            {
                // FileMode.Open with the default access and sharing asks for exclusive read-write
                // access. The open therefore fails while another process holds the file, and it
                // also fails when the file is missing, because FileNotFoundException is an
                // IOException.
                using (FileStream fileStream = System.IO.File.Open(sFileLocation, FileMode.Open))
                {
                    fileStream.Dispose();
                    fileStream.Close();
                    isFileOpenSuccess = true;
                }
            }
            catch (IOException)
            {
            }

            // False means an IOException was caught. Other exceptions, such as
            // UnauthorizedAccessException, are not IOExceptions and reach the caller.
            return isFileOpenSuccess;
        }
    }
}
