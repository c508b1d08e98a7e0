/*
 * An entity row for a purchased item. By EF convention, ReceiptId is the foreign key behind
 * Receipt.Items, and every date may be null.
 */
using System;

namespace LansaLix.Models
{
    public class Item
    {
        public int ItemId { get; set; }
        public int ReceiptId { get; set; }
        public string Name { get; set; }
        public DateTime? DatePurchased { get; set; }
        public DateTime? CreditCardWarrantyDate { get; set; }
        public DateTime? ExtendedWarrantyDate { get; set; }
        public DateTime? ManufacturerWarrantyDate { get; set; }
        public DateTime? StoreReturnDate { get; set; }
    }
}
