/*
 * Returns the stored InfoOnHome rows as last written by CreateInfoOnHomeQuery, without recomputing
 * them or calling the network.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;
using SQLite;

namespace TELVERIX.DataAccess
{
    public class GetInfoOnHomeQuery : StandardQueryBase
    {
        public Task<List<InfoOnHome>> ExecuteAsync(){
            return DbConnectionAsync.Table<InfoOnHome>().ToListAsync();
        }
    }
}
