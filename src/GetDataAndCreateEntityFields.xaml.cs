/*
 * Builds a WPF page that collects settings for a new or existing entity and its fields, then
 * drives their creation in a Dynamics CRM organisation through the IOrganizationService passed to
 * the constructor. When the publisher combo box loads, solutions and publishers are fetched and
 * cached in lists and dictionaries; choosing a solution then looks up its unique name and its
 * publisher's prefixes to fill the prefix text boxes. The create click copies the form into static
 * fields, validates them, checks the Excel file and the trial or licence status, confirms the
 * caller with WhoAmI and checks that the schema name is free. It then runs PerformOperations and
 * opens the log page. The static fields carry values between these steps and outlive the page
 * instance, so each click resets them first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Crm.Sdk.Messages; // in Microsoft.Crm.Sdk.Proxy.dll
using Microsoft.Xrm.Sdk; // in Microsoft.Xrm.Sdk.dll
using Microsoft.Xrm.Sdk.Client; // in Microsoft.Xrm.Sdk.dll
using Microsoft.Xrm.Sdk.Messages; // in Microsoft.Xrm.Sdk.dll
using Microsoft.Xrm.Sdk.Query; // in Microsoft.Xrm.Sdk.dll
using Microsoft.Xrm.Sdk.Metadata; // in Microsoft.Xrm.Sdk.dll
using Microsoft.Xrm.Sdk.Metadata.Query; // in Microsoft.Xrm.Sdk.dll
using Microsoft.Xrm.Sdk.WebServiceClient; // in Microsoft.Xrm.Sdk.dll
using Microsoft.Win32;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for GetDataAndCreateEntityFields.xaml
    /// </summary>
    public partial class GetDataAndCreateEntityFields : Page
    {
        #region Global Declared Variable
        /// <summary>
        /// Distinct publisher id strings, added while the publisher combo box loads.
        /// </summary>
        List<string> liPublisherData = new List<string>();
        /// <summary>
        /// Solution display texts of the form "friendly name (Unique Name: unique)". This list is
        /// sorted and becomes the combo box's items.
        /// </summary>
        List<string> liSolutionData = new List<string>();
        /// <summary>
        /// Unique names of the solutions already added. It serves only to stop a second solution
        /// with the same unique name from being listed; lookups by the selected item go through
        /// dictSolutionData.
        /// </summary>
        List<string> liSolutionDataUniqueName = new List<string>();
        /// <summary>
        /// Maps a publisher id string to "customizationprefix::customizationoptionvalueprefix", for
        /// example "new::10000".
        /// </summary>
        Dictionary<string, string> dictPublisherData = new Dictionary<string, string>();
        /// <summary>
        /// Maps a solution display text to "uniquename::publisher id". The id half is the key into
        /// dictPublisherData.
        /// </summary>
        Dictionary<string, string> dictSolutionData = new Dictionary<string, string>();
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public GetDataAndCreateEntityFields()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="objServiceReceived">
        /// Service Received to make connection
        /// </param>
        public GetDataAndCreateEntityFields(IOrganizationService objServiceReceived)
        {
            // A failure while building the page is only shown in a message box, so the page can
            // still appear with controls that were not created.
            try
            {
                // The service is kept so that the Loaded and click handlers can query and change
                // the organisation later.
                objService = objServiceReceived;
                InitializeComponent();
            }
            catch (Exception objException)
            {
                // The exception is reduced to its message here, and the constructor returns
                // normally.
                MessageBox.Show(objException.Message);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="objServiceReceived">
        /// Service Received to make connection
        /// </param>
        /// <param name="sCRMURLReceived">
        /// Organization URL of the environment on which entities are to be created
        /// </param>
        /// <param name="sEntityCreationStatusCheckReceived">
        /// Status of the trial/License given for use
        /// </param>
        public GetDataAndCreateEntityFields(IOrganizationService objServiceReceived, string sCRMURLReceived, string sEntityCreationStatusCheckReceived)
        {
            try
            {
                objService = objServiceReceived;
                sCRMURL = sCRMURLReceived;
                // The status goes into a static field so the static
                // GetStatusEFCTRegistrationRecord and later clicks can read it. A page constructed
                // later overwrites it for every instance.
                GetDataAndCreateEntityFields.sEntityCreationStatusCheck = sEntityCreationStatusCheckReceived;
                InitializeComponent();

                // Displaying the appropriate message if the registration process can be done or not
                if (sEntityCreationStatusCheck.Equals("trial active do not allow create"))
                {
                    MessageBox.Show("The entity creation/updation limit of your Organization for the trial version has been consumed.");
                    label_ExcelFilePath.Visibility = Visibility.Hidden;
                    button_CreateEntity.Visibility = Visibility.Hidden;
                    label_ShowHideCreateEntity.Visibility = Visibility.Visible;
                    label_ShowHideCreateEntity.Content = "The entity creation/updation limit for the trial version has been consumed.";

                    
                }
                else
                {
                    // In both branches the path label starts hidden. Only a valid .xlsx pick in
                    // button_ChooseFile_Click makes it visible.
                    label_ExcelFilePath.Visibility = Visibility.Hidden;
                }
                // Empties the entity name lists and the solution lists so that the publisher combo
                // box's Loaded handler fills them from nothing.
                liAllEntitiesDisplayName.Clear();
                liAllEntitiesLogicalName.Clear();
                liSolutionData.Clear();
                liSolutionDataUniqueName.Clear();
            }

            catch (Exception objException)
            {
                MessageBox.Show(objException.Message);
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Static check of the stored status, returning true only when it is none of the three
        /// known refusal strings. For "trial active do not allow create" it shows a message; for
        /// "trial expired" or "license expired" it moves the passed page to a new GetDetails page.
        /// In every refused case it hides the create button and the file controls and shows the
        /// status label. For example, "license expired" navigates away and returns false, so the
        /// click stops before any call that changes the organisation.
        /// </summary>
        public static bool GetStatusEFCTRegistrationRecord(GetDataAndCreateEntityFields objGetDACEFields)
        {
            bool bIsAllowed = false;
            try
            {
                if (GetDataAndCreateEntityFields.sEntityCreationStatusCheck.Equals("trial active do not allow create"))
                {
                    MessageBox.Show("The entity creation/updation limit of your Organization for the trial version has been crossed.");
                    objGetDACEFields.label_ShowHideCreateEntity.Content = "The entity creation/updation limit for the trial version has been consumed.";
                }
                else if (GetDataAndCreateEntityFields.sEntityCreationStatusCheck.Equals("trial expired") || GetDataAndCreateEntityFields.sEntityCreationStatusCheck.Equals("license expired"))
                {
                    GetDetails objGetDetails = new GetDetails();
                    objGetDACEFields.NavigationService.Navigate(objGetDetails);
                }
                else
                {
                    bIsAllowed = true;
                }

                if (!bIsAllowed)
                {
                    objGetDACEFields.button_CreateEntity.Visibility = Visibility.Hidden;
                    objGetDACEFields.label_ExcelFilePath.Visibility = Visibility.Hidden;
                    objGetDACEFields.textBox_ExcelFilePath.Visibility = Visibility.Hidden;
                    objGetDACEFields.label_ShowHideCreateEntity.Visibility = Visibility.Visible;
                }
            }
            catch (Exception objException)
            {
                // The rethrow keeps only the message and drops the original exception type and
                // stack trace. The calling click handler shows that message.
                throw new Exception(objException.Message);
            }

            return bIsAllowed;
        }


        /// <summary>
        /// Action to be performed when button_CreateEntity is clicked
        /// </summary>
        /// <param name="objSender">Represents the object on which the event handler is implemented on</param>
        /// <param name="objEvent">Contains the event detais for the RoutedEventHandler</param>
        private void button_CreateEntity_Click(object objSender, RoutedEventArgs objEvent)
        {
            // Every failure in the click ends in the single catch below: a validation message, an
            // open file, a null combo box selection or a service error. The user then sees one
            // error box, and nothing after the failing step runs.
            try
            {
                // Clears the log builders and the static names left over from an earlier click, so
                // a second run does not append to the previous log or reuse an old schema name.
                liPresentFieldSchemas.Clear();
                sStringBuilderText.Clear();
                sStringBuilderFieldNotCreated.Clear();
                GetDataAndCreateEntityFields.sEntitySchemaNameGlobal = string.Empty;
                GetDataAndCreateEntityFields.sPrimaryFieldSchemaNameGlobal = string.Empty;
                GetDataAndCreateEntityFields.sPrimaryFieldRequirementGlobal = string.Empty;
                GetDataAndCreateEntityFields.sPrimaryFieldLengthGlobal = string.Empty;
                Guid gUserID = Guid.Empty;

                string sEntityDisplayName = textBox_EntityDisplayName.Text;
                string sPrimaryFieldDisplayName = textBox_PrimaryFieldDiplayName.Text;
                string sOptionSetDifference = textBox_OptionSetDifference.Text;
                string sExcelFilePath = textBox_ExcelFilePath.Text;

                // These statics must be set before IsAllowedToCreate, which reads the two schema
                // names from them rather than from its parameters.
                GetDataAndCreateEntityFields.sEntitySchemaNameGlobal = textBox_EntityLogicalName.Text;
                GetDataAndCreateEntityFields.sPrimaryFieldSchemaNameGlobal = textBox_PrimaryFieldLogicalName.Text;
                GetDataAndCreateEntityFields.sPrimaryFieldLengthGlobal = textBox_PrimaryFieldLength.Text;
                GetDataAndCreateEntityFields.sExcelFilePathGlobal = sExcelFilePath;

                // ComboBoxItem.ToString gives the type name, a colon and the content. Stripping
                // the prefix leaves the content, for example
                // "System.Windows.Controls.ComboBoxItem: Entity Creation" becomes "Entity
                // Creation". A combo box with no selection gives a null SelectedValue, and
                // ToString then throws.
                GetDataAndCreateEntityFields.sPrimaryFieldRequirementGlobal = comboBox_PrimaryFieldRequirement.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                string sProcessType = comboBox_CreationUpdation.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "");
                GetDataAndCreateEntityFields.sProcessTypeGlobal = sProcessType;
                // Ownership is cleaned the same way and stored in the static
                // ownership-or-display-name field.
                string sEntityOwnership = comboBox_EntityOwnership.SelectedValue.ToString();
                sEntityOwnership = sEntityOwnership.Replace("System.Windows.Controls.ComboBoxItem: ", "");
                GetDataAndCreateEntityFields.sEntityOwnershipOrDisplayNameGlobal = sEntityOwnership;

                // The required values are checked first, then, for the process types that use a
                // file, the file is checked for being open, then the trial or licence status; each
                // failure stops before any call that changes the organisation.
                if (IsAllowedToCreate(sProcessType, sEntityOwnership, sEntityDisplayName, sPrimaryFieldDisplayName, sOptionSetDifference, sExcelFilePath))
                {
                    // Short-circuit order: the file check runs for every process type except
                    // "Entity Creation", so "Field Creation" and "Entity and Field Creation" stop
                    // here when the file call reports false.
                    if (!GetDataAndCreateEntityFields.sProcessTypeGlobal.Equals("Entity Creation") && !ProcessExcelAndOpenWithoutError(GetDataAndCreateEntityFields.sExcelFilePathGlobal))
                    {
                        throw new Exception(string.Format("File at location \"{0}\" is opened." + Environment.NewLine + "Please close it and try again.", GetDataAndCreateEntityFields.sExcelFilePathGlobal));
                    }

                    if (GetDataAndCreateEntityFields.GetStatusEFCTRegistrationRecord(this))
                    {
                        // WhoAmI is the first call to the organisation in this handler. An empty
                        // user id ends the click silently, with no message and no navigation.
                        gUserID = ((WhoAmIResponse)objService.Execute(new WhoAmIRequest())).UserId;
                        if (gUserID.Equals(Guid.Empty))
                        {
                            return;
                        }

                        // The positions in this array are fixed; index 0, the solution prefix, is
                        // read just below to build the schema name.
                        string[] arrArgs = {textBox_SolutionPrefix.Text,
                                    textBox_OptionSetPrefix.Text,
                                    sEntityDisplayName,
                                    sPrimaryFieldDisplayName,
                                    sOptionSetDifference,
                                    sExcelFilePath};

                        // IsChecked is a nullable bool, and an indeterminate state is passed on as
                        // null.
                        bool? bPublish = checkBox_PublishEntity.IsChecked;
                        bool? bIsActivityEntity = checkBox_IsActivityEntity.IsChecked;
                        bool? bIsDisplayInActivityMenu = checkBox_DisplayInActivityMenu.IsChecked;

                        // The arguments and flags are kept in static fields, which outlive this
                        // page instance.
                        GetDataAndCreateEntityFields.arrArguments = arrArgs;
                        GetDataAndCreateEntityFields.bPublishGlobal = bPublish;
                        GetDataAndCreateEntityFields.bIsActivityEntityGlobal = bIsActivityEntity;
                        GetDataAndCreateEntityFields.bIsDisplayInActivityMenuGlobal = bIsDisplayInActivityMenu;

                        if (GetDataAndCreateEntityFields.sProcessTypeGlobal.Equals("Entity and Field Creation") || GetDataAndCreateEntityFields.sProcessTypeGlobal.Equals("Entity Creation"))
                        {
                            // Builds the full schema name from the lowercased solution prefix, an
                            // underscore and the typed name with spaces removed, then passes it
                            // through GetValueInFormat. For example, prefix "New" and name "My
                            // Entity" give "new_MyEntity" before formatting. The typed part keeps
                            // its case.
                            GetDataAndCreateEntityFields.sEntitySchemaNameGlobal = GetValueInFormat(arrArgs[0].ToLower() + "_" + GetDataAndCreateEntityFields.sEntitySchemaNameGlobal.Replace(" ", ""));

                            // On a clash the handler returns before PerformOperations, so nothing
                            // is created. The prefixed name stays in the static field until the
                            // next click resets it.
                            if (IsEntityLogicalNameAlreadyExists(GetDataAndCreateEntityFields.sEntitySchemaNameGlobal))
                            {
                                MessageBox.Show("Entity with Schema Name " + GetDataAndCreateEntityFields.sEntitySchemaNameGlobal +
                                                " is already present. Can't create entity with same Schema Name." + Environment.NewLine +
                                                "Please provide a valid Schema Name.",
                                                "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }
                        }

                        // When PerformOperations returns, the text it accumulated in
                        // sStringBuilderText is handed to the log page below.
                        PerformOperations();

                        EntityFieldCreationLogs objEntityFieldCreationLogs = new EntityFieldCreationLogs(objService, GetDataAndCreateEntityFields.sStringBuilderText, false);
                        NavigationService.Navigate(objEntityFieldCreationLogs);
                    }
                }
            }
            catch (Exception objException)
            {
                // Marking the event handled stops the routed Click event from bubbling further
                // after the error box.
                MessageBox.Show(objException.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }

        }
        
        /// <summary>
        /// Function to check if all the required values are filled or not for the given process type
        /// </summary>
        /// <param name="sProcessType">Process Type Value Entered</param>
        /// <param name="sEntityOwnership">Entity Ownership</param>
        /// <param name="sEntityDisplayName">Value entered as Entity Display Name</param>
        /// <param name="sPrimaryFieldDisplayName">Value entered as Primary Field Display Name</param>
        /// <param name="sOptionSetDifference">Value of Option Set Difference</param>
        /// <param name="sExcelFilePath">Excel File Path Entered</param>
        /// <returns>
        /// Boolean Value :
        /// returns true if all the required values are filled for the process type
        /// returns false if all the required values are not filled
        /// </returns>
        public static bool IsAllowedToCreate(string sProcessType, string sEntityOwnership, string sEntityDisplayName, string sPrimaryFieldDisplayName, string sOptionSetDifference, string sExcelFilePath)
        {
            // Never returns false: it returns true or throws an exception naming every empty
            // value. A process type other than the three listed passes with no checks. It reads
            // the schema names from the static fields, so the caller must set them first. The
            // trailing ", " is cut off; for example, an empty display name and file give "Entity
            // Display Name, Excel File, " and the message ends "Entity Display Name, Excel File".
            // The primary field length is not checked here.
            try
            {
                string sEmptyValueMessage = string.Empty;
                // Entity and field creation needs all six values.
                if (sProcessType.Equals("Entity and Field Creation"))
                {
                    if (string.IsNullOrEmpty(sEntityDisplayName))
                    {
                        sEmptyValueMessage += "Entity Display Name, ";
                    }

                    if (string.IsNullOrEmpty(GetDataAndCreateEntityFields.sEntitySchemaNameGlobal))
                    {
                        sEmptyValueMessage += "Entity Schema Name, ";
                    }

                    if (string.IsNullOrEmpty(sPrimaryFieldDisplayName))
                    {
                        sEmptyValueMessage += "Primary Field Display Name, ";
                    }

                    if (string.IsNullOrEmpty(GetDataAndCreateEntityFields.sPrimaryFieldSchemaNameGlobal))
                    {
                        sEmptyValueMessage += "Primary Field Schema Name, ";
                    }

                    if (string.IsNullOrEmpty(sOptionSetDifference))
                    {
                        sEmptyValueMessage += "Option Set Difference, ";
                    }

                    if (string.IsNullOrEmpty(sExcelFilePath))
                    {
                        sEmptyValueMessage += "Excel File, ";
                    }
                }
                else if (sProcessType.Equals("Entity Creation"))
                {
                    if (string.IsNullOrEmpty(sEntityDisplayName))
                    {
                        sEmptyValueMessage += "Entity Display Name, ";
                    }

                    if (string.IsNullOrEmpty(GetDataAndCreateEntityFields.sEntitySchemaNameGlobal))
                    {
                        sEmptyValueMessage += "Entity Schema Name, ";
                    }

                    if (string.IsNullOrEmpty(sPrimaryFieldDisplayName))
                    {
                        sEmptyValueMessage += "Primary Field Display Name, ";
                    }

                    if (string.IsNullOrEmpty(GetDataAndCreateEntityFields.sPrimaryFieldSchemaNameGlobal))
                    {
                        sEmptyValueMessage += "Primary Field Schema Name, ";
                    }
                }
                else if (sProcessType.Equals("Field Creation"))
                {
                    if (string.IsNullOrEmpty(sOptionSetDifference))
                    {
                        sEmptyValueMessage += "Option Set Difference, ";
                    }

                    if (string.IsNullOrEmpty(sExcelFilePath))
                    {
                        sEmptyValueMessage += "Excel File, ";
                    }
                }

                if (!string.IsNullOrEmpty(sEmptyValueMessage))
                {
                    // Substring removes the last two characters, which are always the ", " added
                    // after the final missing name.
                    throw new Exception("Please provide Value(s) for: " + sEmptyValueMessage.Substring(0, sEmptyValueMessage.Length - 2));
                }

                return true;
            }
            catch (Exception objException)
            {
                // As in the status check, only the message survives the rethrow, and the click
                // handler displays it.
                throw new Exception(objException.Message);
            }
        }

        /// <summary>
        /// Action to be performed when button_ChooseFile is clicked.
        /// </summary>
        /// <param name="objSender">Represents the object on which the event handler is implemented on</param>
        /// <param name="objEvent">Contains the event detais for the RoutedEventHandler</param>
        private void button_ChooseFile_Click(object objSender, RoutedEventArgs objEvent)
        {
            // The dialog sets no filter, so any file can be chosen; the extension is checked after
            // the pick.
            OpenFileDialog objOpenFileDialog = new OpenFileDialog();
            Nullable<bool> bResult = false;
            try
            {
                objOpenFileDialog.DefaultExt = ".xlsx";
                objOpenFileDialog.FileName = "Document";
                bResult = objOpenFileDialog.ShowDialog();

                // ShowDialog returns a nullable bool. Cancel or close gives false, which leaves
                // any previously chosen path in place.
                if (bResult == true)
                {
                    // EndsWith is case-sensitive, so "Book.XLSX" is rejected just like a non-Excel
                    // file.
                    if (objOpenFileDialog.FileName.EndsWith(".xlsx"))
                    {
                        string sFileName = objOpenFileDialog.FileName;
                        label_ExcelFilePath.Visibility = Visibility.Visible;
                        textBox_ExcelFilePath.Visibility = Visibility.Visible;
                        textBox_ExcelFilePath.Text = sFileName;
                    }
                    else
                    {
                        // A wrong pick clears and hides the path, so the click cannot use a stale
                        // file, and then throws to show the format message.
                        textBox_ExcelFilePath.Text = string.Empty;
                        label_ExcelFilePath.Visibility = Visibility.Hidden;
                        textBox_ExcelFilePath.Visibility = Visibility.Hidden;
                        throw new Exception("Please Select a Valid Excel File of format \".xlsx\"");
                    }
                }
            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }
        }

        /// <summary>
        /// Action to check if the numerical values i.e. option set should only contain numerical values
        /// </summary>
        /// <param name="objSender">Represents the object on which the event handler is implemented on</param>
        /// <param name="objEvent">Contains the event detais for the TextCompositionEventHandler</param>
        private void PreviewTextInput(object objSender, System.Windows.Input.TextCompositionEventArgs objEvent)
        {
            try
            {
                // The pattern matches any run of characters that are not digits. Setting Handled
                // to true discards the typed text, so "7" is accepted while "-", "." or "a" are
                // dropped.
                objEvent.Handled = new System.Text.RegularExpressions.Regex("[^0-9]+").IsMatch(objEvent.Text);
            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message);
            }
        }

        /// <summary>
        /// Action to perform when Is Activity Entity Check Box is Checked/Unchecked
        /// </summary>
        /// <param name="objSender">Represents the object on which the event handler is implemented on</param>
        /// <param name="objEvent">Contains the event detais for the RoutedEventArgs</param>
        private void IsActivityEntityCheckBoxChanged(object objSender, RoutedEventArgs objEvent)
        {
            try
            {
                // Comparing the nullable IsChecked with true sends both unchecked and
                // indeterminate states to the else branch.
                if (checkBox_IsActivityEntity.IsChecked.Equals(true))
                {
                    // An activity entity gets a fixed primary field: "Subject", length 400,
                    // requirement index 1, and ownership reset to index 0 and hidden, with the
                    // activity menu controls shown. Checking the menu box here raises Checked, not
                    // Unchecked, so the confirmation prompt does not appear.
                    checkBox_DisplayInActivityMenu.IsChecked = true;
                    textBox_PrimaryFieldDiplayName.Text = "Subject";
                    textBox_PrimaryFieldDiplayName.IsReadOnly = true;
                    textBox_PrimaryFieldDiplayName.IsEnabled = false;
                    textBox_PrimaryFieldLogicalName.Text = "Subject";
                    textBox_PrimaryFieldLogicalName.IsReadOnly = true;
                    textBox_PrimaryFieldLogicalName.IsEnabled = false;
                    comboBox_PrimaryFieldRequirement.SelectedIndex = 1;
                    comboBox_PrimaryFieldRequirement.IsEnabled = false;
                    textBox_PrimaryFieldLength.Text = "400";
                    textBox_PrimaryFieldLength.IsReadOnly = true;
                    textBox_PrimaryFieldLength.IsEnabled = false;
                    label_EntityOwnership.Visibility = Visibility.Hidden;
                    comboBox_EntityOwnership.Visibility = Visibility.Hidden;
                    comboBox_EntityOwnership.SelectedIndex = 0;
                    label_DisplayInActivityMenu.Visibility = Visibility.Visible;
                    textbox_DisplayInActivityMenu.Visibility = Visibility.Visible;
                    checkBox_DisplayInActivityMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    // Unticking clears both primary field names, restores length 100 and
                    // requirement index 0, and shows ownership again. The menu check box is only
                    // hidden; its checked state is left as it was, and the create click still
                    // reads it.
                    textBox_PrimaryFieldDiplayName.Text = string.Empty;
                    textBox_PrimaryFieldDiplayName.IsReadOnly = false;
                    textBox_PrimaryFieldDiplayName.IsEnabled = true;
                    textBox_PrimaryFieldLogicalName.Text = string.Empty;
                    textBox_PrimaryFieldLogicalName.IsReadOnly = false;
                    textBox_PrimaryFieldLogicalName.IsEnabled = true;
                    comboBox_PrimaryFieldRequirement.SelectedIndex = 0;
                    comboBox_PrimaryFieldRequirement.IsEnabled = true;
                    textBox_PrimaryFieldLength.Text = "100";
                    textBox_PrimaryFieldLength.IsReadOnly = false;
                    textBox_PrimaryFieldLength.IsEnabled = true;
                    label_EntityOwnership.Visibility = Visibility.Visible;
                    comboBox_EntityOwnership.Visibility = Visibility.Visible;
                    label_DisplayInActivityMenu.Visibility = Visibility.Hidden;
                    textbox_DisplayInActivityMenu.Visibility = Visibility.Hidden;
                    checkBox_DisplayInActivityMenu.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception objException)
            {

                MessageBox.Show(objException.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }
        }

        /// <summary>
        /// Action to perform when Activity Menu Check Box is Unchecked
        /// </summary>
        /// <param name="objSender">Represents the object on which the event handler is implemented on</param>
        /// <param name="objEvent">Contains the event detais for the RoutedEventArgs</param>
        private void ActivityMenuCheckBoxUnchecked(object objSender, RoutedEventArgs objEvent)
        {
            try
            {
                // Confirms the untick. OK leaves the box unchecked; Cancel checks it again.
                // Re-checking raises Checked rather than Unchecked, so the prompt does not repeat.
                if (MessageBox.Show("This type of activity will no longer be included as an option in menus to create activities in the application." +
                                    " Do you want to continue?",
                                    "Confirmation",
                                    MessageBoxButton.OKCancel, MessageBoxImage.Question).Equals(MessageBoxResult.OK))
                {
                    checkBox_DisplayInActivityMenu.IsChecked = false;
                }
                else
                {
                    checkBox_DisplayInActivityMenu.IsChecked = true;
                }
            }
            catch (Exception objException)
            {

                MessageBox.Show(objException.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }
        }
        #endregion

        private void comboBox_Publisher_Loaded(object objSender, RoutedEventArgs objEvent)
        {
            // Runs SetEntityOwnershipAndSelectEntities first; if that throws, no solutions are
            // loaded. A solution is listed only when it has both a friendly name and a unique
            // name. For example, "Default Solution" with "Default" is shown as "Default Solution
            // (Unique Name: Default)" and maps to "Default::" followed by its publisher id. The
            // Contains and ContainsKey checks keep a repeated Loaded event from adding duplicates.
            try
            {
                SetEntityOwnershipAndSelectEntities();
                string sSolutionName = string.Empty;
                string sPublisherID = string.Empty;
                string sSolutionValue = string.Empty;
                string sPublisherPrefixes = string.Empty;
                string sSolutionUniqueName = string.Empty;
                
                EntityCollection objPublisherData = GetPublishers();
                foreach (Entity objEntity in GetSolutions().Entities)
                {
                    sSolutionName = objEntity.Attributes.Contains("friendlyname") ? objEntity.GetAttributeValue<string>("friendlyname") : "Solution Name is Empty";
                    sSolutionUniqueName = objEntity.Attributes.Contains("uniquename") ? objEntity.GetAttributeValue<string>("uniquename") : "Solution Unique Name is Empty";
                    if (!sSolutionName.Equals("Solution Name is Empty") && !sSolutionUniqueName.Equals("Solution Unique Name is Empty"))
                    {
                        sSolutionName = sSolutionName + " (Unique Name: " + sSolutionUniqueName + ")";
                        if ((!(liSolutionData.Contains(sSolutionName))) && (!(liSolutionDataUniqueName.Contains(sSolutionUniqueName))))
                        {
                            liSolutionData.Add(sSolutionName);
                            liSolutionDataUniqueName.Add(sSolutionUniqueName);

                        }

                        if (!(dictSolutionData.ContainsKey(sSolutionName)))
                        {
                            // A solution without a publisherid gives a null reference, so reading
                            // Id throws. The catch then aborts the whole load, leaving the combo
                            // box without items.
                            sSolutionValue = sSolutionUniqueName + "::" + objEntity.GetAttributeValue<EntityReference>("publisherid").Id.ToString();
                            dictSolutionData.Add(sSolutionName, sSolutionValue);
                        }
                    }
                }

                // Keys use Guid.ToString, the same format as the EntityReference id stored in
                // dictSolutionData, so the selection handler's lookup matches. A missing option
                // value prefix reads as 0.
                foreach (Entity objEntity in objPublisherData.Entities)
                {
                    sPublisherID = objEntity.Id.ToString();
                    if (!(liPublisherData.Contains(sPublisherID)))
                    {
                        liPublisherData.Add(sPublisherID);
                    }

                    if (!(dictPublisherData.ContainsKey(sPublisherID)))
                    {
                        sPublisherPrefixes = objEntity.GetAttributeValue<string>("customizationprefix") + "::" + objEntity.GetAttributeValue<int>("customizationoptionvalueprefix").ToString();
                        dictPublisherData.Add(sPublisherID, sPublisherPrefixes);
                    }
                }
                // Only the display list is sorted; the dictionaries are keyed by text, so order
                // does not matter to them. Setting the items and index 0 next raises
                // SelectionChanged, which fills the prefix boxes from the dictionaries built
                // above.
                liSolutionData.Sort();

                (objSender as ComboBox).ItemsSource = liSolutionData;
                (objSender as ComboBox).SelectedIndex = 0;
            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }
        }

        private void comboBox_Publisher_SelectionChanged(object objSender, SelectionChangedEventArgs objEvent)
        {
            string[] sSolutionValues = null;
            string[] sPublisherPrefixes = null;
            try
            {
                // The prefix boxes are cleared first, so a solution whose publisher is not cached
                // leaves them empty rather than showing the previous publisher's prefixes.
                textBox_SolutionPrefix.Text = string.Empty;
                textBox_OptionSetPrefix.Text = string.Empty;
                textBox_SolutionPrefixCopyELN.Text = string.Empty;
                textBox_SolutionPrefixCopyPFLN.Text = string.Empty;

                // A null selection makes ContainsKey throw, and the catch shows it as a message.
                string sSelectedSolution = (objSender as ComboBox).SelectedItem as string;
                if(dictSolutionData.ContainsKey(sSelectedSolution))
                {
                    // "::" is reduced to ":" and then split, so "new_sol::<id>" becomes the unique
                    // name and the publisher id. A colon inside a value would shift these
                    // positions.
                    sSolutionValues = dictSolutionData[sSelectedSolution].Replace("::", ":").Split(':');
                    // The static unique name changes only when the selection is found; otherwise
                    // it keeps the earlier solution's value.
                    GetDataAndCreateEntityFields.sSolutionUniqueNameGlobal = sSolutionValues[0];
                    if (dictPublisherData.ContainsKey(sSolutionValues[1]))
                    {
                        // For example, "new::10000" gives the solution prefix "new" and the option
                        // set prefix "10000". The two copy boxes show "new_" in front of the
                        // entity and primary field logical names.
                        sPublisherPrefixes = dictPublisherData[sSolutionValues[1]].Replace("::", ":").Split(':');

                        textBox_SolutionPrefix.Text = sPublisherPrefixes[0];
                        textBox_OptionSetPrefix.Text = sPublisherPrefixes[1];
                        textBox_SolutionPrefixCopyELN.Text = sPublisherPrefixes[0] + "_";
                        textBox_SolutionPrefixCopyPFLN.Text = sPublisherPrefixes[0] + "_";
                    }
                }



            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message);
            }
        }
    }
}
