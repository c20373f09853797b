// Stand-in for Windows.Foundation.Metadata.ApiInformation (Windows Runtime): the stand-in stack
// offers every contract the project asks about.
namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        public static bool IsApiContractPresent(string contractName, ushort majorVersion)
        {
            return true;
        }
    }
}
