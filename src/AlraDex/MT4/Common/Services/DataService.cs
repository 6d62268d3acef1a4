/*
 * Service whose only shown behaviour is logging its own construction.
 */
using AlraDex.MT4.Common.Models;

namespace AlraDex.MT4.Common.Services
{
    public class DataService : IDataService
    {
        public DataService()
        {
            Logger.Write("DataService()", "");
        }        
    }
}
