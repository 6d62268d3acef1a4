/*
 * An interface with no members, so implementing it requires nothing.
 */
namespace AlraDex.MT4.Common.Services
{
    public interface IDataService
    {
    }
}
