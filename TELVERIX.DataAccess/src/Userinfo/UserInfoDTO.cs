/*
 * Holds the userinfo reply read by GetUserInfoQuery, which copies all seven fields into the domain
 * UserInfo.
 */
namespace TELVERIX.DataAccess.Userinfo
{
    public class UserInfoDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }
        public string picture { get; set; }
        public string gender { get; set; }
        public string locale { get; set; }
    }
}
