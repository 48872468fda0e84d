/*
 * Drives a WPF page that creates entities and fields through the Dynamics CRM organization
 * service. Changing the process type reshapes the form, and typed names and numbers are normalised
 * as each box loses focus. At load, the page fills shared lists with customizable entities, and
 * helpers fetch unmanaged solutions and writable publishers. The static helpers share class-level
 * state: objService for server calls, the entity lists and dictionary, and the report builders
 * sStringBuilderText and sStringBuilderFieldNotCreated. PerformOperations runs a job end to end:
 * it calls GetAndProcessExcelFile, may publish, completes the report, creates an audit record,
 * attaches the Excel file and a generated PDF log to it as notes, and reports the elapsed time.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using iTextSharp.text;
using iTextSharp.text.pdf;

using System.Windows.Navigation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

using System.IO;

namespace TestWpfApplication
{
    public partial class GetDataAndCreateEntityFields : Page
    {
        /// <summary>
        /// Reshapes the form for the chosen process type. The two entity-creating types show the
        /// entity and primary-field inputs and fill the ownership combo with ownership choices.
        /// Field Creation hides those inputs, unchecks the activity box and turns the same combo
        /// into an entity picker. A control's visibility is only assigned when IsVisible disagrees
        /// with the target state. Any exception is shown in a message box prefixed with the handler
        /// name.
        /// </summary>
        private void comboBox_CreationUpdation_SelectionChanged(object objSender, SelectionChangedEventArgs objEvent)
        {
            try
            {
                string sProcessTypeText = comboBox_CreationUpdation.Text;
                // SelectedValue of a combo built from ComboBoxItem elements converts to the type
                // name, a colon and the content, so stripping that prefix leaves the item text.
                // For example "System.Windows.Controls.ComboBoxItem: Field Creation" becomes
                // "Field Creation". A null SelectedValue throws here and ends in the catch block.
                string sProcessType = comboBox_CreationUpdation.SelectedValue.ToString();
                sProcessType = sProcessType.Replace("System.Windows.Controls.ComboBoxItem: ", "");

                // The entity branch also requires the combo's Text to be non-empty, while the
                // Field Creation branch checks only the selected value.
                if (!String.IsNullOrEmpty(sProcessTypeText) && (sProcessType.Equals("Entity and Field Creation") || sProcessType.Equals("Entity Creation")))
                {
                    label_EntityDiplayName.Content = "Entity Display Name";
                    textBox_EntityDisplayName.IsReadOnly = false;
                    // The Dummy text boxes carry fixed caption text; this one is reset to its
                    // caption whenever an entity mode is chosen.
                    textBox_DummyPFD.Text = "Primary Field Display Name";
                    textBox_EntityDisplayName.IsReadOnly = false;
                    label_EntityOwnership.Content = "Entity Ownership";

                    if (!label_IsActivityEntity.IsVisible)
                    {
                        label_IsActivityEntity.Visibility = Visibility.Visible;
                    }
                    if (!checkBox_IsActivityEntity.IsVisible)
                    {
                        checkBox_IsActivityEntity.Visibility = Visibility.Visible;
                    }
                    if (!label_EntityDiplayName.IsVisible)
                    {
                        label_EntityDiplayName.Visibility = Visibility.Visible;
                    }
                    if (!textBox_EntityDisplayName.IsVisible)
                    {
                        textBox_EntityDisplayName.Visibility = Visibility.Visible;
                    }
                    if (!label_PrimaryFieldDiplayName.IsVisible)
                    {
                        label_PrimaryFieldDiplayName.Visibility = Visibility.Visible;
                    }
                    if (!textBox_DummyPFD.IsVisible)
                    {
                        textBox_DummyPFD.Visibility = Visibility.Visible;
                    }
                    if (!textBox_PrimaryFieldDiplayName.IsVisible)
                    {
                        textBox_PrimaryFieldDiplayName.Visibility = Visibility.Visible;
                    }
                    if (!label_EntityLogicalName.IsVisible)
                    {
                        label_EntityLogicalName.Visibility = Visibility.Visible;
                    }
                    if (!textBox_DummyELD.IsVisible)
                    {
                        textBox_DummyELD.Visibility = Visibility.Visible;
                    }
                    if (!textBox_SolutionPrefixCopyELN.IsVisible)
                    {
                        textBox_SolutionPrefixCopyELN.Visibility = Visibility.Visible;
                    }
                    if (!textBox_EntityLogicalName.IsVisible)
                    {
                        textBox_EntityLogicalName.Visibility = Visibility.Visible;
                    }
                    if (!label_PrimaryFieldLogicalName.IsVisible)
                    {
                        label_PrimaryFieldLogicalName.Visibility = Visibility.Visible;
                    }
                    if (!textBox_DummyPFLD.IsVisible)
                    {
                        textBox_DummyPFLD.Visibility = Visibility.Visible;
                    }
                    if (!textBox_SolutionPrefixCopyPFLN.IsVisible)
                    {
                        textBox_SolutionPrefixCopyPFLN.Visibility = Visibility.Visible;
                    }
                    if (!textBox_PrimaryFieldLogicalName.IsVisible)
                    {
                        textBox_PrimaryFieldLogicalName.Visibility = Visibility.Visible;
                    }
                    if (!label_PrimaryFieldRequirement.IsVisible)
                    {
                        label_PrimaryFieldRequirement.Visibility = Visibility.Visible;
                    }
                    if (!comboBox_PrimaryFieldRequirement.IsVisible)
                    {
                        comboBox_PrimaryFieldRequirement.Visibility = Visibility.Visible;
                    }
                    if (!label_PrimaryFieldLength.IsVisible)
                    {
                        label_PrimaryFieldLength.Visibility = Visibility.Visible;
                    }
                    if (!textBox_PrimaryFieldLength.IsVisible)
                    {
                        textBox_PrimaryFieldLength.Visibility = Visibility.Visible;
                    }

                    // Entity Creation takes no option set spacing and no Excel file, so those five
                    // controls are collapsed and removed from the layout. Entity and Field
                    // Creation shows them. For example, choosing "Entity Creation" yields
                    // Collapsed for every assignment below.
                    Visibility vSetIfItIsEntityCreation = (sProcessType.Equals("Entity Creation") ? Visibility.Collapsed : Visibility.Visible);

                    label_OptionSetDifference.Visibility = vSetIfItIsEntityCreation;
                    textBox_DummyOSD.Visibility = vSetIfItIsEntityCreation;
                    textBox_OptionSetDifference.Visibility = vSetIfItIsEntityCreation;
                    label_ExcelFile.Visibility = vSetIfItIsEntityCreation;
                    button_ChooseFile.Visibility = vSetIfItIsEntityCreation;

                    // For Entity Creation the path display is collapsed. For Entity and Field
                    // Creation it is only revealed once a file path has been chosen, and otherwise
                    // its visibility is left as it was.
                    if (sProcessType.Equals("Entity Creation"))
                    {
                        label_ExcelFilePath.Visibility = Visibility.Collapsed;
                        textBox_ExcelFilePath.Visibility = Visibility.Collapsed;
                    }
                    else if (sProcessType.Equals("Entity and Field Creation"))
                    {
                        if (!String.IsNullOrEmpty(textBox_ExcelFilePath.Text))
                        {
                            if (!label_ExcelFilePath.IsVisible)
                            {
                                label_ExcelFilePath.Visibility = Visibility.Visible;
                            }
                            if (!textBox_ExcelFilePath.IsVisible)
                            {
                                textBox_ExcelFilePath.Visibility = Visibility.Visible;
                            }
                        }
                    }

                    // Field Creation mode loads entity names into this same combo, so it is
                    // cleared and refilled from liEntityOwnership on every switch, and the first
                    // choice is selected.
                    comboBox_EntityOwnership.Items.Clear();

                    foreach (String sItemInList in liEntityOwnership)
                    {
                        comboBox_EntityOwnership.Items.Add(sItemInList);
                    }

                    comboBox_EntityOwnership.SelectedIndex = 0;
                }
                else if (sProcessType.Equals("Field Creation"))
                {
                    // In this mode the ownership combo and its label are reused to pick an
                    // existing entity. The activity flag is reset to unchecked before its checkbox
                    // is collapsed.
                    label_EntityOwnership.Content = "Select Entity";
                    checkBox_IsActivityEntity.IsChecked = false;

                    if (label_IsActivityEntity.IsVisible)
                    {
                        label_IsActivityEntity.Visibility = Visibility.Collapsed;
                    }
                    if (checkBox_IsActivityEntity.IsVisible)
                    {
                        checkBox_IsActivityEntity.Visibility = Visibility.Collapsed;
                    }
                    // Entity inputs are set Hidden rather than Collapsed, so they keep their
                    // layout space and the controls around them do not move. The activity label
                    // and checkbox above are Collapsed and do give up their space.
                    if (label_EntityDiplayName.IsVisible)
                    {
                        label_EntityDiplayName.Visibility = Visibility.Hidden;
                    }
                    if (textBox_EntityDisplayName.IsVisible)
                    {
                        textBox_EntityDisplayName.Visibility = Visibility.Hidden;
                    }
                    if (label_PrimaryFieldDiplayName.IsVisible)
                    {
                        label_PrimaryFieldDiplayName.Visibility = Visibility.Hidden;
                    }
                    if (textBox_DummyPFD.IsVisible)
                    {
                        textBox_DummyPFD.Visibility = Visibility.Hidden;
                    }
                    if (textBox_PrimaryFieldDiplayName.IsVisible)
                    {
                        textBox_PrimaryFieldDiplayName.Visibility = Visibility.Hidden;
                    }
                    if (label_EntityLogicalName.IsVisible)
                    {
                        label_EntityLogicalName.Visibility = Visibility.Hidden;
                    }
                    if (textBox_DummyELD.IsVisible)
                    {
                        textBox_DummyELD.Visibility = Visibility.Hidden;
                    }
                    if (textBox_SolutionPrefixCopyELN.IsVisible)
                    {
                        textBox_SolutionPrefixCopyELN.Visibility = Visibility.Hidden;
                    }
                    if (textBox_EntityLogicalName.IsVisible)
                    {
                        textBox_EntityLogicalName.Visibility = Visibility.Hidden;
                    }
                    if (label_PrimaryFieldLogicalName.IsVisible)
                    {
                        label_PrimaryFieldLogicalName.Visibility = Visibility.Hidden;
                    }
                    if (textBox_DummyPFLD.IsVisible)
                    {
                        textBox_DummyPFLD.Visibility = Visibility.Hidden;
                    }
                    if (textBox_SolutionPrefixCopyPFLN.IsVisible)
                    {
                        textBox_SolutionPrefixCopyPFLN.Visibility = Visibility.Hidden;
                    }
                    if (textBox_PrimaryFieldLogicalName.IsVisible)
                    {
                        textBox_PrimaryFieldLogicalName.Visibility = Visibility.Hidden;
                    }
                    if (label_PrimaryFieldRequirement.IsVisible)
                    {
                        label_PrimaryFieldRequirement.Visibility = Visibility.Hidden;
                    }
                    if (comboBox_PrimaryFieldRequirement.IsVisible)
                    {
                        comboBox_PrimaryFieldRequirement.Visibility = Visibility.Hidden;
                    }
                    if (label_PrimaryFieldLength.IsVisible)
                    {
                        label_PrimaryFieldLength.Visibility = Visibility.Hidden;
                    }
                    if (textBox_PrimaryFieldLength.IsVisible)
                    {
                        textBox_PrimaryFieldLength.Visibility = Visibility.Hidden;
                    }

                    // Field Creation always shows the option set spacing input and the Excel file
                    // chooser.
                    if (!label_OptionSetDifference.IsVisible)
                    {
                        label_OptionSetDifference.Visibility = Visibility.Visible;
                    }
                    if (!textBox_DummyOSD.IsVisible)
                    {
                        textBox_DummyOSD.Visibility = Visibility.Visible;
                    }
                    if (!textBox_OptionSetDifference.IsVisible)
                    {
                        textBox_OptionSetDifference.Visibility = Visibility.Visible;
                    }

                    if (!label_ExcelFile.IsVisible)
                    {
                        label_ExcelFile.Visibility = Visibility.Visible;
                    }
                    if (!button_ChooseFile.IsVisible)
                    {
                        button_ChooseFile.Visibility = Visibility.Visible;
                    }
                    // Here the path display follows whether a file has been chosen: it is shown
                    // when there is a path and collapsed when there is none.
                    if (!String.IsNullOrEmpty(textBox_ExcelFilePath.Text))
                    {
                        if (!label_ExcelFilePath.IsVisible)
                        {
                            label_ExcelFilePath.Visibility = Visibility.Visible;
                        }
                        if (!textBox_ExcelFilePath.IsVisible)
                        {
                            textBox_ExcelFilePath.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (label_ExcelFilePath.IsVisible)
                        {
                            label_ExcelFilePath.Visibility = Visibility.Collapsed;
                        }
                        if (textBox_ExcelFilePath.IsVisible)
                        {
                            textBox_ExcelFilePath.Visibility = Visibility.Collapsed;
                        }
                    }

                    // The combo is refilled with the "Label (logicalname)" entries built by
                    // AddEntityAndLogicalNamesToList, which SetEntityOwnershipAndSelectEntities
                    // sorts, and the first entity is preselected.
                    comboBox_EntityOwnership.Items.Clear();

                    foreach (String sItemInList in liAllEntitiesDisplayName)
                    {
                        comboBox_EntityOwnership.Items.Add(sItemInList);
                    }

                    comboBox_EntityOwnership.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is shown when there is one, otherwise the outer
                // exception's message.
                MessageBox.Show("comboBox_CreationUpdation_SelectionChanged :: " + ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message));
            }
        }

        /// <summary>
        /// Suggests an entity logical name from the display name, but only while the logical name
        /// box is empty. Spaces are removed and the rest is passed through GetValueInFormat, so
        /// "Project Task" is sent as "ProjectTask". A logical name the user has already typed is
        /// never overwritten.
        /// </summary>
        private void textBox_EntityDisplayName_LostFocus(object objSender, RoutedEventArgs objEvent)
        {
            if ((String.IsNullOrEmpty(textBox_EntityLogicalName.Text)) && (!String.IsNullOrEmpty(textBox_EntityDisplayName.Text)))
            {
                textBox_EntityLogicalName.Text = GetValueInFormat(textBox_EntityDisplayName.Text.Replace(" ", ""));
            }
        }

        /// <summary>
        /// Reformats a typed entity logical name on every focus loss: spaces are removed, then the
        /// text goes through GetValueInFormat. An empty box stays empty.
        /// </summary>
        private void textBox_EntityLogicalName_LostFocus(object objSender, RoutedEventArgs objEvent)
        {
            if (!String.IsNullOrEmpty(textBox_EntityLogicalName.Text))
            {
                textBox_EntityLogicalName.Text = GetValueInFormat(textBox_EntityLogicalName.Text.Replace(" ", ""));
            }
        }

        /// <summary>
        /// Applies the same rule as the entity logical name: any typed primary field logical name
        /// is stripped of spaces and passed through GetValueInFormat.
        /// </summary>
        private void textBox_PrimaryFieldLogicalName_LostFocus(object objSender, RoutedEventArgs objEvent)
        {
            if (!String.IsNullOrEmpty(textBox_PrimaryFieldLogicalName.Text))
            {
                textBox_PrimaryFieldLogicalName.Text = GetValueInFormat(textBox_PrimaryFieldLogicalName.Text.Replace(" ", ""));
            }
        }

        /// <summary>
        /// The option set spacing is kept at 1 or more. An empty, non-numeric or non-positive value
        /// becomes "1", and a positive value is written back in its normalised form, so "007"
        /// becomes "7".
        /// </summary>
        private void textBox_OptionSetDifference_LostFocus(object objSender, RoutedEventArgs objEvent)
        {
            int iOptionSetDifference = 0;

            if (!String.IsNullOrEmpty(textBox_OptionSetDifference.Text))
            {
                // TryParse rejects text such as "abc" and values beyond the int range, and "0" or
                // "-3" fail the positive test, so all of these end as "1". Default integer parsing
                // allows surrounding spaces, so " 12 " is written back as "12".
                if (int.TryParse(textBox_OptionSetDifference.Text, out iOptionSetDifference) && iOptionSetDifference > 0)
                {
                    textBox_OptionSetDifference.Text = iOptionSetDifference.ToString();
                }
                else
                {
                    textBox_OptionSetDifference.Text = "1";
                }
            }
            else
            {
                textBox_OptionSetDifference.Text = "1";
            }
        }

        /// <summary>
        /// The length may not exceed 4000. A larger value, or one that is not a whole number, is
        /// reset to 100 with a warning, an empty value becomes 100, and other values are left as
        /// typed.
        /// </summary>
        private void textBox_PrimaryFieldLength_LostFocus(object objSender, RoutedEventArgs objEvent)
        {
            int iPrimaryFieldLength = 0;

            if (!String.IsNullOrEmpty(textBox_PrimaryFieldLength.Text))
            {
                // Non-numeric text such as "12a" also takes this branch and gets the same message.
                // Zero and negative numbers pass this test and stay as typed.
                if (!int.TryParse(textBox_PrimaryFieldLength.Text, out iPrimaryFieldLength) || iPrimaryFieldLength > 4000)
                {
                    MessageBox.Show("Length can't be greater than 4000. It is been set to \"100\".", "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                    textBox_PrimaryFieldLength.Text = "100";
                    return;
                }
            }
            else
            {
                textBox_PrimaryFieldLength.Text = "100";
            }
        }

        /// <summary>
        /// Does for the primary field what the entity display name handler does for the entity.
        /// While the primary field logical name box is empty, it is filled from the display name
        /// with spaces removed and passed through GetValueInFormat.
        /// </summary>
        private void textBox_PrimaryFieldDiplayName_LostFocus(object objSender, RoutedEventArgs objEvent)
        {
            if ((String.IsNullOrEmpty(textBox_PrimaryFieldLogicalName.Text)) && (!String.IsNullOrEmpty(textBox_PrimaryFieldDiplayName.Text)))
            {
                textBox_PrimaryFieldLogicalName.Text = GetValueInFormat(textBox_PrimaryFieldDiplayName.Text.Replace(" ", ""));
            }
        }

        /// <summary>
        /// Makes Enter anywhere on the page act like the create button by calling its click handler
        /// with the key event as arguments. If that handler throws, the error is shown and the key
        /// event is marked handled so it stops routing.
        /// </summary>
        private void Page_KeyDown(object objSender, KeyEventArgs objEvent)
        {
            try
            {
                if (objEvent.Key.Equals(Key.Return))
                {
                    button_CreateEntity_Click(objSender, objEvent);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }
        }

        /// <summary>
        /// Shared MouseEnter handler for text boxes. It sets the tooltip to the box's full text so
        /// a value wider than the box can be read, and clears it for an empty box so no old value
        /// lingers. If the sender is not a TextBox, the as-cast yields null, the Text access throws
        /// and the error is shown in a message box.
        /// </summary>
        private void MouseEnterTextBoxEvent(object objSender, MouseEventArgs objEvent)
        {
            try
            {
                TextBox txtTemp = objSender as TextBox;

                if (!String.IsNullOrEmpty(txtTemp.Text))
                {
                    txtTemp.ToolTip = txtTemp.Text;
                }
                else
                {
                    txtTemp.ToolTip = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }
        }

        /// <summary>
        /// Shared MouseEnter handler for combo boxes. Convert.ToString turns a null selection into
        /// an empty string, and the ComboBoxItem prefix is stripped as in the selection handler. An
        /// empty result leaves the existing tooltip in place rather than clearing it, unlike the
        /// text box handler.
        /// </summary>
        private void MouseEnterComboBoxEvent(object objSender, MouseEventArgs objEvent)
        {
            try
            {
                ComboBox cmbTemp = objSender as ComboBox;
                string value = Convert.ToString(cmbTemp.SelectedValue).Replace("System.Windows.Controls.ComboBoxItem: ", "");

                if (!String.IsNullOrEmpty(value))
                {
                    cmbTemp.ToolTip = value;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }
        }

        /// <summary>
        /// Opens the hyperlink's address with the system's default handler through Process.Start.
        /// It then marks the event handled so the page's navigation host does not also navigate to
        /// the address.
        /// </summary>
        private void Hyperlink_RequestNavigate(object objSender, RequestNavigateEventArgs objEvent)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(objEvent.Uri.AbsoluteUri));
            objEvent.Handled = true;
        }

        /// <summary>
        /// Fills the shared lists the form reads. It adds the two ownership choices, then every
        /// customizable entity from the server's metadata that is not a business process flow and
        /// has a user label, as "Label (logicalname)". The Contains checks stop repeat calls from
        /// duplicating the ownership entries. Any failure, including one from GetAllEntities, is
        /// shown in a message box and leaves whatever was added so far.
        /// </summary>
        public static void SetEntityOwnershipAndSelectEntities()
        {
            try
            {
                if (!liEntityOwnership.Contains("User or Team"))
                {
                    liEntityOwnership.Add("User or Team");
                }

                if (!liEntityOwnership.Contains("Organization"))
                {
                    liEntityOwnership.Add("Organization");
                }

                foreach (EntityMetadata emEntity in GetAllEntities())
                {
                    if (emEntity == null)
                    {
                        continue;
                    }

                    // IsCustomizable is a managed property; its Value holds the current true or
                    // false setting.
                    if (!emEntity.IsCustomizable.Value)
                    {
                        continue;
                    }

                    // IsBPFEntity is a nullable bool, and Equals(false) is true only when it holds
                    // the value false, so entities with no value are skipped as well. Entities
                    // whose display name has no label in the user's language are also left out.
                    if (emEntity.IsBPFEntity.Equals(false) && (emEntity.DisplayName.UserLocalizedLabel != null))
                    {
                        // The first localized label supplies the display text and the logical name
                        // is lowercased. For example, label "Account" with logical name "account"
                        // produces "Account (account)".
                        AddEntityAndLogicalNamesToList(emEntity.DisplayName.LocalizedLabels[0].Label, emEntity.LogicalName.ToLower());
                    }
                }

                // Only the display list is sorted and the logical name list keeps insertion order.
                // After this, positions in the two lists need not match, and the pairing between
                // them is kept in dictAllEntities.
                liAllEntitiesDisplayName.Sort();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Records one entity in three shared collections: the display list, the logical name list
        /// and the display-to-logical dictionary. The logical name is appended in parentheses, so
        /// two entities with the same label still get distinct display entries. Both lists grow
        /// only when neither already holds the entry, which keeps them equal in length; the
        /// dictionary is checked separately. Errors are rethrown with the method signature
        /// prefixed.
        /// </summary>
        private static void AddEntityAndLogicalNamesToList(string sEntityNameToDisplay, string sEntityLogicalName)
        {
            try
            {
                sEntityNameToDisplay = sEntityNameToDisplay + " (" + sEntityLogicalName + ")";

                if ((!liAllEntitiesDisplayName.Contains(sEntityNameToDisplay)) && (!liAllEntitiesLogicalName.Contains(sEntityLogicalName)))
                {
                    liAllEntitiesDisplayName.Add(sEntityNameToDisplay);
                    liAllEntitiesLogicalName.Add(sEntityLogicalName);
                }

                if (!dictAllEntities.ContainsKey(sEntityNameToDisplay))
                {
                    dictAllEntities.Add(sEntityNameToDisplay, sEntityLogicalName);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the organization service for the metadata of all entities. Only entity-level
        /// properties are returned, without attributes, and changes that are not yet published are
        /// included. A failure is rethrown as a new exception whose message starts with this
        /// method's signature.
        /// </summary>
        public static EntityMetadata[] GetAllEntities()
        {
            EntityMetadata[] emEntityMetadata = null;

            try
            {
                RetrieveAllEntitiesRequest retrieveAllEntitiesRequest = new RetrieveAllEntitiesRequest
                {
                    RetrieveAsIfPublished = true,
                    EntityFilters = EntityFilters.Entity
                };

                emEntityMetadata = ((RetrieveAllEntitiesResponse)objService.Execute(retrieveAllEntitiesRequest)).EntityMetadata;
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }

            return emEntityMetadata;
        }

        /// <summary>
        /// Queries solutions that are unmanaged and visible, with their unique name, friendly name
        /// and publisher. On failure the error is shown in a message box and null is returned, so
        /// callers must handle a null collection.
        /// </summary>
        public static EntityCollection GetSolutions()
        {
            EntityCollection ecSolutions = null;

            try
            {
                QueryExpression queryExpressionSolutions = new QueryExpression("solution");
                queryExpressionSolutions.ColumnSet.AddColumns("ismanaged", "uniquename", "friendlyname", "publisherid");
                queryExpressionSolutions.Criteria.AddCondition("ismanaged", ConditionOperator.Equal, false);
                queryExpressionSolutions.Criteria.AddCondition("isvisible", ConditionOperator.Equal, true);
                ecSolutions = objService.RetrieveMultiple(queryExpressionSolutions);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return ecSolutions;
        }

        /// <summary>
        /// Queries publishers that are not read-only, with their friendly name, customization
        /// prefix and option value prefix. On failure the error is shown and null is returned.
        /// </summary>
        public static EntityCollection GetPublishers()
        {
            EntityCollection ecPublishers = null;

            try
            {
                QueryExpression queryExpressionPublisher = new QueryExpression("publisher");
                queryExpressionPublisher.ColumnSet.AddColumns("isreadonly", "customizationoptionvalueprefix", "customizationprefix", "friendlyname");
                queryExpressionPublisher.Criteria.AddCondition("isreadonly", ConditionOperator.Equal, false);
                ecPublishers = objService.RetrieveMultiple(queryExpressionPublisher);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return ecPublishers;
        }

        /// <summary>
        /// Uploads a file as a note linked to the audit record. The whole file is read into memory,
        /// Base64-encoded into documentbody and tagged with the given MIME type. Subject, note text
        /// and file name depend on the MIME type. A type containing "pdf" uses sFileName, a type
        /// containing "excel" builds an .xlsx name from the entity names and time stamp, and any
        /// other type gets none of the three. Errors are rethrown with the method signature
        /// prefixed.
        /// </summary>
        private static void CreateAttachments(string sAuditDataEntityLogicalName, string sFileLocation, string sDateTime, string sApplicationType,  Guid gEFCTAuditData, string sFileName = "Excel")
        {
            FileStream objFileStream = null;

            try
            {
                objFileStream = File.OpenRead(sFileLocation);
                byte[] bytes = new byte[objFileStream.Length];
                objFileStream.Read(bytes, 0, bytes.Length);

                // The stream is released before the service call, so the file is not held open
                // during the upload.
                objFileStream.Dispose();
                objFileStream.Close();

                // The annotation documentbody attribute holds file contents as Base64 text.
                string sBodyString = Convert.ToBase64String(bytes);

                Entity eAnnotation = new Entity("annotation");

                if (sApplicationType.Contains("pdf"))
                {
                    eAnnotation.Attributes.Add("subject", "Log for " + sEntityDisplayNameGlobalForPDF + " --- " + sDateTime);
                    eAnnotation.Attributes.Add("notetext", "Log for " + sEntityDisplayNameGlobalForPDF + " is in PDF attached.");
                    eAnnotation.Attributes.Add("filename", sFileName);
                }
                else if (sApplicationType.Contains("excel"))
                {
                    eAnnotation.Attributes.Add("subject", "Excel File of " + sEntityDisplayNameGlobalForPDF + " --- " + sDateTime);
                    eAnnotation.Attributes.Add("notetext", "Excel File of " + sEntityDisplayNameGlobalForPDF + " is attached.");
                    // For example, display name "Project" and schema name "new_project" give
                    // "Project -- new_project -- Excel -- ", then the time stamp and ".xlsx",
                    // whatever the source file is called.
                    eAnnotation.Attributes.Add("filename", sEntityDisplayNameGlobalForPDF + " -- " + sEntitySchemaNameGlobalForPDF + " -- " + "Excel" + " -- " + sDateTime + ".xlsx");
                }

                eAnnotation.Attributes.Add("documentbody", sBodyString);
                eAnnotation.Attributes.Add("mimetype", sApplicationType);
                // objectid ties the note to the audit record, so the logical name and id passed in
                // must be those of the record CreateEFCTAuditRecord created.
                eAnnotation.Attributes.Add("objectid", new EntityReference(sAuditDataEntityLogicalName, gEFCTAuditData));

                objService.Create(eAnnotation);
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the audit record for this run, stores its id in gEFCTAuditData and also returns
        /// it. The name, entity and process type attributes are each set only when the audit
        /// entity's metadata reports that attribute as String. The record can therefore be created
        /// with fewer fields. A failed metadata lookup propagates and aborts the creation.
        /// </summary>
        private static Guid CreateEFCTAuditRecord(string sAuditDataEntityLogicalName, ref Guid gEFCTAuditData)
        {
            Entity eAuditDataRecord = null;
            string sRecordName = string.Empty;

            try
            {
                // For example, display name "Project" and process type "Field Creation" give
                // "Entity - Project -- Process type - Field Creation".
                sRecordName = "Entity" + " - " + sEntityDisplayNameGlobalForPDF + " -- " + "Process type - " + sProcessTypeGlobal;

                eAuditDataRecord = new Entity(sAuditDataEntityLogicalName);
                
                if (IsFieldStringFormat(sAuditDataEntityLogicalName, "efct_name"))
                {
                    eAuditDataRecord.Attributes.Add("efct_name", sRecordName);
                }

                if (IsFieldStringFormat(sAuditDataEntityLogicalName, "efct_entityworkedupon"))
                {
                    eAuditDataRecord.Attributes.Add("efct_entityworkedupon", sEntityDisplayNameGlobalForPDF);
                }

                if (IsFieldStringFormat(sAuditDataEntityLogicalName, "efct_processtype"))
                {
                    eAuditDataRecord.Attributes.Add("efct_processtype", sProcessTypeGlobal);
                }

                gEFCTAuditData = objService.Create(eAuditDataRecord);

                return gEFCTAuditData;
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the run's log as a PDF in a folder inside the current working directory and
        /// returns its name and full path through the ref parameters. The PDF holds a header line
        /// with the entity names, then the whole current text of sStringBuilderText. Only text
        /// appended before this call is included. Errors are rethrown with the method signature
        /// prefixed.
        /// </summary>
        private static void GeneratePDF(ref string sFileName, ref string sFileLocation, string sDateTime)
        {
            Document document = new Document();
            string sPath = string.Empty;
            string sFolderName = "EFCT Process PDF";

            try
            {
                // Directory.GetCurrentDirectory is the process working directory, which need not
                // be the executable's folder.
                sPath = Path.Combine(Directory.GetCurrentDirectory(), sFolderName);

                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }

                // For example, names "Project" and "new_project" give "Project -- new_project --
                // Log -- " plus the stamp and ".pdf". Two runs with the same names in the same
                // second produce the same path, and FileMode.Create overwrites the earlier file.
                sFileName = sEntityDisplayNameGlobalForPDF + " -- " + sEntitySchemaNameGlobalForPDF + " -- " + "Log" + " -- " + sDateTime + ".pdf";
                sFileLocation = Path.Combine(sPath, sFileName);

                // The writer must be attached to the document before Open; Close then finishes the
                // PDF and writes it through the file stream.
                PdfWriter.GetInstance(document, new FileStream(sFileLocation, FileMode.Create));
                document.Open();

                document.Add(new Paragraph("Entity Display Name :: " + sEntityDisplayNameGlobalForPDF + "\t --- \t" + "Entity Schema Name :: " + sEntitySchemaNameGlobalForPDF + System.Environment.NewLine + System.Environment.NewLine));
                document.Add(new Paragraph(sStringBuilderText.ToString()));

                document.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports whether an attribute of an entity is of type String, reading published metadata
        /// only. The attribute type enum is compared by its name text. Any failure is rethrown with
        /// the inner exception's message when there is one.
        /// </summary>
        private static bool IsFieldStringFormat(string sEntityLogicalName, string sAttributeLogicalName)
        {
            RetrieveAttributeRequest retrieveAttributeRequest = null;
            bool bIsStringField = false;

            try
            {
                retrieveAttributeRequest = new RetrieveAttributeRequest
                {
                    EntityLogicalName = sEntityLogicalName,
                    LogicalName = sAttributeLogicalName,
                    RetrieveAsIfPublished = false
                };

                if (((RetrieveAttributeResponse)objService.Execute(retrieveAttributeRequest)).AttributeMetadata.AttributeType.ToString().Equals("String"))
                {
                    bIsStringField = true;
                }
                 
                return bIsStringField;
            }
            catch (Exception ex)
            {
                throw new Exception(((ex.InnerException != null) ? ex.InnerException.Message : ex.Message));
            }
        }

        /// <summary>
        /// Lists the logical names of every attribute of an entity, using the service passed in,
        /// which hides the static objService inside this method. If
        /// IsEntityLogicalNameAlreadyExists returns false for the lowercased name, an empty list is
        /// returned without calling the service. Errors are rethrown with their message only.
        /// </summary>
        public static List<string> GetAllAttributesLogicalName (string sEntityLogicalName, IOrganizationService objService)
        {
            List<string> lstEntityAttributeNames = new List<string>();
            RetrieveEntityRequest retrieveEntityRequest = new RetrieveEntityRequest();
            RetrieveEntityResponse retrieveEntityResponse = null;

            try
            {
                if (!IsEntityLogicalNameAlreadyExists(sEntityLogicalName.ToLower()))
                {
                    return lstEntityAttributeNames;
                }

                retrieveEntityRequest.EntityFilters = EntityFilters.Attributes;
                retrieveEntityRequest.LogicalName = sEntityLogicalName;
                retrieveEntityResponse = (RetrieveEntityResponse)objService.Execute(retrieveEntityRequest);

                EntityMetadata emEntityMetadata = retrieveEntityResponse.EntityMetadata;

                foreach (AttributeMetadata amAttribute in emEntityMetadata.Attributes)
                {
                    lstEntityAttributeNames.Add(amAttribute.LogicalName);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return lstEntityAttributeNames;
        }

        /// <summary>
        /// Checks a planned field against liPresentFieldSchemas by its lowercased schema name, so
        /// "new_Budget" is checked as "new_budget". On a match it appends an explanation to
        /// sStringBuilderFieldNotCreated and returns true. PerformOperations later copies that text
        /// into the report.
        /// </summary>
        public static bool CheckFieldAlreadyCreated(string sFieldDisplayName, string sFieldSchemaName, string sFieldType)
        {
            bool bAlreadyCreated = false;

            try
            {
                if (liPresentFieldSchemas.Contains(sFieldSchemaName.ToLower()))
                {
                    sStringBuilderFieldNotCreated.AppendLine("\t - " + "Field with Display Name \"" + sFieldDisplayName + "\" and Type \"" + sFieldType + "\" will be having Logical Name \"" + sFieldSchemaName.ToLower() + "\". There already exists a field with Logical Name \"" + sFieldSchemaName.ToLower() + "\", hence it can't be created." + Environment.NewLine);
                    bAlreadyCreated = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return bAlreadyCreated;
        }

        /// <summary>
        /// Runs one complete job using the shared globals: objService, process type, Excel path,
        /// entity names, publish flag and report builders. The order matters: processing, optional
        /// publish, report sections, audit record, Excel note, PDF, PDF note. The audit record must
        /// exist before the notes that point at it, and the PDF must come after the report text it
        /// captures.
        /// </summary>
        public static void PerformOperations()
        {
            string sFileName = string.Empty;
            string sFileLocation = string.Empty;
            Guid gEFCTAuditData = Guid.Empty;
            // The stamp has no colons, because the time is written as HH-mm-ss and Windows file
            // names forbid colons. It is reused in the PDF name, the note subjects and the Excel
            // attachment name.
            string sDateTime = DateTime.Now.ToString("dd-MMM-yyyy -- HH-mm-ss");
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            try
            {
                // The flag is cleared before the Excel run, so publishing happens only when
                // GetAndProcessExcelFile sets it during this run.
                bUpdateCountInLicenseRecord = false;

                GetAndProcessExcelFile();

                if (bUpdateCountInLicenseRecord && bPublishGlobal.Equals(true))
                {
                    // PublishAllXmlRequest publishes every pending customization in the
                    // organization, not only this run's changes.
                    PublishAllXmlRequest publishAllXmlRequest = new PublishAllXmlRequest();
                    objService.Execute(publishAllXmlRequest);

                    sStringBuilderText.AppendLine("Customizations were published.");
                    sStringBuilderText.AppendLine(Environment.NewLine + Environment.NewLine + "****************************************************************************************************************");
                }

                // Fields rejected by CheckFieldAlreadyCreated are reported in their own section
                // after the main log.
                if (!String.IsNullOrEmpty(sStringBuilderFieldNotCreated.ToString()))
                {
                    sStringBuilderText.AppendLine("Please find the following details of the field(s) which are not created:" + Environment.NewLine);
                    sStringBuilderText.AppendLine(sStringBuilderFieldNotCreated.ToString());
                    sStringBuilderText.AppendLine("****************************************************************************************************************");
                }

                // The clock stops here, so the reported time excludes the audit record, attachment
                // and PDF steps.
                stopWatch.Stop();

                // Creating the audit record first is what gives gEFCTAuditData the id that every
                // later note's objectid points at.
                CreateEFCTAuditRecord("efct_efctauditdata", ref gEFCTAuditData);

                // Entity Creation uses no Excel file, so only the other process types try to
                // attach it. When ProcessExcelAndOpenWithoutError returns false, the log records
                // that the file was open and the attachment is skipped.
                if (!sProcessTypeGlobal.Equals("Entity Creation"))
                {
                    if (ProcessExcelAndOpenWithoutError(sExcelFilePathGlobal))
                    {
                        CreateAttachments("efct_efctauditdata", sExcelFilePathGlobal, sDateTime, "application/vnd.ms-excel", gEFCTAuditData);
                    }
                    else
                    {
                        sStringBuilderText.AppendLine(Environment.NewLine + string.Format("While creating attachments, the excel file at location \"{0}\" was opened in the system. Hence, it will not be attached in Notes of the EFCT Audit Data Record for this process.", sExcelFilePathGlobal) + Environment.NewLine);
                        sStringBuilderText.AppendLine("****************************************************************************************************************");
                    }
                }

                // The PDF captures the log as it stands now, so the execution time line appended
                // afterwards appears in neither the PDF nor its note.
                GeneratePDF(ref sFileName, ref sFileLocation, sDateTime);

                // The generated PDF file name is passed as sFileName, which the pdf branch of
                // CreateAttachments uses as the note's file name.
                CreateAttachments("efct_efctauditdata", sFileLocation, sDateTime, "application/pdf", gEFCTAuditData, sFileName);


                /******************************************************************ADDING EXECUTION TIME TO THE STRING BUILDER******************************************************************/

                sStringBuilderText.AppendLine("Execution Time is :: " + stopWatch.ElapsedMilliseconds.ToString() + " ms");

                /*********************************************************************************************************************************************************************************/

                MessageBox.Show("Process Finished. \nExecution Time is :: " + stopWatch.ElapsedMilliseconds.ToString() + " ms");
            }
            catch (Exception ex)
            {
                // A failure in any step is rethrown with this method's signature prefixed, and the
                // steps after it do not run. An audit record or note created before the failure
                // remains on the server.
                throw new Exception(MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }
        }
    }
}
