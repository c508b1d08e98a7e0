/*
 * An entity with the composite key ReceiptId then FileName, in that column order, plus an int
 * Order value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LansaLix.Models
{
    public class Image
    {
        [Key, Column(Order = 0)]
        public int ReceiptId { get; set; }
        [Key, Column(Order = 1)]
        public string FileName { get; set; }
        public int Order { get; set; }
    }
}
