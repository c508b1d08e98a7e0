/*
 * An entity row that copies an item's details as text and nullable dates, with image names and
 * their update times, plus two delete flags.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LansaLix.Models
{
    public class DeletedItem
    {
        /// <summary>
        /// The [Key] attribute is needed because ItemId fits neither Id nor DeletedItemId, the key
        /// names EF picks by convention.
        /// </summary>
        [Key]
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        public string ItemPrice { get; set; }
        public string ItemModelNumber { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public string ReceiptImageName { get; set; }
        public DateTime? ReceiptImageUpdatedAt { get; set; }
        public string ItemImageName { get; set; }
        public DateTime? ItemImageUpdatedAt { get; set; }
        public string ItemRMA { get; set; }
        public DateTime? DeviceCreatedAt { get; set; }
        public bool ItemDeleted { get; set; }
        public bool ItemDeleteSent { get; set; }
    }
}
