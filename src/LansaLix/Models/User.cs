/*
 * An entity row for each user, keyed by UserID, with an email of up to 100 characters, a
 * PrimaryUserID link and warranty-notice settings.
 */
using System.ComponentModel.DataAnnotations;

namespace LansaLix.Models
{
    public class User
    {
        public int UserID { get; set; }
        [MaxLength(100)]
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int PrimaryUserID { get; set; }
        public bool NotifyOnWarrantyExpireDay { get; set; }
        public bool NotifyBeforeWarrantyExpireDay { get; set; }
        public int DaysBeforeWarrantyNotice { get; set; }
    }
}
