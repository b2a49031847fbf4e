/*
 * Enumerates application type codes with the explicit values 101 and 102.
 */
namespace evlabex._Logic
{
    public enum ApplicationTypes
    {
        EvlaBex = 101,
        TalmemexCustomerPortal = 102,
    }
}
