using System.Windows.Controls;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for GetDetails.xaml
    /// </summary>
    public partial class GetDetails : Page
    {
        public GetDetails()
        {
            InitializeComponent();
        }
    }
}
