/*
 * Handles a custom login: a POST with an email and password is checked against the stored user and
 * its password hash, and on success an HMAC-SHA256 signed JWT is built and returned with the
 * user's profile. The constructor opens a database context and reads the signing key, audience and
 * issuer from app settings. Post uses the context for the lookup, and createToken uses the three
 * settings. The context lives as long as the controller and is released in Dispose.
 */
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Web.Http;
using System.Web.Http.Description;
using LansaLix.Models;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.Web.Helpers;

namespace LansaLix.Controllers
{
    /// <summary>
    /// The attribute route fixes the login URL at .auth/login/custom.
    /// </summary>
    [Route(".auth/login/custom")]
    public class CustomAuthController : ApiController
    {
        private IxdevikReceiptsContext db;
        private string signingKey;
        private string audience;
        private string issuer;

        public CustomAuthController()
        {
            db = new IxdevikReceiptsContext();
            // A missing SigningKey stays null here and only fails later, when createToken turns it
            // into key bytes.
            signingKey = ConfigurationManager.AppSettings["SigningKey"];
            audience = ConfigurationManager.AppSettings["ValidAudience"];
            issuer = ConfigurationManager.AppSettings["ValidIssuer"];
        }

        [HttpPost]
        //Post {"email":"user@example.com","password":"xxxx"}
        public IHttpActionResult Post([FromBody]User body)
        {
            // Null or empty fields are rejected before any database query, so
            // {"email":"a@b","password":""} returns 400 here.
            if (body == null ||
                body.Email == null || body.Password == null ||
                body.Email.Length == 0 || body.Password.Length == 0)
            {
                return BadRequest("Invalid username or password");
            }

            // Find db user corresponding to the loginModel
            User existingUser = db.Users.Where(user => user.Email.Equals(body.Email)).SingleOrDefault();

            // Validate Username and Password
            if (existingUser == null || !Crypto.VerifyHashedPassword(existingUser.Password, body.Password))
            {
                // The same 401 is returned for an unknown email and for a wrong password, so the
                // response does not reveal which check failed.
                return Unauthorized();
            }

            // We're authenticated! Create and return a token.
            string token = createToken(existingUser.UserID.ToString(), existingUser.PrimaryUserID.ToString());

            // Send OK, token and profile must match ZUMOAPPAUTH in service
            return Ok(new LoginResult()
            {
                AuthenticationToken = token,
                User = new LoginResultUser()
                {
                    Email = existingUser.Email,
                    UserID = existingUser.UserID,
                    FirstName = existingUser.FirstName,
                    LastName = existingUser.LastName,
                    PrimaryUserID = existingUser.PrimaryUserID,
                    NotifyOnWarrantyExpireDay = existingUser.NotifyOnWarrantyExpireDay,
                    NotifyBeforeWarrantyExpireDay = existingUser.NotifyBeforeWarrantyExpireDay,
                    DaysBeforeWarrantyNotice = existingUser.DaysBeforeWarrantyNotice,
                    AuthToken = token
                }
            });

        }

        /// <summary>
        /// Builds the signed token string: the name claim holds the user ID and the email claim
        /// holds the primary user ID, with issuer and audience from configuration and a lifetime of
        /// 12 hours from now.
        /// </summary>
        private string createToken(string userid, string PrimaryUserID)
        {
            // Set issued at date
            DateTime issuedAt = DateTime.UtcNow;
            // Set the time when it expires.
            // As mobile app does not handle rejection when token expires
            // Increase expiry time to 12 hours
            DateTime expires = DateTime.UtcNow.AddHours(12);

            // http://stackoverflow.com/questions/18223868/how-to-encrypt-jwt-security-token
            var tokenHandler = new JwtSecurityTokenHandler();

            // Create a ClaimsIdentity with all the claims for this user.
            ClaimsIdentity claimsIdentity = new ClaimsIdentity(new Claim[]
            {
                new Claim(ClaimTypes.Name, userid),                   // Unique Username
                new Claim(ClaimTypes.Email, PrimaryUserID), // Primary user ID
            });

            // Create the signing credentials to sign the token.
            var signingCredentials = new SigningCredentials(
                    new SymmetricSecurityKey(Encoding.Default.GetBytes(signingKey)),
                     SecurityAlgorithms.HmacSha256Signature);
            string tokenString = string.Empty;

            try
            {
                // The argument order is issuer, audience, subject, notBefore, expires, issuedAt,
                // then credentials; issuedAt fills both notBefore and issuedAt, so the token is
                // valid at once.
                var securityToken =
                    tokenHandler.CreateJwtSecurityToken(
                       issuer,
                       audience,
                        claimsIdentity,
                       issuedAt,
                       expires,
                       issuedAt,
                       signingCredentials
                       );

                // WriteToken serializes the token into the compact header.payload.signature form
                // that is returned to the caller.
                tokenString = tokenHandler.WriteToken(securityToken);
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return tokenString;
        }

        protected override void Dispose(bool disposing)
        {
            // The context is released only on managed disposal, not on the finalizer path.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Does the same check as Post, but FirstOrDefault takes the first matching email instead
        /// of failing when several match; it returns false for an unknown user or a wrong password.
        /// </summary>
        private bool IsValidUser(User user)
        {
            User existingUser =
                db.Users.FirstOrDefault(
                    u => u.Email.Equals(user.Email));

            return existingUser != null && Crypto.VerifyHashedPassword(existingUser.Password, user.Password);
        }
    }

    // http://stackoverflow.com/questions/35313874/net-web-api-2-response-message-declaring-the-properties-of-a-class-to-be-resolv
    public class LoginResult
    {
        /// <summary>
        /// These attributes fix the JSON keys as authenticationToken and user, whatever casing the
        /// serializer is otherwise set to use.
        /// </summary>
        [JsonProperty(PropertyName = "authenticationToken")]
        public string AuthenticationToken { get; set; }
        [JsonProperty(PropertyName = "user")]
        public LoginResultUser User { get; set; }
    }

    /// <summary>
    /// Holds the profile returned next to the token; AuthToken repeats the same token string inside
    /// the user object.
    /// </summary>
    public class LoginResultUser
    {
        public string Email { get; set; }
        public int UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int PrimaryUserID { get; set; }
        public bool NotifyOnWarrantyExpireDay { get; set; }
        public bool NotifyBeforeWarrantyExpireDay { get; set; }
        public int DaysBeforeWarrantyNotice { get; set; }
        public string AuthToken { get; set; }
    }
}
