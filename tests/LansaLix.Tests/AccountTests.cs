/*
 * Runs account scenarios against the live service over HTTP through the Service helpers. The
 * scenarios are registration, login, request logging, token checks, account and settings updates,
 * and the two verify endpoints. Some assertions also read the Users and APILogRecords tables
 * directly with Query, so they check what is stored and not only what the API answers. Each test
 * makes its own addresses with NewEmail. Rows left in the shared database by earlier tests or runs
 * therefore never match its lookups.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Web.Helpers;
using Microsoft.IdentityModel.Tokens;
using Xunit;
using static LansaLix.Tests.Service;

namespace LansaLix.Tests
{
    public class AccountTests
    {
        [Fact]
        public void RegisterAnswersTheProfileWithDefaultsAndStoresAHashedPassword()
        {
            // A new address keeps the Email lookup below to this account's row alone.
            string email = NewEmail();
            var user = Register(email, "pa55word");

            Assert.Equal(email, (string)user["Email"]);
            // A fresh account with no primary given is its own primary user, so both ids are
            // equal.
            Assert.Equal((int)user["UserId"], (int)user["PrimaryUserID"]);
            Assert.Equal(7, (int)user["DaysBeforeWarrantyNotice"]);
            Assert.True((bool)user["NotifyOnWarrantyExpireDay"] && (bool)user["NotifyBeforeWarrantyExpireDay"]);
            // The stored value must be a hash in the format Crypto.VerifyHashedPassword reads, not
            // the plain text that was sent.
            string stored = (string)Query("SELECT Password FROM Users WHERE Email = @0", email).Single()[0];
            Assert.NotEqual("pa55word", stored);
            Assert.True(Crypto.VerifyHashedPassword(stored, "pa55word"));
            // A primary user id sent along does not link the new account to that user.
            var linked = Json("POST", "/api/register", new { email = NewEmail(), password = "secret1", primaryUserID = (int)user["UserId"] });
            Assert.Equal((int)linked["UserId"], (int)linked["PrimaryUserID"]);
        }

        [Fact]
        public void LoginReturnsATokenAndTheProfile()
        {
            string email = NewEmail();
            // Register answers the key as "UserId" but login's user object spells it "UserID";
            // JObject lookups are case-sensitive, so each is read as the service writes it.
            int id = (int)Register(email)["UserId"];

            var result = Login(email);

            // Only presence is checked here; other tests prove the token works by sending it on
            // authenticated calls.
            Assert.False(string.IsNullOrEmpty((string)result["authenticationToken"]));
            Assert.Equal(id, (int)result["user"]["UserID"]);
            Assert.Equal(id, (int)result["user"]["PrimaryUserID"]);
            Assert.Equal(email, (string)result["user"]["Email"]);
        }

        [Fact]
        public void EveryRequestIsLoggedWithUrlAddressTimeAndStatus()
        {
            // No token is sent, so this request is refused; the check below expects the refusal to
            // be logged as well.
            string path = "/api/user/" + NewEmail() + "/VerifyEmail";
            Send("GET", path);

            // RequestURL holds the full address including the base Url. Single proves exactly one
            // log row exists for this request, and the new email makes that URL unique.
            var row = Query("SELECT RequestIPAddress, RequestTime, ResponseStatusCode FROM APILogRecords WHERE RequestURL = @0", Url + path).Single();
            Assert.Equal("127.0.0.1", row[0]);
            // The logged time is compared with the test machine's local clock, within one minute
            // either way, so the service must log local time.
            Assert.InRange((DateTime)row[1], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // Assert.Equal compares an int with an object here, so the column must read back as a
            // boxed Int32 for the check to pass.
            Assert.Equal(401, row[2]);
        }

        [Fact]
        public void RegisterAndLoginRefuseAMissingOrEmptyEmailOrPassword()
        {
            // Two endpoints times three bodies (no fields, empty email, empty password) gives six
            // requests, and each must get 400.
            foreach (string path in new[] { "/api/register", "/.auth/login/custom" })
            {
                foreach (object body in new object[] { new { }, new { email = "", password = "x" }, new { email = NewEmail(), password = "" } })
                {
                    Assert.Equal(HttpStatusCode.BadRequest, Send("POST", path, body).StatusCode);
                }
            }
        }

        [Fact]
        public void ASecondRegistrationAndAWrongPasswordAreRefused()
        {
            string email = NewEmail();
            Register(email);

            // A repeated email is answered with 401, and the row count afterwards shows no second
            // account was created.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "/api/register", new { email, password = "other" }).StatusCode);
            Assert.Single(Query("SELECT UserID FROM Users WHERE Email = @0", email));
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "/.auth/login/custom", new { email, password = "wrong" }).StatusCode);
        }

        /// <summary>
        /// Builds a token with the configured issuer and audience. It carries Name and Email claims
        /// set to the id and is signed with HMAC-SHA256 over the key's Encoding.Default bytes, the
        /// same way ZumoAuthHandler derives its key. It is valid for 12 hours from notBefore, which
        /// is also its issue time.
        /// </summary>
        private static string Token(int id, string key, DateTime notBefore)
        {
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.Default.GetBytes(key)), SecurityAlgorithms.HmacSha256Signature);
            var claims = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, id.ToString()), new Claim(ClaimTypes.Email, id.ToString()) });
            var handler = new JwtSecurityTokenHandler();
            return handler.WriteToken(handler.CreateJwtSecurityToken(AppSetting("ValidIssuer"), AppSetting("ValidAudience"), claims,
                notBefore, notBefore.AddHours(12), notBefore, credentials));
        }

        [Fact]
        public void NoForgedOrExpiredTokenGets401()
        {
            var (id, _) = NewUser();
            string path = "/api/user/" + id + "/receipts";
            // A valid token must succeed first, since Json asserts 200; this shows the 401s below
            // come from the token and not from the path or user.
            Json("GET", path, token: Token(id, AppSetting("SigningKey"), DateTime.UtcNow));

            string forged = Token(id, "another-key-that-is-long-enough", DateTime.UtcNow);
            // Started 13 hours ago with a 12-hour life, it expired an hour ago. For example,
            // notBefore 00:00 expires at 12:00 and is checked at 13:00, well past the default
            // clock skew.
            string expired = Token(id, AppSetting("SigningKey"), DateTime.UtcNow.AddHours(-13));
            // A null token sends no header at all, "not-a-token" cannot be parsed, the forged one
            // fails its signature, and the expired one fails its lifetime.
            foreach (string token in new[] { null, "not-a-token", forged, expired })
            {
                Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", path, token: token).StatusCode);
            }
        }

        [Fact]
        public void UpdateAccountChangesNameAndPassword()
        {
            string email = NewEmail();
            int id = (int)Register(email)["UserId"];
            string token = (string)Login(email)["authenticationToken"];

            Json("POST", "/api/user/UpdateAccount", new { userID = id, firstName = "Ada", lastName = "King", password = "new-pass" }, token);

            // Logging in with the new password proves the change. The old "secret1", Register's
            // default, must then fail.
            var user = Login(email, "new-pass")["user"];
            Assert.Equal("Ada King", user["FirstName"] + " " + user["LastName"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "/.auth/login/custom", new { email, password = "secret1" }).StatusCode);
        }

        [Fact]
        public void UpdateSettingsKeepsTheOldValueForAnEmptyString()
        {
            string email = NewEmail();
            int id = (int)Register(email)["UserId"];
            string token = (string)Login(email)["authenticationToken"];

            // Empty strings for email, first name and password must keep the stored values. The
            // non-empty last name, both flags and the day count replace theirs.
            var settings = Json("PATCH", "/api/user/UpdateSettings", new
            {
                userID = id, email = "", firstName = "", lastName = "Changed", password = "",
                notifyOnWarrantyExpireDay = false, notifyBeforeWarrantyExpireDay = true, daysBeforeWarrantyNotice = 3
            }, token);

            Assert.Equal(email, (string)settings["Email"]);
            // "Test" is the first name Register always sends, kept because an empty string was
            // given.
            Assert.Equal("Test", (string)settings["FirstName"]);
            Assert.Equal("Changed", (string)settings["LastName"]);
            Assert.False((bool)settings["NotifyOnWarrantyExpireDay"]);
            // Logging in with the old password shows the empty password was ignored, and 3 shows
            // the day count was stored.
            Assert.Equal(3, (int)Login(email, "secret1")["user"]["DaysBeforeWarrantyNotice"]);
            // Another account's email is refused, and both accounts still log in.
            string taken = NewEmail();
            Register(taken);
            var takeIt = new { userID = id, email = taken, firstName = "", lastName = "", password = "" };
            // Taking another account's email gets 403. The two logins after it must still return
            // 200, so neither account was altered.
            Assert.Equal(HttpStatusCode.Forbidden, Send("PATCH", "/api/user/UpdateSettings", takeIt, token).StatusCode);
            Login(taken);
            Login(email);
        }

        [Fact]
        public void VerifyPasswordTellsTheRightPasswordFromAWrongOne()
        {
            var (id, token) = NewUser();

            // The answer body is a bare JSON boolean.
            Assert.True((bool)Json("POST", "/api/user/VerifyPassword", new { userID = id, password = "secret1" }, token));
            Assert.False((bool)Json("POST", "/api/user/VerifyPassword", new { userID = id, password = "secret2" }, token));
        }

        [Fact]
        public void VerifyEmailTellsWhetherAnAccountExists()
        {
            string email = NewEmail();
            Register(email);
            var (_, token) = NewUser();

            // Any logged-in user may ask; the token comes from an account unrelated to the address
            // being checked.
            Assert.True((bool)Json("GET", "/api/user/" + email + "/VerifyEmail", token: token));
            Assert.False((bool)Json("GET", "/api/user/" + NewEmail() + "/VerifyEmail", token: token));
        }

        [Fact]
        public void AnotherUsersIdIsRefused()
        {
            // The token belongs to the first user, while every body names the second user's id, so
            // each call must get 401.
            var (_, token) = NewUser();
            var (other, _) = NewUser();

            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "/api/user/UpdateAccount", new { userID = other, firstName = "X", lastName = "Y", password = "z" }, token).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("PATCH", "/api/user/UpdateSettings", new { userID = other, email = "", firstName = "", lastName = "", password = "" }, token).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "/api/user/VerifyPassword", new { userID = other, password = "secret1" }, token).StatusCode);
        }
    }
}
