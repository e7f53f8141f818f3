/*
 * Exposes enquiry form records over HTTP through Entity Framework: listing, lookup by serial
 * number, update, create, delete, and generation of the next serial number. Uploaded images arrive
 * in two forms. Base64 data-URL strings are either stored in the PDF table or written to a
 * configured folder as a .jpg. Multipart files are stored in the document upload table. All
 * actions share one context field, created with the controller and released in Dispose, so tracked
 * entities live only as long as that controller instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Description;
using Application.Dal.DataModel;

namespace Application.Api.Controllers
{
    public class EnquiryFormsController : ApiController
    {
        private CpsEntities db = new CpsEntities();
        //EnquiryForm Registration
        public IQueryable<EnquiryForm> GetEnquiryForms()
        {

            // Returns the set itself rather than a list, so filtering the caller composes still
            // runs as SQL.
            return db.EnquiryForms;
        }

        [HttpGet]
        public IHttpActionResult GetEnquiryForm([FromUri(Name = "id")] string id)
        {
            // Matches on SLNum, the text serial such as EF0001, not on the numeric key. No match
            // yields an empty list with 200 OK rather than 404.
            var result = db.EnquiryForms.Where(c => c.SLNum == id).ToList();
            return Ok(result);
        }


        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> PutEnquiryForm(EnquiryForm enquiryForm)
        {
            int id = enquiryForm.EFId;
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            if (id != enquiryForm.EFId)
            {
                return BadRequest();
            }
            // Marking the whole entity Modified writes every column from the posted values, so
            // fields the client omits are saved as their defaults.
            db.Entry(enquiryForm).State = EntityState.Modified;
            try
            {
                await db.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on a row that no longer exists becomes 404; any other
                // conflict is rethrown to the caller.
                if (!EnquiryFormExists(id))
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

        // POST: api/EnquiryForms
        [ResponseType(typeof(EnquiryForm))]
        public async Task<IHttpActionResult> PostEnquiryForm(EnquiryForm enquiryForm)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            db.EnquiryForms.Add(enquiryForm);
            await db.SaveChangesAsync();

            // EFId is filled in by SaveChangesAsync, so the Location link built here points at the
            // newly inserted row.
            return CreatedAtRoute("DefaultApi", new { id = enquiryForm.EFId }, enquiryForm);
        }

        // DELETE: api/EnquiryForms/5
        [ResponseType(typeof(EnquiryForm))]
        public async Task<IHttpActionResult> DeleteEnquiryForm(int id)
        {
            EnquiryForm enquiryForm = await db.EnquiryForms.FindAsync(id);
            if (enquiryForm == null)
            {
                return NotFound();
            }

            db.EnquiryForms.Remove(enquiryForm);
            await db.SaveChangesAsync();

            return Ok(enquiryForm);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool EnquiryFormExists(int id)
        {
            // Issues a COUNT query. It is called only after a failed save, to tell a deleted row
            // apart from a genuine conflict.
            return db.EnquiryForms.Count(e => e.EFId == id) > 0;
        }

        //Dynamic Generate ID for Enquiry
        public IHttpActionResult GetEnquiryFormId()
        {
            string SLPrefix;
            string enquiryNoDigits;

            // Sorting by length first and then by text keeps numeric order across widths: EF10000
            // outranks EF9999, which a plain descending text sort would rank higher.
            var EnquiryNo = db.EnquiryForms.OrderByDescending(c => c.SLNum.Length).ThenByDescending(c => c.SLNum).Select(c => c.SLNum).FirstOrDefault();

            if (EnquiryNo == null)
            {
                // With no rows yet, the first serial handed out is EF0001.
                SLPrefix = "EF0001";
            }
            else
            {
                string strvalue = EnquiryNo.ToString();
                // Digits and letters are pulled from anywhere in the serial and joined separately.
                // The digit part must be non-empty, or Convert.ToInt32 throws a FormatException.
                enquiryNoDigits = new string(strvalue.Where(char.IsDigit).ToArray());
                string enquiryNoLetters = new string(strvalue.Where(char.IsLetter).ToArray());

                int strCount, SLCode;
                strCount = Convert.ToInt32(enquiryNoDigits);
                SLCode = strCount = strCount + 1;
                // Example: EF0042 gives letters EF and number 42, which is incremented to 43 and
                // padded to EF0043. D4 is only a minimum width, so EF9999 becomes EF10000.
                SLPrefix = enquiryNoLetters + SLCode.ToString("D4");
            }
            return Ok(SLPrefix);
        }
        // Upload Image 
        public byte[] PostUploadImageFile(FilePathVM eqdata)
        {
            // Expects a data URL such as data:image/jpeg;base64,... and takes the text after the
            // comma as the base64 payload. Input with no comma throws at parameters[1], and
            // invalid base64 throws in FromBase64String.
            string[] parameters = eqdata.EFPdf.Split(',');
            var binarycode = (parameters[1]);
            byte[] fileBytes = Convert.FromBase64String(binarycode);

            var result = new EnquiryFormPDF
            {

                EQFormNum = eqdata.EQFormNum,
                EFPdf = fileBytes


            };

            db.EnquiryFormPDFs.Add(result);
            // Saves the decoded bytes synchronously, then returns them, so the response body
            // echoes the file contents.
            db.SaveChanges();

            return fileBytes;
        }

        /// <summary>
        /// View Image
        /// </summary>
        public IQueryable<EnquiryFormPDF> GetPdfEnquiryForms()
        {

            return db.EnquiryFormPDFs;
        }




        /// <summary>
        /// Decodes the same data-URL format but writes the image to disk instead of the database.
        /// It returns the form number, which also names the written file.
        /// </summary>
        public string PostUploadUserImageFile(FilePathVM eqdata)
        {
            string[] parameters = eqdata.EFPdf.Split(',');
            var binarycode = (parameters[1]);
            byte[] img = Convert.FromBase64String(binarycode);

            PDFDataVM doc = new PDFDataVM()
            {
                EFPdf = img,
                EQFormNum = eqdata.EQFormNum
            };
            DownloadandViewDocument(doc);


            return eqdata.EQFormNum;
        }



        //get Image  CpsApp
        public IHttpActionResult GetpdfEnquiryForm(int id)
        {
            // Writes the stored image out to the download folder as a side effect before returning
            // the row.
            var result = db.EnquiryFormPDFs.Where(i => i.Id == id).FirstOrDefault();
            if (result == null)
            {
                return NotFound();
            }
            PDFDataVM doc = new PDFDataVM()
            {

                Id = result.Id,
                EFPdf = result.EFPdf,
                EQFormNum = result.EQFormNum
            };
            DownloadandViewDocument(doc);
            return Ok(result);
        }

        public IHttpActionResult DownloadandViewDocument(PDFDataVM doc) //to save 
        {
            string filePath = "";
            // The configured folder is joined by plain concatenation, so its value must end with a
            // path separator. A missing key throws on ToString.
            string downloadpath = ConfigurationManager.AppSettings["documentDownloadPath"].ToString();
            Random rnd = new Random();

            int DocNum = rnd.Next(100000, 1000000);

            string EFormNum = doc.EQFormNum;

            // Path.GetFileName drops any directory part of the form number. An existing file with
            // the same name is overwritten by WriteAllBytes.
            filePath = downloadpath + Path.GetFileName(doc.EQFormNum) + ".jpg";

            File.WriteAllBytes(filePath, doc.EFPdf);

            return Ok(EFormNum);
        }


        /// <summary>
        /// Upload Files
        /// </summary>

        [HttpPost]
        public string UploadImages([FromUri(Name = "id")] string id)
        {
            // Only the first comma-separated part of id is used, and it becomes the stored file
            // name.
            string[] Id = id.Split(',');
            int ids = 0;
            byte[] imgbyte = null;
            string repath = "";
            repath = HostingEnvironment.MapPath("~/locker/");
            HttpFileCollection hfc = HttpContext.Current.Request.Files;
            // Only the first posted file is read, and its full ContentLength is buffered into
            // memory.
            HttpPostedFile photo = hfc[0];
            using (BinaryReader br = new BinaryReader(photo.InputStream))
            {
                imgbyte = br.ReadBytes(photo.ContentLength);
            }
            // An empty upload is rejected with 400 before anything is added or saved.
            if (imgbyte.Length != 0)
            {
                DocumentUpload tblupimg = new DocumentUpload()
                {
                    DocumentID = 0,
                    FileName = Id[0],
                    image = imgbyte
                };
                db.DocumentUploads.Add(tblupimg);
                try
                {
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    string msg1 = ex.Message;
                    throw;
                }


            }
            else
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }
            if (ids > 0)
            {
                return ids + " Files Uploaded Successfully";
            }
            else
            {
                return "Files Uploaded Successfully";
            }
        }


        /// <summary>
        /// Carries decoded image bytes and the form number to DownloadandViewDocument.
        /// </summary>
        public class PDFDataVM
        {
            public int Id { get; set; }
            public string EQFormNum { get; set; }
            public Byte[] EFPdf { get; set; }
        }

        /// <summary>
        /// Request body for the base64 upload actions; here EFPdf holds the data-URL text, not
        /// bytes.
        /// </summary>
        public class FilePathVM
        {
            public int Id { get; set; }
            public string EQFormNum { get; set; }
            public string EFPdf { get; set; }
        }

        public class PdfFilePathVM
        {
            public int Id { get; set; }
            public string EQFormNum { get; set; }
            public byte[] EFPdf { get; set; }
        }
    }
}
