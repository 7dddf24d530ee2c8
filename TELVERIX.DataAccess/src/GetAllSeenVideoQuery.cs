/*
 * Reads every SeenVideo row from the local database, with no filter and no remote call.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;
using System.Linq;

namespace TELVERIX.DataAccess
{
    /// <summary>
    /// List all seen videos
    /// </summary>
    public class GetAllSeenVideoQuery : StandardQueryBase
    {
        public Task<List<SeenVideo>> ExecuteAsync()
        {
            return StandardQueryBase.DbConnectionAsync.Table<SeenVideo>().ToListAsync();
        }
    }
}
