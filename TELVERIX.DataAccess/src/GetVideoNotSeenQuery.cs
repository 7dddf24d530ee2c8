/*
 * Returns up to howMuchToTake stored videos, newest first, that have no SeenVideo row with the
 * same Id. The left join keeps videos without a match, and IS NULL selects exactly those.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.DataAccess
{
    public class GetVideoNotSeenQuery : StandardQueryBase
    {
        public Task<List<Video>> ExecuteAsync(int howMuchToTake = 300){
            var sqlQuery = @"SELECT v.* FROM Video v 
                            LEFT OUTER JOIN SeenVideo sv ON sv.Id=v.Id 
                            WHERE sv.Id IS NULL 
                            ORDER BY v.PublishedAt DESC 
                            LIMIT ?";
            return DbConnectionAsync.QueryAsync<Video>(sqlQuery, howMuchToTake);


        }
    }
}
