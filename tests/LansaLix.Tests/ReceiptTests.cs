/*
 * Exercises the receipt, item, photo and deleted-item endpoints over HTTP. Outcomes are checked
 * through the API, through direct SQL on the Items, Images, Receipts and DeletedItems tables, and
 * through the photo files under src/LansaLix/Receipts. Each test creates its own users with
 * NewUser, so one test's receipts never show up in another's lists. The helpers turn answers and
 * table rows into sorted name arrays, so assertions do not depend on the order the service
 * returns. Photos are small generated JPEGs sent as base64.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static LansaLix.Tests.Service;

namespace LansaLix.Tests
{
    public class ReceiptTests
    {
        /// <summary>
        /// A fixed purchase date with no time part, compared exactly with dates read back from the
        /// API and the database.
        /// </summary>
        private static readonly DateTime May = new DateTime(2026, 5, 1);

        /// <summary>
        /// Item JSON spells the name key as "Name" from some endpoints and "name" from others, so
        /// both are tried. Sorting makes the result independent of answer order.
        /// </summary>
        private static string[] Names(JToken items) => items.Select(i => (string)(i["Name"] ?? i["name"])).OrderBy(n => n).ToArray();

        /// <summary>
        /// Reads names straight from the Items table, sorted in SQL, so checks see what is stored
        /// rather than what an endpoint chooses to return.
        /// </summary>
        private static string[] ItemNames(int receiptId) =>
            Query("SELECT Name FROM Items WHERE ReceiptId = @0 ORDER BY Name", receiptId).Select(r => (string)r[0]).ToArray();

        [Fact]
        public void CreateReceiptStoresItWithItsItemsForTheCaller()
        {
            var (id, token) = NewUser();

            var receipt = NewReceipt(token, "Hardware", May, new { name = "Drill" }, new { name = "Saw" });

            Assert.Equal(id, (int)receipt["UserID"]);
            Assert.Equal(new[] { "Drill", "Saw" }, ItemNames((int)receipt["ReceiptId"]));
        }

        [Fact]
        public void GetItemsListsOneReceiptsItems()
        {
            var (_, token) = NewUser();
            int receiptId = (int)NewReceipt(token, "Hardware", May, new { name = "Drill" }, new { name = "Saw" })["ReceiptId"];
            NewReceipt(token, "Books", May, new { name = "Novel" });

            // The second receipt's "Novel" must not appear, so the endpoint has to filter by
            // receipt id.
            var items = Json("GET", "/api/receipt/" + receiptId + "/items", token: token);

            Assert.Equal(new[] { "Drill", "Saw" }, Names(items));
            // This endpoint spells the key "receiptId" in lower camel case.
            Assert.All(items, i => Assert.Equal(receiptId, (int)i["receiptId"]));
        }

        [Fact]
        public void OnePutChangesTheReceiptAndAddsChangesAndDropsItems()
        {
            var (_, token) = NewUser();
            var receipt = NewReceipt(token, "Old", May, new { name = "Keep" }, new { name = "Change" }, new { name = "Drop" });
            int receiptId = (int)receipt["ReceiptId"];
            // Maps an item name to the ItemId the create answer gave, so the PUT below can refer
            // to existing items.
            int Id(string name) => (int)receipt["Items"].Single(i => (string)i["Name"] == name)["ItemId"];

            // Items with an itemId are updated and the one without is added. "Drop" is left out
            // and must be deleted, so the PUT replaces the receipt's item set as a whole.
            var result = Json("PUT", "/api/receipt", new
            {
                receiptId, storeName = "New", purchaseMethod = "Cash", date = May.AddDays(1),
                items = new object[]
                {
                    new { itemId = Id("Keep"), receiptId, name = "Keep" },
                    new { itemId = Id("Change"), receiptId, name = "Changed" },
                    new { receiptId, name = "Added" },
                }
            }, token);

            Assert.Equal("New Cash", result["StoreName"] + " " + result["PurchaseMethod"]);
            Assert.Equal(May.AddDays(1), (DateTime)result["Date"]);
            // Sorted names: "Changed" replaced "Change", "Added" is new, and "Drop" is gone.
            Assert.Equal(new[] { "Added", "Changed", "Keep" }, ItemNames(receiptId));
        }

        [Fact]
        public void DeleteReceiptTakesItsItems()
        {
            var (id, token) = NewUser();
            int receiptId = (int)NewReceipt(token, "Hardware", May, new { name = "Drill" })["ReceiptId"];

            Json("DELETE", "/api/receipt", new { receiptId }, token);

            // The receipt is gone from the user's list, and the Items query shows its items were
            // removed from the table too.
            Assert.Empty(Json("GET", "/api/user/" + id + "/receipts", token: token));
            Assert.Empty(ItemNames(receiptId));
        }

        [Fact]
        public void ReceiptsAndItemsAreThoseOfTheCallersAccountOnly()
        {
            // A has two receipts with three items in all, and B has one receipt with one item.
            var (a, tokenA) = NewUser();
            var (b, tokenB) = NewUser();
            NewReceipt(tokenA, "A1", May, new { name = "a1" });
            NewReceipt(tokenA, "A2", May, new { name = "a2" }, new { name = "a3" });
            NewReceipt(tokenB, "B1", May, new { name = "b1" });

            var receipts = Json("GET", "/api/user/" + a + "/receipts", token: tokenA);
            Assert.Equal(new[] { "A1", "A2" }, receipts.Select(r => (string)r["StoreName"]).OrderBy(s => s));
            // The user items endpoint gathers items across every receipt of the account.
            Assert.Equal(new[] { "a1", "a2", "a3" }, Names(Json("GET", "/api/user/" + a + "/items", token: tokenA)));
            // B asking with A's id still gets B's own account.
            Assert.Equal("B1", (string)Json("GET", "/api/user/" + a + "/receipts", token: tokenB).Single()["StoreName"]);
            // The items endpoint also follows the token rather than the id in the path.
            Assert.Equal(new[] { "b1" }, Names(Json("GET", "/api/user/" + a + "/items", token: tokenB)));
        }

        [Fact]
        public void LatestItemsAreAtMostFiveNewestReceiptFirstWithTheReceiptsDate()
        {
            var (id, token) = NewUser();
            var january = new DateTime(2026, 1, 1);
            var february = new DateTime(2026, 2, 1);
            var march = new DateTime(2026, 3, 1);
            // Receipts are created out of date order, two items each, so the service has to sort
            // by receipt date and not by insertion.
            NewReceipt(token, "Jan", january, new { name = "Jan" }, new { name = "Jan" });
            NewReceipt(token, "Mar", march, new { name = "Mar" }, new { name = "Mar" });
            NewReceipt(token, "Feb", february, new { name = "Feb" }, new { name = "Feb" });

            var items = Json("GET", "/api/user/" + id + "/latestItems", token: token);

            // Six items exist, but the answer is capped at five, newest receipt first: Mar, Mar,
            // Feb, Feb, then only one Jan item.
            Assert.Equal(new[] { "Mar", "Mar", "Feb", "Feb", "Jan" }, items.Select(i => (string)i["Name"]));
            // Each item's DatePurchased is its receipt's date, not a date of the item itself.
            Assert.Equal(new[] { march, march, february, february, january }, items.Select(i => (DateTime)i["DatePurchased"]));
        }

        [Fact]
        public void CloseWarrantyItemsAreThoseDueFromYesterdayToSevenDaysOn()
        {
            var (id, token) = NewUser();
            // The window depends on the service computing "today" the same way as the test
            // machine.
            DateTime today = DateTime.Today;
            // The window runs from yesterday to today plus 7, both ends included, on any of the
            // four date fields. Yesterday and +7 fall inside; +8, two days ago and an item with no
            // dates fall outside.
            NewReceipt(token, "Store", today,
                new { name = "return yesterday", storeReturnDate = today.AddDays(-1) },
                new { name = "credit card in 7 days", creditCardWarrantyDate = today.AddDays(7) },
                new { name = "extended in 2 days", extendedWarrantyDate = today.AddDays(2) },
                new { name = "manufacturer in 5 days", manufacturerWarrantyDate = today.AddDays(5) },
                new { name = "manufacturer in 8 days", manufacturerWarrantyDate = today.AddDays(8) },
                new { name = "return 2 days ago", storeReturnDate = today.AddDays(-2) },
                new { name = "no dates" });

            var items = Json("GET", "/api/user/" + id + "/CloseWarrantyItems", token: token);

            // Four items match; Names sorts them alphabetically, so the expected order is
            // alphabetical.
            Assert.Equal(new[] { "credit card in 7 days", "extended in 2 days", "manufacturer in 5 days", "return yesterday" }, Names(items));
        }

        [Fact]
        public void DeletedItemIsRecorded()
        {
            var (_, token) = NewUser();
            // A fresh unique string serves as the item name, so the row can be found by itself.
            string name = NewEmail();

            Json("POST", "/api/DeletedItem", new { itemName = name, purchaseDate = May, itemDeleted = true, itemDeleteSent = false }, token);

            var row = Query("SELECT PurchaseDate, ItemDeleted, ItemDeleteSent FROM DeletedItems WHERE ItemName = @0", name).Single();
            // Compared as an object array, so PurchaseDate must read back as a DateTime equal to
            // May and both flags as booleans.
            Assert.Equal(new object[] { May, true, false }, row);
        }

        /// <summary>
        /// Posts the photo as base64 with its order to the receipt's own path; the answer carries
        /// the FileName the service chose.
        /// </summary>
        private static JToken Upload(string token, int receiptId, int order, Color color) =>
            Json("POST", "/api/receipt/" + receiptId, new { base64Representation = Jpeg(color), order }, token);

        /// <summary>
        /// Makes a 16×12 image of one colour, so different colours give different bytes for each
        /// upload.
        /// </summary>
        private static string Jpeg(Color color)
        {
            using (var bitmap = new Bitmap(16, 12))
            using (var stream = new MemoryStream())
            {
                // The Graphics is disposed before Save so the fill is written into the bitmap
                // first.
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(color);
                }
                bitmap.Save(stream, ImageFormat.Jpeg);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Order is a reserved word in MySQL, hence the backticks. Each row becomes "file order",
        /// sorted by Order.
        /// </summary>
        private static string[] ImageRows(int receiptId) =>
            Query("SELECT FileName, `Order` FROM Images WHERE ReceiptId = @0 ORDER BY `Order`", receiptId).Select(r => r[0] + " " + r[1]).ToArray();

        [Fact]
        public void EachUploadedPhotoGetsItsOwnJpegFileAndRow()
        {
            var (_, token) = NewUser();
            // A receipt with no items is enough to hang photos on.
            int receiptId = (int)NewReceipt(token, "Hardware", May)["ReceiptId"];

            string first = (string)Upload(token, receiptId, 1, Color.Red)["FileName"];
            string second = (string)Upload(token, receiptId, 2, Color.Blue)["FileName"];
            // Bytes that are no picture are refused and leave no row without a file.
            var notAPicture = new { base64Representation = Convert.ToBase64String(new byte[] { 1, 2, 3 }), order = 3 };
            Assert.Equal(HttpStatusCode.BadRequest, Send("POST", "/api/receipt/" + receiptId, notAPicture, token).StatusCode);

            // Only the two good uploads have rows, in Order sequence; the refused bytes left
            // nothing behind.
            Assert.Equal(new[] { first + " 1", second + " 2" }, ImageRows(receiptId));
            foreach (string file in new[] { first, second })
            {
                // The file must exist under the app's Receipts folder, decode as a JPEG, and be
                // served unchanged at /Receipts/ without any token.
                byte[] saved = File.ReadAllBytes(Path.Combine(Root, "src/LansaLix/Receipts", file));
                using (var image = System.Drawing.Image.FromStream(new MemoryStream(saved)))
                {
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                }
                Assert.Equal(saved, new WebClient().DownloadData(Url + "/Receipts/" + file));
            }
        }

        [Fact]
        public void DeletingAPhotoRemovesItsRowAndLeavesTheOther()
        {
            var (_, token) = NewUser();
            int receiptId = (int)NewReceipt(token, "Hardware", May)["ReceiptId"];
            string first = (string)Upload(token, receiptId, 1, Color.Red)["FileName"];
            string second = (string)Upload(token, receiptId, 2, Color.Blue)["FileName"];

            // The photo is named by receipt id and file name together.
            Json("DELETE", "/api/receipt/DeleteImage", new { receiptId, fileName = first }, token);

            // Only the second photo's row and order remain.
            Assert.Equal(new[] { second + " 2" }, ImageRows(receiptId));
        }

        [Fact]
        public void AnotherAccountCanNeitherReadNorChangeAReceiptItsItemsOrPhotos()
        {
            var (_, token) = NewUser();
            var (_, other) = NewUser();
            var receipt = NewReceipt(token, "Hardware", May, new { name = "Drill" });
            // Both ids come from the creation answer, so the other user can name real ones.
            int receiptId = (int)receipt["ReceiptId"], itemId = (int)receipt["Items"][0]["ItemId"];
            string fileName = (string)Upload(token, receiptId, 1, Color.Red)["FileName"];
            // The other user's own receipt gives two PUTs that try to reach this receipt's item,
            // or add an item to it, from a receipt the other user does own.
            int othersId = (int)NewReceipt(other, "Other", May)["ReceiptId"];

            foreach (var response in new[]
            {
                Send("GET", "/api/receipt/" + receiptId + "/items", token: other),
                Send("POST", "/api/receipt/" + receiptId, new { base64Representation = Jpeg(Color.Blue), order = 2 }, other),
                Send("DELETE", "/api/receipt/DeleteImage", new { receiptId, fileName }, other),
                Send("PUT", "/api/receipt", new { receiptId, storeName = "Taken", date = May, items = new[] { new { itemId, receiptId, name = "Taken" } } }, other),
                // The other's own receipt naming this receipt's item, or a new item for this receipt.
                Send("PUT", "/api/receipt", new { receiptId = othersId, storeName = "Other", date = May, items = new[] { new { itemId, receiptId = othersId, name = "Taken" } } }, other),
                Send("PUT", "/api/receipt", new { receiptId = othersId, storeName = "Other", date = May, items = new[] { new { receiptId, name = "Added" } } }, other),
                Send("DELETE", "/api/receipt", new { receiptId }, other),
            })
            {
                // Every attempt, reads included, must get 401, not 404 or 403.
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            }
            // Direct reads confirm nothing changed: store name, items and the photo row are all as
            // created.
            Assert.Equal("Hardware", Query("SELECT StoreName FROM Receipts WHERE ReceiptId = @0", receiptId).Single()[0]);
            Assert.Equal(new[] { "Drill" }, ItemNames(receiptId));
            Assert.Equal(new[] { fileName + " 1" }, ImageRows(receiptId));
        }
    }
}
