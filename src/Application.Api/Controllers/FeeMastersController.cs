/*
 * Manages fee amounts per standard and category over HTTP with Entity Framework, and also lists
 * and deletes gallery images. The fee listing loads every fee and resolves each category id to its
 * name with a further query, returning FeeViewModel rows. Update, create and delete work on the
 * fee table directly. All actions share the context field declared at the end of the class, which
 * Dispose releases.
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
    #region FeeDetailsController
    public class FeeMastersController : ApiController
    {
        #region Get Fees Details 
        public IQueryable<FeeViewModel> GetFeeMasters()
        {
            try
            {
                // All fees are materialized first, so the projection runs in memory and queries
                // the category table once per fee.
                List<FeeMaster> details = db.FeeMasters.ToList();

              // Category carries the category name, or null when no category has that id.
              var result  = details.Select(f => new FeeViewModel()
                {
                    ID=f.Id,
                    Standed=f.Standed,
                    Category = db.FeeCategoryMasters.Where(s => s.CategoryId == f.CategoryId).Select(s => s.CategoryName).FirstOrDefault(),
                    Amount=f.Amount
                }).ToList();

                // The queryable wraps an in-memory list, so further composition does not reach the
                // database.
                return result.AsQueryable();
              
                    
            }
            catch (Exception es)
            {
                throw es;
            }

        }
        #endregion

        [HttpGet]
        public List<tbl_UploadGalleryImages> Getgallary()
        {
            List<tbl_UploadGalleryImages> result = new List<tbl_UploadGalleryImages>();
            List<tbl_UploadGalleryImages> details = db.tbl_UploadGalleryImages.ToList();

            foreach (var m in details)
            {
                // Copies only id, bloblink, createdOn and imagename, leaving any other properties
                // at their defaults.
                tbl_UploadGalleryImages data = new tbl_UploadGalleryImages
                {
                    id = m.id,
                    bloblink=m.bloblink,
                    createdOn=m.createdOn,
                    imagename = m.imagename,

                };
                result.Add(data);
            }

            return result;
        }

        //Details By Id
        #region Get FeeMaster By Id
        [ResponseType(typeof(FeeMaster))]
        public async Task<IHttpActionResult> GetFeeMaster(int id)
        {
            FeeMaster feeMaster = await db.FeeMasters.FindAsync(id);
            if (feeMaster == null)
            {
                return NotFound();
            }

            return Ok(feeMaster);
        }
        #endregion

        #region Edit FeeMaster By Id
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> PutFeeMaster(FeeMaster feeMaster)
        {
            int id = feeMaster.Id;
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (id != feeMaster.Id)
            {
                return BadRequest();
            }

            // The whole entity is marked Modified, so every column is written from the request
            // body.
            db.Entry(feeMaster).State = EntityState.Modified;

            try
            {
                await db.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A row deleted meanwhile becomes 404; any other concurrency conflict is rethrown.
                if (!FeeMasterExists(id))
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

        #region Save FeeMaster
        [HttpPost]
        [Route("api/FeeMasters/PostFeeMaster/")]
        public async Task<IHttpActionResult> PostFeeMaster(FeeMaster feeMaster)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            db.FeeMasters.Add(feeMaster);
            
                await db.SaveChangesAsync();
            // Returns an empty 200, so no generated id or Location reaches the caller.
            return Ok();
        }
        #endregion

        #region Delete Gallery Image
        [HttpGet]
        public async Task<IHttpActionResult> DeleteGallary(int id)
        {
            // Gallery deletion is exposed as HTTP GET and returns the removed row.
            tbl_UploadGalleryImages gal = await db.tbl_UploadGalleryImages.FindAsync(id);
            if (gal == null)
            {
                return NotFound();
            }

            db.tbl_UploadGalleryImages.Remove(gal);
            await db.SaveChangesAsync();

            return Ok(gal);
        }
        #endregion


        #region Delete Fee Master
        [HttpGet]
        [Route("api/FeeMasters/DeleteFeeMaster/{id}")]
        public async Task<IHttpActionResult> DeleteFeeMaster(int id)
        {
            // Also reached by GET, on an attribute route, and returns the deleted fee.
            FeeMaster feeMaster = await db.FeeMasters.FindAsync(id);
            if (feeMaster == null)
            {
                return NotFound();
            }

            db.FeeMasters.Remove(feeMaster);
            await db.SaveChangesAsync();

            return Ok(feeMaster);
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

        private bool FeeMasterExists(int id)
        {
            // COUNT query used by PutFeeMaster's concurrency handler to detect a deleted row.
            return db.FeeMasters.Count(e => e.Id == id) > 0;
        }

        #region

       
       

        /// <summary>
        /// Fee row shaped for display: Category holds the resolved name instead of the id, and
        /// Amount stays null when the fee has none.
        /// </summary>
        public class FeeViewModel
        {
            public int  ID {get;set;}
            public string Standed { get; set; }
            public string Category { get; set; }
            public decimal? Amount { get; set; }
        }

        #endregion
        #region Variables
        /// <summary>
        /// Initialized when the controller is constructed, despite being declared last, and shared
        /// by every action until Dispose.
        /// </summary>
        private CpsEntities db = new CpsEntities();

        #endregion

    }

    #endregion
}
