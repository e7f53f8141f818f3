/*
 * Serves faculty and employee records over HTTP through one Entity Framework context per
 * controller. The listing reads employee basic details and attaches each employee's image link.
 * The single-record, update, create and delete actions work on the faculty master table, and a
 * details action pairs a faculty row with its document. Update copies selected fields onto the
 * loaded row, while create and delete use attribute routes under api/FacultyMasters.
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
    public class FacultyMastersController : ApiController
    {
        private CpsEntities db = new CpsEntities();

        // GET: api/FacultyMasters
        public IQueryable<Emp_BasicInformation_Details> GetFacultyMasters()
        {
            // The employee table is loaded fully first, so the projection below runs in memory and
            // issues one image query per employee.
            List<Emp_BasicInformation_Details> Details = db.Emp_BasicInformation_Details.ToList();
            // Copies the listed fields into new objects, leaving other properties at their
            // defaults. It adds the first image link whose empId equals the unique id as text, or
            // null when none exists.
            var result = Details.Select(c => new Emp_BasicInformation_Details()
            {
                ID = c.ID,
                MobileNumber = c.MobileNumber,
                DateofBirth = c.DateofBirth,
                Address = c.Address,
                EmpName = c.EmpName,
                EmployeeNumber = c.EmployeeNumber,
                District = c.District,
                Qualification = c.Qualification,
                EmpUniqueId = c.EmpUniqueId,
                bloblink = db.tbl_Emp_reg_img.Where(d => d.empId == c.EmpUniqueId.ToString()).Select(d => d.bloblink).FirstOrDefault()
            }).ToList();
            // AsQueryable wraps the in-memory list, so any later query composition runs in memory,
            // not in SQL.
            return result.AsQueryable();
        }

        //faculty details
        // GET: api/FacultyMasters/5
        [ResponseType(typeof(FacultyMaster))]
        public async Task<IHttpActionResult> GetFacultyMaster(int id)
        {
            FacultyMaster facultyMaster = await db.FacultyMasters.FindAsync(id);
            if (facultyMaster == null)
            {
                return NotFound();
            }

            return Ok(facultyMaster);
        }
        
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> PutFacultyMaster(FacultyMaster facultyMaster)
        {
            int id = facultyMaster.ID;
            // Loads the stored row and copies nine fields onto it; the key and all other columns
            // keep their stored values.
            var master = db.FacultyMasters.Where(c => c.ID == id).FirstOrDefault();
            if (master == null)
            {
                return NotFound();
            }
            master.FacultyName = facultyMaster.FacultyName;
            master.ContactNo = facultyMaster.ContactNo;
            master.DateOfBirth = facultyMaster.DateOfBirth;
            master.EmailId = facultyMaster.EmailId;
            master.Experience = facultyMaster.Experience;
            master.Interests = facultyMaster.Interests;
            master.Languages = facultyMaster.Languages;
            master.Qualification = facultyMaster.Qualification;
            master.Skills = facultyMaster.Skills;

            // The loaded entity is already tracked, so this only forces every property to be
            // included in the UPDATE.
            db.Entry(master).State = EntityState.Modified;
            try
            {
                await db.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on a row that is gone becomes 404; otherwise the exception
                // propagates.
                if (!FacultyMasterExists(id))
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

        
       
        [HttpPost]
        [Route("api/FacultyMasters/PostFacultyMaster/")]
        // POST: api/FacultyMasters
        public async Task<IHttpActionResult> PostFacultyMaster(FacultyMaster facultyMaster)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            db.FacultyMasters.Add(facultyMaster);
            await db.SaveChangesAsync();

            // The route values name this controller and the GetFacultyMaster action, so the
            // Location link resolves to the new row's ID.
            return CreatedAtRoute("DefaultApi", new { controller = "FacultyMasters", action = "GetFacultyMaster", id = facultyMaster.ID }, facultyMaster);
        }

        // DELETE: api/FacultyMasters/5
        [HttpPost]
        [Route("api/FacultyMasters/DeleteFacultyMaster/{id}")]
        public async Task<IHttpActionResult> DeleteFacultyMaster(int id)
        {
            // Deletion is reached by POST on its own route rather than by HTTP DELETE. The removed
            // row is returned in the body.
            FacultyMaster facultyMaster = await db.FacultyMasters.FindAsync(id);
            if (facultyMaster == null)
            {
                return NotFound();
            }

            db.FacultyMasters.Remove(facultyMaster);
            await db.SaveChangesAsync();

            return Ok(facultyMaster);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool FacultyMasterExists(int id)
        {
            // COUNT query used only by the update's concurrency handler.
            return db.FacultyMasters.Count(e => e.ID == id) > 0;
        }

        //Get*********************************************************
        [HttpGet]
        public IHttpActionResult GetFacultyDetails([FromUri(Name = "id")] int id)
        {
            // Returns a two-item list: the faculty row, then the Documents value of the first
            // image row whose FacultyID text equals id. Either item is null when nothing matches,
            // and 200 OK is returned in every case.
            List<object> details = new List<object>();
            var facultyMaster = db.FacultyMasters.Where(c => c.ID == id).FirstOrDefault();

            var facultyDocument = db.FacultyImages.Where(c => c.FacultyID == id.ToString()).Select(c => c.Documents).FirstOrDefault();
            details.Add(facultyMaster);
            details.Add(facultyDocument);


            return Ok(details);
        }
    }
}
