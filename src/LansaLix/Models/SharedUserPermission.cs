/*
 * An entity keyed by the pair PrimaryUserID and SharedUserID, so each pair is stored once, with a
 * shared email of up to 100 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LansaLix.Models
{
    public class SharedUserPermission
    {
        [Key, Column(Order = 0)]
        public int PrimaryUserID { get; set; }
        [Key, Column(Order = 1)]
        public int SharedUserID { get; set; }
        [MaxLength(100)]
        public string SharedUserEmail { get; set; }
    }
}
