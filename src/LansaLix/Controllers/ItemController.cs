/*
 * Exposes an authorized POST at api/DeletedItem that stores the posted item as a new row and
 * returns it.
 */
using LansaLix.Models;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace LansaLix.Controllers
{
    [RoutePrefix("api/DeletedItem")]
    public class ItemController : ApiController
    {
        private IxdevikReceiptsContext db = new IxdevikReceiptsContext();

        [Authorize]
        [Route("")]
        public DeletedItem Post([FromBody] DeletedItem body)
        {
            // Add returns the same tracked entity, and after SaveChanges its identity key is
            // filled in.
            var newRecord = db.DeletedItems.Add(body);
            db.SaveChanges();
            return newRecord;
        }
        
    }
}
