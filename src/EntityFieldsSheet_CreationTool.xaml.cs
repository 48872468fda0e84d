using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TestWpfApplication
{
    /// <summary>
    /// Interaction logic for EntityFieldsSheet_CreationTool.xaml
    /// </summary>
    public partial class GetDataAndCreateEntityFields : Page
    {
        /// <summary>
        /// Prevents a field from being created when the trial limit of fields per data type is exceeded
        /// </summary>
        public static bool PreventFieldCreationPerToolLicense(string sFieldDisplayName, string sFieldType, int iRowInProcess, int iRowCountForTrail)
        {
            bool isFieldAddedBasedOnProcessingLimit = false;

            try
            {
                // Blocks only when the status is exactly "trial active" and the row is strictly
                // past the limit, so the row equal to iRowCountForTrail is still created. A null
                // status throws here and is rethrown below.
                if (sEntityCreationStatusCheck.Equals("trial active") && iRowInProcess > iRowCountForTrail)
                {
                    sStringBuilderFieldNotCreated.AppendLine("\t - For trial version you can only process a maximum of 5 fields per type. " +
                                                             "Hence, Field with Display Name \"" + sFieldDisplayName + "\" and Type \"" + sFieldType + "\" won't be created." + Environment.NewLine);
                    // True means the caller should skip this field, and its reason has been
                    // logged.
                    isFieldAddedBasedOnProcessingLimit = true;
                }

            }
            catch (Exception ex)
            {
                // Only the method name and message are kept; the original exception type and stack
                // are not passed on.
                throw new Exception(System.Reflection.MethodBase.GetCurrentMethod().ToString() + " :: " + ex.Message);
            }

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
                // The default share mode is none, so this fails while another process holds the
                // file open. A missing file also ends up returning false.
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

            return isFileOpenSuccess;
        }
    }
}
