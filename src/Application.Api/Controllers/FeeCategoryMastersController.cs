/*
 * Manages fee categories over HTTP with Entity Framework: listing, lookup by id, full update,
 * create and delete. Every action uses the context field declared at the end of the class. Field
 * initialization creates that context when the controller is constructed, and Dispose releases it.
 * A concurrency failure on update becomes 404 only when the row no longer exists.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Application.Dal.DataModel;

namespace Application.Api.Controllers
{
    public class FeeCategoryMastersController : ApiController
    {


        #region Get FeeCategory Details
        [HttpGet]
        public List<FeeCategoryMaster> GetFeeCategoryMasters()
        {
            List<FeeCategoryMaster> result = new List<FeeCategoryMaster>();
            List<FeeCategoryMaster> details = db.FeeCategoryMasters.ToList();

            foreach (var m in details)
            {
                // Copies only CategoryId and CategoryName into new objects, so any other
                // properties come back at their defaults.
                FeeCategoryMaster data = new FeeCategoryMaster
                {
                    CategoryId = m.CategoryId,
                    CategoryName = m.CategoryName,

                };
                result.Add(data);
            }

            return result;
        }

        #endregion

        #region Get Details By FeeCategory Id
        [ResponseType(typeof(FeeCategoryMaster))]
        public async Task<IHttpActionResult> GetFeeCategoryMaster(int id)
        {
            FeeCategoryMaster feeCategoryMaster = await db.FeeCategoryMasters.FindAsync(id);
            if (feeCategoryMaster == null)
            {
                return NotFound();
            }

            return Ok(feeCategoryMaster);
        }

        #endregion

        #region Update Details
        
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> PutFeeCategoryMaster(FeeCategoryMaster feeCategoryMaster)
        {
            int id = feeCategoryMaster.CategoryId;
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (id != feeCategoryMaster.CategoryId)
            {
                return BadRequest();
            }

            // Attaches the posted entity as Modified, which writes every column from the request
            // body, including omitted ones as defaults.
            db.Entry(feeCategoryMaster).State = EntityState.Modified;

            try
            {
                await db.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Distinguishes a row deleted meanwhile (404) from a genuine conflict, which is
                // rethrown.
                if (!FeeCategoryMasterExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        #endregion

        #region Add FeeCategory Details

        [HttpPost]
        [Route("api/FeeCategoryMasters/PostFeeCategoryMaster/")]
        public async Task<IHttpActionResult> PostFeeCategoryMaster(FeeCategoryMaster feeCategoryMaster)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            db.FeeCategoryMasters.Add(feeCategoryMaster);         
            await db.SaveChangesAsync();           
            // Returns an empty 200 rather than 201 with a Location, so callers get no generated id
            // back.
            return Ok();
        }

        #endregion

        #region Delete FeeCategory Details By FeeCategory id
        [HttpGet]
        public async Task<IHttpActionResult> DeleteFeeCategoryMaster(int id)
        {
            // Deletion is exposed as an HTTP GET, and the removed row is returned in the body.
            FeeCategoryMaster feeCategoryMaster = await db.FeeCategoryMasters.FindAsync(id);
            if (feeCategoryMaster == null)
            {
                return NotFound();
            }

            db.FeeCategoryMasters.Remove(feeCategoryMaster);
            await db.SaveChangesAsync();

            return Ok(feeCategoryMaster);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool FeeCategoryMasterExists(int id)
        {
            return db.FeeCategoryMasters.Count(e => e.CategoryId == id) > 0;
        }

        #region Variables
        /// <summary>
        /// Although declared last, this field is initialized when the controller is constructed,
        /// before any action uses it.
        /// </summary>
        private CpsEntities db = new CpsEntities();
        #endregion
    }
}
