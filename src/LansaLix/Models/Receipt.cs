/*
 * An entity row for a receipt with a UserID and a required Date; the virtual Items collection lets
 * EF lazy-load its items.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Models
{
    public class Receipt
    {
        public int ReceiptId { get; set; }
        public int UserID { get; set; }
        public string StoreName { get; set; }
        public string PurchaseMethod { get; set; }
        public DateTime Date { get; set; }
        public virtual ICollection<Item> Items { get; set; }
    }
}
