/*
 * Fetches the signed-in user's profile from the OAuth2 userinfo endpoint and keeps one local copy
 * of it. The local read returns the first stored UserInfo, or null when there is none. The remote
 * reply is mapped field by field, and saving inserts or replaces the row. The seen-video queries
 * in this document run this query to get the user id.
 */
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;
using TELVERIX.DataAccess.Userinfo;

namespace TELVERIX.DataAccess
{
    public class GetUserInfoQuery : StandardQueryBase<UserInfo>
    {
        protected override string UriSuffix
        {
            get { return ""; }
        }

        protected override string BaseUrl
        {
            // The endpoint sits under the server root rather than the API path, so BaseUrl is
            // overridden and the suffix is left empty.
            get { return ServerRoot + "oauth2/v1/userinfo"; }
        }

        protected override Task<UserInfo> ExecuteLocalAsync()
        {
            return StandardQueryBase.DbConnectionAsync.Table<UserInfo>().FirstOrDefaultAsync();
        }

        protected override async Task<UserInfo> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            var remote = await ExecuteGetAsync<UserInfoDTO>(cancellationToken).ConfigureAwait(false);

            if (IsNotModified)
                return null;

            return MapDTOToDomain(remote);
        }

        private UserInfo MapDTOToDomain(UserInfoDTO dto)
        {
            return new UserInfo
            {
                Id = dto.Id,
                FamilyName = dto.family_name,
                Gender = dto.gender,
                GivenName = dto.given_name,
                Locale = dto.locale,
                Name = dto.Name,
                Picture = dto.picture
            };
        }

        protected override Task SaveLocalAsync(UserInfo toSave)
        {
            return StandardQueryBase.DbConnectionAsync.InsertOrReplaceAsync(toSave);
        }
    }
}
