/*
 * Holds the four string fields that make up one license record.
 */
namespace ExcelAutocomplete
{

    public class zalnetoLicense
    {
        public string email;
        public string transactionID;
        public string macAddress;
        public string licenseCode;
    }

}
