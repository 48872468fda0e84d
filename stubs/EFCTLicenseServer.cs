// Stand-in for the tool maker's licence server, which belongs to its maker and can't be had here.
// It always refuses: every organization is answered "license expired", and no setting, date, file
// or key makes it answer otherwise, so the creation page sends the user to GetDetails.
namespace TestWpfApplication
{
    public static class EFCTLicenseServer
    {
        /// <summary>
        /// Gets the trial/licence status of the organization
        /// </summary>
        /// <param name="sCRMURL">Organization URL of the environment</param>
        /// <returns>"license expired", for every organization</returns>
        public static string GetEntityCreationStatus(string sCRMURL)
        {
            return "license expired";
        }
    }
}
