using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Client;
using System;
using System.ServiceModel.Description;
using System.Windows;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Action to be performed when button_Connect is clicked: connects to the organization and
        /// opens the creation page in this window's frame
        /// </summary>
        /// <param name="objSender">Represents the object on which the event handler is implemented on</param>
        /// <param name="objEvent">Contains the event detais for the RoutedEventHandler</param>
        private void button_Connect_Click(object objSender, RoutedEventArgs objEvent)
        {
            try
            {
                string sCRMURL = textBox_CRMURL.Text.Trim().TrimEnd('/');

                ClientCredentials objClientCredentials = new ClientCredentials();
                objClientCredentials.UserName.UserName = textBox_UserName.Text;
                objClientCredentials.UserName.Password = passwordBox_Password.Password;

                OrganizationServiceProxy objService = new OrganizationServiceProxy(new Uri(sCRMURL + "/XRMServices/2011/Organization.svc"), null, objClientCredentials, null);

                // WhoAmI is a round trip to the server, so a wrong address or sign-in is reported
                // here rather than on the creation page.
                objService.Execute(new WhoAmIRequest());

                string sEntityCreationStatus = EFCTLicenseServer.GetEntityCreationStatus(sCRMURL);

                frame_Main.Navigate(new GetDataAndCreateEntityFields(objService, sCRMURL, sEntityCreationStatus));
            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message, "Error Occured", MessageBoxButton.OK, MessageBoxImage.Hand);
                objEvent.Handled = true;
            }
        }
    }
}
