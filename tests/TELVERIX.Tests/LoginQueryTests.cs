/*
 * Checks that LoginQuery.IsTokenExpired treats a one-hour token as expired near its end: at 54
 * minutes old it is still valid, and at 56 minutes old it is expired.
 */
using System;
using TELVERIX.DataAccess.Login;
using Xunit;

namespace TELVERIX.Tests
{
    public class LoginQueryTests
    {
        [Theory]
        [InlineData(-54, false)]
        [InlineData(-56, true)]
        public void IsTokenExpired_CountsATokenExpiredFiveMinutesEarly(int minutesSinceCreation, bool expired)
        {
            var token = new LoginQueryResponse { expires_in = 3600, created_at = DateTime.UtcNow.AddMinutes(minutesSinceCreation).Ticks };

            Assert.Equal(expired, LoginQuery.IsTokenExpired(token));
        }
    }
}
