/*
 * A WPF page shows a log text handed over by its caller and then returns to the previous page. The
 * constructor copies the service, the log text and a flag into static fields, so all instances
 * share them. The create button works in two steps: while the flag is false, a click shows the log
 * label and box and fills the box. Any later click confirms the service with a WhoAmI call and
 * navigates back.
 */
using EntityFieldCreationTool;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for EntityFieldCreationLogs.xaml
    /// </summary>
    public partial class EntityFieldCreationLogs : System.Windows.Controls.Page
    {
        /// <summary>
        /// Static, so each new page instance overwrites the values every other instance sees.
        /// </summary>
        public static IOrganizationService objService = null;
        public static String sStringBuilderText = String.Empty;
        public static Boolean hasCalledAgain = false;

        public EntityFieldCreationLogs(IOrganizationService objServiceRecieved,
            StringBuilder sStringBuilderTextRecieved,
            Boolean hasCalledAgainRecieved)
        {
            try
            {
                InitializeComponent();

                objService = objServiceRecieved;
                // The builder is read once here, so text appended to it later never reaches the
                // page.
                sStringBuilderText = sStringBuilderTextRecieved.ToString();
                hasCalledAgain = hasCalledAgainRecieved;
            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message);
            }
        }

        private void button_Create_Click(object objSender, RoutedEventArgs objEvent)
        {
            Guid UserId = Guid.Empty;

            try
            {
                // Setting the flag makes the next click take the return path; if the caller passed
                // true, the first click already goes back.
                if (!hasCalledAgain)
                {
                    hasCalledAgain = true;
                    button_Create.Content = "Go to Creation Section";
                    label_EntityFieldCreationLogs.Visibility = Visibility.Visible;
                    textBox_EntityFieldCreationLogs.Visibility = Visibility.Visible;
                    textBox_EntityFieldCreationLogs.Text = sStringBuilderText;
                }
                else
                {
                    if (objService != null)
                    {
                        // An empty user id returns without navigating, leaving the log visible.
                        WhoAmIResponse objWho = (WhoAmIResponse)objService.Execute(new WhoAmIRequest());
                        UserId = objWho.UserId;

                        if (UserId.Equals(Guid.Empty))
                        {
                            return;
                        }
                    }
                    else
                    {
                        throw new Exception("Organization Service is Null. Please restart the Application or contact System Administrator.");
                    }
                    label_EntityFieldCreationLogs.Visibility = Visibility.Hidden;
                    textBox_EntityFieldCreationLogs.Visibility = Visibility.Hidden;
                    textBox_EntityFieldCreationLogs.Text = string.Empty;
                    
                    NavigationService.GoBack();
                }
            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Error);
                // Marks the click handled after the error message so it goes no further.
                objEvent.Handled = true;
            }
        }

        private void Hyperlink_RequestNavigate(object objSender, RequestNavigateEventArgs objEvent)
        {

            // The link's absolute URI goes to Process.Start, and marking the event handled keeps
            // the page from navigating to it itself.
            Process.Start(new ProcessStartInfo(objEvent.Uri.AbsoluteUri));
            objEvent.Handled = true;
        }
    }
}
