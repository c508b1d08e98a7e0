/*
 * Serves per-account REST endpoints under api/user for receipts, items, shared users and account
 * settings, all backed by one receipts database context per controller instance. Every endpoint
 * except the email-existence check resolves the caller from claims first: the first claim is read
 * as the caller's own user ID and the second as the primary account ID. Data reads are scoped by
 * the primary ID, so a shared user sees the primary owner's receipts. Shared users are created by
 * the primary owner, linked through SharedUserPermission rows, and unlinked by pointing their
 * primary ID back at themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using LansaLix.Models;
using System.Security.Claims;
using System.Data.Entity;
using System.Collections;
using LansaLix.Util;
using System.Security.Cryptography;
using System.Web.Http.Results;
using System.Web;
using System.Web.Helpers;

namespace LansaLix.Controllers
{
    [RoutePrefix("api/user")]
    public class UsersController : ApiController
    {
        /// <summary>
        /// One context per controller instance, so entities loaded earlier in a request stay
        /// tracked until SaveChanges in that same request.
        /// </summary>
        private IxdevikReceiptsContext db = new IxdevikReceiptsContext();

        /// <summary>
        /// Gets the receipts of a specified user
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        [Authorize]
        [HttpGet]
        [Route("{userID:int}/receipts")]
        public IHttpActionResult GetReceipts(int userID)
        {
            int? primaryID = GetPrimaryUserID();
            if (primaryID is null)
            {
                return Unauthorized();
            }
            // Filters by the primary ID from the claims, not by the route value, so a shared user
            // gets the owner's receipts.
            IQueryable<Receipt> receipts = db.Receipts.Where(r => r.UserID == primaryID);
            return Ok(receipts.ToList());
        }

        /// <summary>
        /// Gets all the receipts items of a specified user
        /// </summary>
        /// <param name="userID"></param>
        /// <returns>All retrieved items</returns>
        [Authorize]
        [HttpGet]
        [Route("{userID:int}/items")]
        public IHttpActionResult GetItems(int userID)
        {
            int? primaryID = GetPrimaryUserID();
            if (primaryID is null)
            {
                return Unauthorized();
            }
            IQueryable<Receipt> receipts = db.Receipts.Where(r => r.UserID == primaryID);
            // This loads every matching receipt only to count them; with none, the response is a
            // 200 with no body instead of an empty list.
            if (receipts.ToList().Count == 0)
            {
                return Ok();
            }
            // The receipt IDs stay a subquery, so this becomes one database query; it runs when
            // the result is serialized, not here.
            var items = db.Items.Where(item => receipts.Select(receipt => receipt.ReceiptId).Contains(item.ReceiptId));
            
            return Ok(items);
        }
        
        /// <summary>
        /// Gets 5 most recently added items of a specified user
        /// </summary>
        /// <param name="userID"></param>
        /// <returns>5 most recently added items</returns>
        [Authorize]
        [HttpGet]
        [Route("{userID:int}/latestItems")]
        public IHttpActionResult LatestItems(int userID)
        {
            int? primaryID = GetPrimaryUserID();
            if (primaryID == null)
            {
                return Unauthorized();
            }

            // Walks receipts newest first and collects their items until five are gathered, e.g.
            // receipts holding 3, 4 and 2 items give all 3 from the newest plus the first 2 of the
            // next.
            List<Item> items = new List<Item>();

            foreach (Receipt receipt in db.Receipts.Where(r => r.UserID == primaryID).Include("Items").OrderByDescending(r => r.Date))
            {
                foreach (Item item in receipt.Items)
                {
                    // DatePurchased is copied from the parent receipt onto the tracked item for
                    // the response; nothing here calls SaveChanges.
                    item.DatePurchased = receipt.Date;
                    items.Add(item);
                    if (items.Count == 5)
                    {
                        return Ok(items);
                    }
                }
            }
            
            return Ok(items);
        }
        
        [Authorize]
        [HttpGet]
        [Route("{userID:int}/CloseWarrantyItems")]
        public IHttpActionResult GetCloseWarrantyItems(int userID)
        {
            int? primaryID = GetPrimaryUserID();
            if (primaryID == null)
            {
                return Unauthorized();
            }

            // The window runs from midnight yesterday to midnight seven days after today, both
            // ends inclusive: if today is day D, it covers D-1 00:00 through D+7 00:00, so a date
            // later on day D+7 falls outside.
            List<Item> items = new List<Item>();
            DateTime rangeStart = DateTime.Today.AddDays(-1);
            DateTime rangeEnd = rangeStart.AddDays(8);
            
            foreach (Receipt receipt in db.Receipts.Where(r => r.UserID == primaryID).Include("Items").OrderByDescending(r => r.Date))
            {
                foreach (Item item in receipt.Items)
                {
                    // An item is added once if any of its four dates falls in the window, even
                    // when several do.
                    if ((item.CreditCardWarrantyDate >= rangeStart && item.CreditCardWarrantyDate <= rangeEnd)
                        || (item.ExtendedWarrantyDate >= rangeStart && item.ExtendedWarrantyDate <= rangeEnd)
                        || (item.ManufacturerWarrantyDate >= rangeStart && item.ManufacturerWarrantyDate <= rangeEnd)
                        || (item.StoreReturnDate >= rangeStart && item.StoreReturnDate <= rangeEnd))
                    {
                        items.Add(item);
                    }
                }
            }

            return Ok(items);
        }

        [Authorize]
        [HttpGet]
        [Route("{userID:int}/SharedUserEmails")]
        public IHttpActionResult SharedUserEmails(int userID)
        {
            int? primaryID = GetPrimaryUserID();
            if (primaryID is null)
            {
                return Unauthorized();
            }
            
            // Returns the permission rows owned by the primary account, not only the email strings
            // the route name suggests.
            IEnumerable<SharedUserPermission> sharedUsers = db.SharedUserPermissions.Where(p => p.PrimaryUserID == primaryID);

            return Ok(sharedUsers);
        }


        [Authorize]
        [HttpGet]
        [Route("GetPrimaryUserEmail")]
        public IHttpActionResult GetPrimaryUserEmail()
        {
            int? primaryID = GetPrimaryUserID();
            if (primaryID is null)
            {
                return Unauthorized();
            }
            // Looks up by primary ID, so a shared user receives the owner's email rather than
            // their own.
            string email = db.Users.Find(primaryID).Email;

            return Ok(email);
        }

        /// <summary>
        /// This function posts a new shared email to the database if the primaryUserId is verified
        /// </summary>
        /// <param name="permission"></param>
        /// <returns></returns>
        [Authorize]
        [HttpPost]
        [Route("SharedUserEmails")]
        public IHttpActionResult PostSharedUserEmails([FromBody] SharedUserPermission permission)
        {
            int? primaryID = GetPrimaryUserID();
            // The body must name the caller's own primary account; a caller without the second
            // claim gets a null ID here.
            if (primaryID != permission.PrimaryUserID)
            {
                return Unauthorized();
            }
            if (DoesEmailExist(permission.SharedUserEmail))
            {
                return StatusCode(HttpStatusCode.Forbidden);  
            }
            User user = new User();           
            // A GUID's 32 hex digits, cut to the first 6 and followed by "A", give a 7-character
            // temporary password such as six lowercase hex characters then A.
            String sharedUserTempPassword = Guid.NewGuid().ToString().Replace("-", String.Empty).Substring(0, 6) + "A";
            user.Email = permission.SharedUserEmail;
            user.Password = Crypto.HashPassword(sharedUserTempPassword);
            user.PrimaryUserID = permission.PrimaryUserID;
            user.DaysBeforeWarrantyNotice = 7;
            user.NotifyOnWarrantyExpireDay = true;
            user.NotifyBeforeWarrantyExpireDay = true;
            db.Users.Add(user);
            // Saved first so the database assigns the new UserID, which the permission row below
            // needs.
            db.SaveChanges();

            // The new account is found again by email; DoesEmailExist above ensured no other
            // account used that address.
            permission.SharedUserID = db.Users.Where(dbUser => dbUser.Email.Equals(user.Email)).FirstOrDefault().UserID;
            db.SharedUserPermissions.Add(permission);
            db.SaveChanges();

            var primaryUserEmail = db.Users.Find(permission.PrimaryUserID).Email;
            String sharedUserMessage = "Hello,\n\n" +
                "You've received an invitation from " + primaryUserEmail + " to join Receipts & Warranties\n" +
                 "as a shared user. This will give you access their receipt and warranty information, and changes made will\n" +
                 "be synced between you. Your login information is:\n\n" +
                 "\t\t Email: " + permission.SharedUserEmail + "\n" + 
                 "\t\t Password: " + sharedUserTempPassword + "\n\n" +
                 "(Note that you can change your password after logging in)";

            // Both the user and the permission are already saved, so a mail failure returns 400
            // while the new account stays in place.
            try
            {
                Email.SendEmail(permission.SharedUserEmail, "Receipts & Warranties Shared User Registration", sharedUserMessage);
            }
            catch (Exception)
            {
                return BadRequest();
            }
            return Ok(permission);
        }

        [Authorize]
        [HttpPost]
        [Route("UpdateAccount")]
        public IHttpActionResult UpdateAccount([FromBody] User user)
        {
            var primaryId = GetPrimaryUserID();
            int? currentUserID = GetCurrentUserID();
            // Only the signed-in user may update their own record, and the primary claim must also
            // be present.
            if (primaryId is null || currentUserID is null || currentUserID.Value != user.UserID)
            {
                return Unauthorized();
            }

            User currentUser = db.Users.Find(user.UserID);
		
            currentUser.FirstName = user.FirstName;
            currentUser.LastName = user.LastName;
            // The password is hashed from the body every time, so this endpoint always replaces
            // it.
            currentUser.Password = Crypto.HashPassword(user.Password);
            currentUser.PrimaryUserID = (int)primaryId;
            db.Users.Attach(currentUser);
            // Marking the entity Modified makes SaveChanges write every column, not only the ones
            // changed above.
            db.Entry(currentUser).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();

			return Ok();
		}

        /// <summary>
        /// This method updates the user account fields from the Account settings screen and returns the updated settings
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        [Authorize]
        [HttpPatch]
        [Route("UpdateSettings")]
        public IHttpActionResult UpdateSettings([FromBody] User user)
        {
            var primaryId = GetPrimaryUserID();
            int? currentUserID = GetCurrentUserID();
            if (primaryId is null || currentUserID is null || currentUserID.Value != user.UserID)
            {
                return Unauthorized();
            }

            User currentUser = db.Users.Find(user.UserID);
            // The case-insensitive check lets a user resubmit their own address in another casing
            // without being refused as a duplicate.
            if (!user.Email.Equals(currentUser.Email, StringComparison.InvariantCultureIgnoreCase) && DoesEmailExist(user.Email))
            {
                return StatusCode(HttpStatusCode.Forbidden);
            }
		    
            
            // An empty string keeps the stored value, so the client can send blanks for fields it
            // does not change; the notification settings below are always overwritten.
            currentUser.Email = (user.Email.Count() > 0) ? user.Email : currentUser.Email;
            currentUser.FirstName = (user.FirstName.Count() > 0) ? user.FirstName : currentUser.FirstName;
            currentUser.LastName = (user.LastName.Count() > 0) ? user.LastName : currentUser.LastName;
            currentUser.Password = (user.Password.Count() > 0) ? Crypto.HashPassword(user.Password) : currentUser.Password;
            currentUser.NotifyOnWarrantyExpireDay = user.NotifyOnWarrantyExpireDay;
            currentUser.NotifyBeforeWarrantyExpireDay = user.NotifyBeforeWarrantyExpireDay;
            currentUser.DaysBeforeWarrantyNotice = user.DaysBeforeWarrantyNotice;
            db.Users.Attach(currentUser);
            db.Entry(currentUser).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            // The response is built from the saved entity and leaves out the password hash and
            // IDs.
            var updatedAccountSettings = new UpdatedAccountSettings()
            {
                Email = currentUser.Email,
                FirstName = currentUser.FirstName,
                LastName = currentUser.LastName,
                NotifyOnWarrantyExpireDay = currentUser.NotifyOnWarrantyExpireDay,
                NotifyBeforeWarrantyExpireDay = currentUser.NotifyBeforeWarrantyExpireDay,
                DaysBeforeWarrantyNotice = currentUser.DaysBeforeWarrantyNotice
            };
            return Ok(updatedAccountSettings);
		}

        [Authorize]
        [HttpPost]
        [Route("VerifyPassword")]
        public IHttpActionResult VerifyPassword([FromBody] User body)
        {
            int? userID = GetCurrentUserID();
            if (userID is null || userID.Value != body.UserID)
            {
                return Unauthorized();
            }

            User user = db.Users.Find(body.UserID);

            // Returns true or false in the body instead of an error status when the password does
            // not match.
            return Ok(Crypto.VerifyHashedPassword(user.Password, body.Password));
        }

        [Authorize]
        [HttpGet]
        [Route("{email}/VerifyEmail")]
        public IHttpActionResult VerifyExist(String email)
        {
            // Requires sign-in but no ownership check; any caller can ask whether an address is
            // registered.
            return Ok(DoesEmailExist(email));
        }

        // Check if the specified email already exists in the db
        private Boolean DoesEmailExist(String email)
        {
            // Counts matching rows in the database; any count above zero means the address is
            // taken.
            int count = db.Users.Where(u => u.Email.Equals(email, StringComparison.InvariantCultureIgnoreCase)).Count();
            return count > 0;
        }

        /// <summary>
        /// This method removes a shared user and erases the the user in the SharedUserPermissions
        /// </summary>
        /// <param name="permission"></param>
        /// <returns></returns>
        [Authorize]
        [HttpDelete]
        [Route("RemoveSharedUser")]
        public IHttpActionResult RemoveSharedUser([FromBody] SharedUserPermission permission)
        {
            int? userID = GetPrimaryUserID();
            if (userID is null || userID.Value != permission.PrimaryUserID)
            {
                return Unauthorized();
            }
            
            // The two arguments follow the key order of the permission entity: primary ID first,
            // then shared user ID.
            SharedUserPermission sharedUser = db.SharedUserPermissions.Find(permission.PrimaryUserID, permission.SharedUserID);
            db.SharedUserPermissions.Remove(sharedUser);
            
            // Set the sharedUsers primaryId to themselves.
            User sharedUserAccount = db.Users.Find(permission.SharedUserID);
            // Once the shared user is their own primary, the primary claim and the data scoping in
            // the read endpoints point at their own account rather than the former owner's.
            sharedUserAccount.PrimaryUserID = sharedUserAccount.UserID;
            db.Users.Attach(sharedUserAccount);
            db.Entry(sharedUserAccount).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
			// Returns the removed permission row as it was before deletion.
			return Ok(sharedUser);
		}

        private int? GetPrimaryUserID()
        {
            // Depends on claim order: the second claim issued to the identity is taken as the
            // primary account ID, and a missing second claim gives null.
            var claim = (this.User.Identity as ClaimsIdentity).Claims.Skip(1).Take(1).FirstOrDefault()?.Value;
            if (claim is null)
            {
                return null;
            }
            // Convert.ToInt32 throws a FormatException if the claim value is not numeric.
            return Convert.ToInt32(claim);
        }
        private int? GetCurrentUserID()
        {
            // The first claim is taken as the caller's own user ID, the counterpart to the
            // second-claim read above.
            var claim = (this.User.Identity as ClaimsIdentity).Claims?.FirstOrDefault()?.Value;

            if (claim is null)
            {
                return null;
            }
            return Convert.ToInt32(claim);
        }

        /// <summary>
        /// Response shape for UpdateSettings, returning the stored settings without exposing the
        /// password.
        /// </summary>
        private class UpdatedAccountSettings
        {
            public string Email { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public bool NotifyOnWarrantyExpireDay { get; set; }
            public bool NotifyBeforeWarrantyExpireDay { get; set; }
            public int DaysBeforeWarrantyNotice { get; set; }
        }
    }
}
