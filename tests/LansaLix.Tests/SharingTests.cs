/*
 * Runs account-sharing scenarios. A primary user invites an address, and the service creates a
 * shared user and mails the password, which the test reads back from the stored mail files. xUnit
 * builds a new instance for each test, so the constructor registers a fresh primary user with one
 * receipt for every test. Invite depends on that primary and its token. The tests check what the
 * shared user sees after logging in, plus listing, the primary-email lookup, refusals and removal.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using static LansaLix.Tests.Service;

namespace LansaLix.Tests
{
    public class SharingTests
    {
        /// <summary>
        /// The initializer runs before the constructor body, so the address is ready when Register
        /// is called.
        /// </summary>
        private readonly string primaryEmail = NewEmail();
        private readonly int primaryId;
        private readonly string primaryToken;

        public SharingTests()
        {
            primaryId = (int)Register(primaryEmail)["UserId"];
            primaryToken = (string)Login(primaryEmail)["authenticationToken"];
            // This single receipt, with its "Lamp" item, is what a shared user is expected to see.
            NewReceipt(primaryToken, "Primary's store", new DateTime(2026, 5, 1), new { name = "Lamp" });
        }

        // Invites a new address; answers it, the shared user's id and the password from the invitation.
        private (string email, int id, string password) Invite()
        {
            string email = NewEmail();
            // The answer is the permission record, which carries the new SharedUserID.
            var permission = Json("POST", "/api/user/SharedUserEmails", new { primaryUserID = primaryId, sharedUserEmail = email }, primaryToken);
            // Takes the first run of non-blank characters after "Password: " in the only message
            // to the address; Single fails if no message or more than one was stored.
            string password = Regex.Match(MailTo(email).Single(), @"Password: (\S+)").Groups[1].Value;
            return (email, (int)permission["SharedUserID"], password);
        }

        [Fact]
        public void TheInvitationMailsAPasswordThatLogsTheSharedUserIntoThePrimaryAccount()
        {
            var shared = Invite();

            var login = Login(shared.email, shared.password);

            // The shared user keeps its own id but reports the inviting user as primary.
            Assert.Equal(shared.id, (int)login["user"]["UserID"]);
            Assert.Equal(primaryId, (int)login["user"]["PrimaryUserID"]);
            // Asking with the shared user's own id still returns the primary's receipt, so
            // receipts follow the primary account.
            var receipts = Json("GET", "/api/user/" + shared.id + "/receipts", token: (string)login["authenticationToken"]);
            Assert.Equal("Primary's store", (string)receipts.Single()["StoreName"]);
            var items = Json("GET", "/api/receipt/" + receipts.Single()["ReceiptId"] + "/items", token: (string)login["authenticationToken"]);
            // The items endpoint spells the key "name" in lower case.
            Assert.Equal("Lamp", (string)items.Single()["name"]);
        }

        [Fact]
        public void ThePrimaryListsItsSharedUsers()
        {
            var first = Invite();
            var second = Invite();

            var list = Json("GET", "/api/user/" + primaryId + "/SharedUserEmails", token: primaryToken);

            // Both sides are sorted, since the listing order is not part of the contract checked
            // here.
            Assert.Equal(new[] { first.email, second.email }.OrderBy(e => e), list.Select(p => (string)p["SharedUserEmail"]).OrderBy(e => e));
        }

        [Fact]
        public void ASharedUserGetsThePrimaryAccountsEmail()
        {
            var shared = Invite();
            string token = (string)Login(shared.email, shared.password)["authenticationToken"];

            // The answer is a bare JSON string.
            Assert.Equal(primaryEmail, (string)Json("GET", "/api/user/GetPrimaryUserEmail", token: token));
        }

        [Fact]
        public void InvitingAnExistingEmailIsForbiddenAndSendsNothing()
        {
            string existing = NewEmail();
            Register(existing);

            var response = Send("POST", "/api/user/SharedUserEmails", new { primaryUserID = primaryId, sharedUserEmail = existing }, primaryToken);

            // An address that already has an account gets 403, and no mail file for it may appear.
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Empty(MailTo(existing));
        }

        [Fact]
        public void APrimaryUserIdThatIsNotTheCallersIsRefused()
        {
            var shared = Invite();
            var (otherId, otherToken) = NewUser();
            string email = NewEmail();

            // The primary's token with someone else's id, and another user's token against the
            // primary's sharing, must both get 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "/api/user/SharedUserEmails", new { primaryUserID = otherId, sharedUserEmail = email }, primaryToken).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("DELETE", "/api/user/RemoveSharedUser", new { primaryUserID = primaryId, sharedUserID = shared.id }, otherToken).StatusCode);
            Assert.Empty(MailTo(email));
            // The refusals had no effect: no invitation mail was sent and the permission row is
            // still there.
            Assert.Single(Query("SELECT SharedUserID FROM SharedUserPermissions WHERE SharedUserID = @0", shared.id));
        }

        [Fact]
        public void ARemovedSharedUserBecomesTheirOwnPrimary()
        {
            var shared = Invite();

            // After removal the permission row is gone, but the mailed password still logs in. The
            // former shared user is now its own primary with no receipts of its own.
            Json("DELETE", "/api/user/RemoveSharedUser", new { primaryUserID = primaryId, sharedUserID = shared.id }, primaryToken);

            Assert.Empty(Query("SELECT SharedUserID FROM SharedUserPermissions WHERE SharedUserID = @0", shared.id));
            var login = Login(shared.email, shared.password);
            Assert.Equal(shared.id, (int)login["user"]["PrimaryUserID"]);
            Assert.Empty(Json("GET", "/api/user/" + shared.id + "/receipts", token: (string)login["authenticationToken"]));
        }
    }
}
