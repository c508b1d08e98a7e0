/*
 * Registers users at api/register: it requires a non-empty email and password, rejects an email
 * already stored, hashes the password, applies default warranty-notice settings and inserts the
 * user. A second save then sets PrimaryUserID to the UserID just generated, so a new account is
 * its own primary user. The response copies profile fields into RegistrationLoginResult and leaves
 * AuthenticationToken unset. Signing key, audience and issuer are read from app settings in the
 * constructor.
 */
using System;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Configuration;
using System.Data.Entity;
using LansaLix.Models;
using System.Web.Helpers;

namespace LansaLix.Controllers
{
    [RoutePrefix("api")]
    public class RegisterController : ApiController
    {
        private IxdevikReceiptsContext db;
        private string signingKey;
        private string audience;
        private string issuer;

        public RegisterController()
        {
            this.db = new IxdevikReceiptsContext();
            signingKey = ConfigurationManager.AppSettings["SigningKey"];
            audience = ConfigurationManager.AppSettings["ValidAudience"];
            issuer = ConfigurationManager.AppSettings["ValidIssuer"];
        }

        /// <summary>
        /// With no verb attribute, Web API maps this method to HTTP POST because its name starts
        /// with "Post".
        /// </summary>
        [Route("register")]
        public IHttpActionResult PostRegister([FromBody] User user)
        {
            if (user == null || user.Email == null || user.Password == null || user.Email.Length == 0 || user.Password.Length == 0)
            {
                return BadRequest();
            }

            if (DoesEmailExist(user.Email))
            {
                // A duplicate email yields 401 rather than 400.
                return Unauthorized();
            }

            // Crypto.HashPassword returns a salted hash, so two equal passwords are stored as
            // different strings.
            user.Password = Crypto.HashPassword(user.Password);

            user.DaysBeforeWarrantyNotice = 7;
            user.NotifyOnWarrantyExpireDay = true;
            user.NotifyBeforeWarrantyExpireDay = true;

            User result = db.Users.Add(user);
            db.SaveChanges();

            // UserID exists only after the first SaveChanges, which is why a second save is
            // needed.
            result.PrimaryUserID = result.UserID;
            db.Users.Attach(result);
            // Marks the whole row modified, so the second save writes PrimaryUserID.
            db.Entry(result).State = EntityState.Modified;
            db.SaveChanges();

            return Ok(new RegistrationLoginResult { Email = result.Email, UserId = result.UserID, FirstName = result.FirstName, LastName = result.LastName, PrimaryUserID = result.PrimaryUserID,
                NotifyOnWarrantyExpireDay = result.NotifyOnWarrantyExpireDay, NotifyBeforeWarrantyExpireDay = result.NotifyBeforeWarrantyExpireDay, DaysBeforeWarrantyNotice = result.DaysBeforeWarrantyNotice });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the context this controller created.
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool IsValidUser(User user)
        {
            return db.Users.Where(u => u.Email.Equals(user.Email) && u.Password.Equals(user.Password)).Count() > 0;
        }
        private bool DoesEmailExist(string email)
        {
            // Equals becomes an equality test in the database query, so case matching follows the
            // column's collation.
            return db.Users.Where(u => u.Email.Equals(email)).Count() > 0;
        }

        public class RegistrationLoginResult
        {
            public string AuthenticationToken { get; set; }
            public string Email { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public int PrimaryUserID { get; set; }
            public int UserId { get; set; }
            public bool NotifyOnWarrantyExpireDay { get; set; }
            public bool NotifyBeforeWarrantyExpireDay { get; set; }
            public int DaysBeforeWarrantyNotice { get; set; }
        }
    }
}
