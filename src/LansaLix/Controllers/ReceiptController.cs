/*
 * Serves authenticated receipt endpoints under api/receipt for creating a receipt, attaching and
 * deleting its images, listing its items, replacing its item set and fields, and deleting it. Each
 * action gets the caller's user ID from a claim through GetPrimaryUserID, either directly or via
 * IsOwnReceipt, which matches a receipt row's UserID against that ID. All actions stage changes on
 * one IxdevikReceiptsContext created per controller instance and then persist them with
 * SaveChanges. Uploaded images arrive as base64, are written as JPEG files under ~/Receipts/, and
 * are then recorded as Image rows keyed by receipt ID and file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using LansaLix.Models;
using System.Data.Entity.Validation;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace LansaLix.Controllers
{
    [RoutePrefix("api/receipt")]
    public class ReceiptController : ApiController
    {
        private const string Container = "guccicontainer";

        /// <summary>
        /// Shared by every action of this instance, so entities found in one step are the tracked
        /// copies that later steps edit.
        /// </summary>
        private IxdevikReceiptsContext db;

        public ReceiptController()
        {
            db = new IxdevikReceiptsContext();
        }
        
        [Authorize]
        [HttpPost]
        [Route("")]
        public IHttpActionResult NewReceipt([FromBody] Receipt receipt)
        {
            int? userID = this.GetPrimaryUserID();

            if (userID == null)
            {
                return Unauthorized();
            }

            // Overwrites any UserID sent by the client, so a new receipt always belongs to the
            // caller.
            receipt.UserID = (int)userID;
            Receipt result = db.Receipts.Add(receipt);
            db.SaveChanges();
            return Ok(result);
        }

        [Authorize]
        [HttpPost]
        [Route("{receiptId:int}")]
        public IHttpActionResult NewReceiptImage(int receiptId, [FromBody] ImageData imageData)
        {
            if (!IsOwnReceipt(receiptId))
            {
                return Unauthorized();
            }

            Receipt receipt = db.Receipts.Find(receiptId);
            // A GUID name gives each upload a distinct file; ".jpg" is appended inside the try.
            string fileName = Guid.NewGuid().ToString();
            byte[] imageBytes = Convert.FromBase64String(imageData.Base64Representation);

            try
            {
                fileName += ".jpg";
                // Convert byte[] to Image
                System.IO.MemoryStream ms = new System.IO.MemoryStream(imageBytes, 0, imageBytes.Length);
                ms.Write(imageBytes, 0, imageBytes.Length);
                System.Drawing.Image image = System.Drawing.Image.FromStream(ms, true);

                // ImageFormat.Jpeg re-encodes the decoded image, so the stored file is JPEG
                // whatever format was uploaded.
                image.Save(HttpContext.Current.Server.MapPath("~/Receipts/") + fileName, ImageFormat.Jpeg);
            }
            catch
            {
                // Any failure while decoding or saving returns 400, and no Image row is added
                // because the row is written only after the try.
                return BadRequest();
            }

            Image img = new Image();
            img.FileName = fileName;
            img.ReceiptId = receipt.ReceiptId;
            img.Order = imageData.Order;
            db.Images.Add(img);
            db.SaveChanges();

            return Ok(img);

        }

        [Authorize]
        [HttpDelete]
        [Route("DeleteImage")]
        public async Task<IHttpActionResult> DeleteReceiptImage([FromBody] Image image)
        {
            if (!IsOwnReceipt(image.ReceiptId))
            {
                return Unauthorized();
            }

            // Find takes the composite key values in key order: receipt ID, then file name.
            Image dbImage = db.Images.Find(image.ReceiptId, image.FileName);
            db.Images.Remove(dbImage);
            await db.SaveChangesAsync();
            return Ok(dbImage);
        }

        [Authorize]
        [HttpGet]
        [Route("{receiptId:int}/items")]
        public IHttpActionResult GetItems(int receiptId)
        {
            if (!IsOwnReceipt(receiptId))
            {
                return Unauthorized();
            }

            // Projects each item to three fields, so only those are serialized.
            return Ok(db.Items.Where(item => item.ReceiptId == receiptId).Select(item => new { itemId = item.ItemId, name = item.Name, receiptId = item.ReceiptId }));
        }

        /// <summary>
        /// With no verb attribute, Web API maps this method to HTTP PUT because its name starts
        /// with "Put".
        /// </summary>
        [Authorize]
        [Route("")]
        public async Task<Receipt> Put([FromBody] Receipt body)
        {
            int? userID = this.GetPrimaryUserID();

            if (userID == null)
            {
                // Thrown rather than returned because the return type is Receipt, not
                // IHttpActionResult; Web API turns the exception into a 401 response.
                throw new HttpResponseException(HttpStatusCode.Unauthorized);
            }

            body.UserID = (int)userID;

            // Find existing receipt's items 
            var existingItems = db.Receipts.Find(body.ReceiptId).Items;

            // Find new items
            var newItems = body.Items.Where(item => item.ItemId == default(int));

            // Find updated items
            var updatedItems = body.Items.Where(item => item.ItemId != default(int));

            // Find deleted items
            var deletedItems = existingItems.Where(dbItem =>
               body.Items.Where(item => dbItem.ItemId == item.ItemId)
                .FirstOrDefault() == null);

            // Only the user's own receipt and its own items may be changed
            if (!IsOwnReceipt(body.ReceiptId) || body.Items.Any(item => item.ReceiptId != body.ReceiptId)
                || updatedItems.Any(item => !existingItems.Any(dbItem => dbItem.ItemId == item.ItemId)))
            {
                throw new HttpResponseException(HttpStatusCode.Unauthorized);
            }

            // Add new items to the context
            foreach (Item item in newItems)
            {
                db.Items.Add(item);
            }

            // Update the existing items in the context
            foreach (Item item in updatedItems)
            {
                // Finds the tracked row for the posted ID; SetValues then copies every scalar
                // property onto it, including ReceiptId, which the check above pinned to this
                // receipt.
                var dbItem = db.Items.Find(item.ItemId);
                db.Entry(dbItem).CurrentValues.SetValues(item);
            }

            // Remove all deleted items from the receipt
            foreach (var item in deletedItems.ToList())
            {
               // With stored items 5, 6 and 7 and a body listing IDs 0, 5 and 7, the 0 item is
               // added, 5 and 7 are updated and 6 is removed here; ToList snapshots the lazy query
               // so removals cannot change the sequence being enumerated.
               db.Items.Remove(item);
            }

            // Update the attributes of the receipt in the context
            var receipt = db.Receipts.Find(body.ReceiptId);
            // Only these three fields of the stored receipt are copied from the body.
            receipt.StoreName = body.StoreName;
            receipt.PurchaseMethod = body.PurchaseMethod;
            receipt.Date = body.Date;

            // One save commits the added, updated and removed items together with the receipt
            // fields.
            await db.SaveChangesAsync();

            return db.Receipts.Find(body.ReceiptId);
        }

        [Authorize]
        [HttpDelete]
        [Route("")]
        public async Task<Receipt> DeleteReceipt([FromBody]Receipt body)
        {
            if (!IsOwnReceipt(body.ReceiptId))
            {
                throw new HttpResponseException(HttpStatusCode.Unauthorized);
            }

            var dbReceipt = db.Receipts.Find(body.ReceiptId);
            db.Receipts.Remove(dbReceipt);
            await db.SaveChangesAsync();
            return dbReceipt;
        }

        private bool DoesReceiptExist(int id)
        {
            return db.Receipts.Where(r => r.ReceiptId == id).Count() > 0;
        }

        private bool IsOwnReceipt(int id)
        {
            int? userID = GetPrimaryUserID();
            // When the caller has no ID claim, userID is null and no row matches, so the check is
            // false.
            return db.Receipts.Where(r => r.ReceiptId == id && r.UserID == userID).Count() > 0;
        }

        private int? GetPrimaryUserID()
        {
            var identity = (System.Security.Claims.ClaimsIdentity)User.Identity;
            // Reads the identity's second claim, so it depends on the order in which claims were
            // issued; for claims ["a", "42"] it returns 42, and Convert.ToInt32 throws on a
            // non-numeric value.
            string claimValue = identity.Claims.Skip(1).Take(1).FirstOrDefault()?.Value;
            if (claimValue == null)
            {
                return null;
            }
            return Convert.ToInt32(claimValue);
        }

        private int? GetCurrentUserID()
        {
            var identity = (System.Security.Claims.ClaimsIdentity)User.Identity;
            // Reads the first claim instead of the second.
            string claimValue = identity.Claims?.FirstOrDefault()?.Value;
            if (claimValue == null)
            {
                return null;
            }
            return Convert.ToInt32(claimValue);
        }

        /// <summary>
        /// Request body for an image upload: the base64 image and the Order stored with its Image
        /// row.
        /// </summary>
        public class ImageData
        {
            public string Base64Representation { get; set; }

            public int Order { get; set; }
        }
    }
}
