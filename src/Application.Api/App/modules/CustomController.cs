/*
 * Exposes Web API actions for user profiles, uploaded images, and the documents and ledger rows of
 * payment, receipt and contra entries, all through one CpsEntities context per controller
 * instance. Uploads take each posted file, get its link from BlobDocuments.GetDocumentorfileUri,
 * and add a row holding that link, saving once per file. Listings project entity rows into small
 * nested classes. Deletes look up rows by entry number, often by comparing the integer id's text
 * form with a string column. The row deletes also remove the linked folder and summary rows before
 * the credit and debit lines.
 */
using Application.Api.App.modules.Blob;
using Application.Bal.ViewModels;
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;

namespace Application.Api.App.modules
{
    /// <summary>
    /// Routed by ASP.NET Web API; the framework creates one instance per request, so the context
    /// below serves a single request.
    /// </summary>
    public class CustomController : ApiController
    {
        /// <summary>
        /// Owned by this controller and released in Dispose; every action reads and writes through
        /// it, so changes queued by one call are committed by that call's own SaveChanges.
        /// </summary>
        private readonly CpsEntities _db;

        public CustomController()
        {
            _db = new CpsEntities();
        }

        /// <summary>
        /// Disposes the context only when disposing is true, then lets ApiController release its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns null when no A_U_Management row has this UserID. RoleName takes a second query,
        /// and LastName and DateofBirth are not copied into the result.
        /// </summary>
        public UserViewModel GetUserDetails([FromUri(Name = "id")]int id)
    {
        A_U_Management User = _db.A_U_Management.FirstOrDefault(c => c.UserID == id);
        if (User != null)
        {
            UserViewModel user = new UserViewModel()
            {
                UserID = User.UserID,
                FirstName = User.FirstName,
                Email = User.Email,
                PhoneNumber = User.PhoneNumber,
                UserName = User.UserName,
                    UserRole = User.UserRole,
                    RoleName = GetRoleName(User.UserRole)
                };
            return user;
        }
        return null;
    }
        /// <summary>
        /// Returns null when no RoleMasters row has the given RoleID.
        /// </summary>
        private string GetRoleName(int? userRole)
        {
            string rolename = _db.RoleMasters.Where(c => c.RoleID == userRole).Select(c => c.RoleName).FirstOrDefault();
            return rolename;
        }

        #region Update User BioData

        /// <summary>
        /// Copies every editable field onto the tracked row and marks the whole entity Modified, so
        /// each listed column is written even if unchanged. The method returns null in every case.
        /// </summary>
        public UserViewModel PostUpdateUser(UserViewModel user)
    {
        A_U_Management User = _db.A_U_Management.FirstOrDefault(c => c.UserID == user.UserID);
        if (User != null)
        {
            User.UserID = user.UserID;
            User.FirstName = user.FirstName;
            User.LastName = user.LastName;
            User.UserName = user.UserName;
            User.DateofBirth = user.DateofBirth;
            User.Email = user.Email;
            User.PhoneNumber = user.PhoneNumber;
                User.UserRole = user.UserRole;
                _db.Entry(User).State = System.Data.Entity.EntityState.Modified;
        }
        // Runs even when no user matched; with nothing added, changed or removed in the context,
        // the save writes nothing.
        _db.SaveChanges();
        return null;
    }
        #endregion
        #region Document Upload
        /// <summary>
        /// Encodes the bytes as Base64 text, for example the three bytes 0x01 0x02 0x03 become
        /// "AQID".
        /// </summary>
        string Getimagefrombyte(byte[] imagearray)
        {
            string base64String = Convert.ToBase64String(imagearray);
            return base64String;
        }

        /// <summary>
        /// Loads every DocumentUpload row with no filter or paging and returns them as the response
        /// body.
        /// </summary>
        public IHttpActionResult GetImages()
        {
            List<DocumentUpload> data = _db.DocumentUploads.ToList();
            return Ok(data);
        }
        public IHttpActionResult GetgalleryImages()
        {
            List<tbl_UploadGalleryImages> data = _db.tbl_UploadGalleryImages.ToList();
         
            return Ok(data);
        }
        #endregion

        #region Delete Image

        [Route("api/Custom/DeleteImage/{documentID}")]
        [HttpPost]
        public async Task<IHttpActionResult> DeleteImage(int documentID)
        {
            // FindAsync looks up by primary key, checking entities the context already tracks
            // before querying the database.
            DocumentUpload Image = await _db.DocumentUploads.FindAsync(documentID);
            if (Image == null)
            {
                return NotFound();
            }
            _db.DocumentUploads.Remove(Image);
            await _db.SaveChangesAsync();
            // The removed entity is still returned, so the client receives the deleted row's
            // values.
            return Ok(Image);
        }

        #endregion

        #region more image




        [HttpPost]
        public async Task<IHttpActionResult> UploadGallery()
        {
            var httpRequest = HttpContext.Current.Request;

    string doclink = "";
            string sPath = "";
            sPath = HostingEnvironment.MapPath("~/locker/");
            var hfc = HttpContext.Current.Request.Files;
            // Walks each posted file by index; with no files the loop body never runs and Ok is
            // still returned.
            for (int iCnt = 0; iCnt <= hfc.Count - 1; iCnt++)
    {
        var hpf = hfc[iCnt];

        // The stored link is whatever BlobDocuments returns for this posted file; the row below
        // keeps only that link and the original file name.
        doclink = BlobDocuments.GetDocumentorfileUri(hpf);
                byte[] fileData = null;
                // Reads exactly ContentLength bytes from the upload stream; disposing the reader
                // also closes that stream.
                using (var binaryReader = new BinaryReader(hpf.InputStream))
                {
                    fileData = binaryReader.ReadBytes(hpf.ContentLength);
                    
                }
                var doc = new tbl_UploadGalleryImages
                {
                    bloblink= doclink,
                    imagename= hpf.FileName,
            
                    createdOn = DateTime.Now,
                };
                _db.tbl_UploadGalleryImages.Add(doc);
                try
                {
                    // Saves once per file, so if a later file fails, rows for earlier files are
                    // already committed; the catch rethrows the original exception unchanged.
                    _db.SaveChanges();
                }
                catch (Exception e)
                {
                    var v = e.Message;
                    throw;
                }

    }
            return Ok();
        }

        [HttpPost]
        public async Task<IHttpActionResult> Uploadempimage()
        {
            try
            {
                var httpRequest = HttpContext.Current.Request;
                // Request values are read from the form or query string by key; "id" becomes the
                // row's empId as text, and a missing key gives null.
                var document= httpRequest["document"];
                var empid= httpRequest["id"];

                string doclink = "";
                string sPath = "";
                sPath = HostingEnvironment.MapPath("~/locker/");
                var hfc = HttpContext.Current.Request.Files;
                for (int iCnt = 0; iCnt <= hfc.Count - 1; iCnt++)
                {
                    var hpf = hfc[iCnt];

                    doclink = BlobDocuments.GetDocumentorfileUri(hpf);
                    byte[] fileData = null;
                    using (var binaryReader = new BinaryReader(hpf.InputStream))
                    {
                        fileData = binaryReader.ReadBytes(hpf.ContentLength);

                    }
                    // Each file gets its own tbl_Emp_reg_img row tied to the same empId, so
                    // several files in one post make several rows for one employee.
                    var doc = new tbl_Emp_reg_img
                    {
                        bloblink = doclink,
                        empId = empid,
                    };
                    _db.tbl_Emp_reg_img.Add(doc);
                    _db.SaveChanges();
                }

            }

            catch (Exception e)
            {
                throw e;
            }
            return Ok();
        }
        #endregion

        [HttpGet]
        public List<Documentcontra> GetPerticularcontraDocuments()
        {
            // Copies every contrafolderdetails row into a Documentcontra, keeping only Id,
            // Contranumber, FileName and FileBlobLink.
            List<Documentcontra> l1 = new List<Documentcontra>();

        var data = _db.contrafolderdetails.ToList();

            foreach (var dt in data)
            {
                Documentcontra d1 = new Documentcontra();
                {
                    d1.Id = dt.Id;
                    d1.Contranumber = dt.Contranumber;
                    d1.FileName = dt.FileName;
                    d1.FileBlobLink = dt.FileBlobLink;
                };
                l1.Add(d1);
            }
            return l1;
        }
        /// <summary>
        /// Response shape for contra documents listed by GetPerticularcontraDocuments.
        /// </summary>
        public class Documentcontra
        {
            public int Id { get; set; }
            public string Contranumber { get; set; }
            public string FileName { get; set; }
            public string FileBlobLink { get; set; }

        }
         
        [HttpGet]
        public async Task<IHttpActionResult> Deletecontradoc(int id)
        {
            // Matches on the text form of id, so id 15 finds Contranumber "15" but not "015"; only
            // the first matching row is removed.
            contrafolderdetail contraDoc = _db.contrafolderdetails.Where(c => c.Contranumber == id.ToString()).Select(c => c).FirstOrDefault();
            if (contraDoc == null)
            {
                return NotFound();
            }
            _db.contrafolderdetails.Remove(contraDoc);
            await _db.SaveChangesAsync();
            return Ok(contraDoc);
        }

        [HttpPost]
        public async Task<IHttpActionResult> Uploadpaymentdoc()
        {
            var httpRequest = HttpContext.Current.Request;
            // PaymentNumber comes from the posted form or query string and is stored as text on
            // every file row of this request.
            var paymentnumber = httpRequest["PaymentNumber"];

            string doclink = "";
            string sPath = "";
            sPath = HostingEnvironment.MapPath("~/locker/");
            var hfc = HttpContext.Current.Request.Files;
            for (int iCnt = 0; iCnt <= hfc.Count - 1; iCnt++)
            {
                var hpf = hfc[iCnt];

                doclink = BlobDocuments.GetDocumentorfileUri(hpf);
                byte[] fileData = null;
                using (var binaryReader = new BinaryReader(hpf.InputStream))
                {
                    fileData = binaryReader.ReadBytes(hpf.ContentLength);

                }
                try
                {
                    // Unlike the gallery and employee uploads, payment rows keep the file bytes in
                    // ByteArray as well as the blob link.
                    paymentfolderdetail pay = new paymentfolderdetail
                    {
                        FileBlobLink = doclink,
                        FileName = hpf.FileName,
                        Paymentnumber = paymentnumber,
                        CreatedOn = DateTime.Now,
                        Id = 0,
                        ByteArray = fileData,
                    };
                    _db.paymentfolderdetails.Add(pay);
                   
                }
                catch (Exception e)
                {
                    throw e;
                }
                // Each file is saved before the next is read, so a failure partway leaves earlier
                // files stored.
                await _db.SaveChangesAsync();

            }
            return Ok();
        }

        [HttpPost]
        public async Task<IHttpActionResult> Uploadrecieptdoc()
        {
            var httpRequest = HttpContext.Current.Request;
            // The form key is spelled "ReceiptNumber" while the entity column is Recieptnumber;
            // both spellings must be kept as they stand.
            var recieptnumber = httpRequest["ReceiptNumber"];

            string doclink = "";
            string sPath = "";
            sPath = HostingEnvironment.MapPath("~/locker/");
            var hfc = HttpContext.Current.Request.Files;
            for (int iCnt = 0; iCnt <= hfc.Count - 1; iCnt++)
            {
                var hpf = hfc[iCnt];

                doclink = BlobDocuments.GetDocumentorfileUri(hpf);
                byte[] fileData = null;
                using (var binaryReader = new BinaryReader(hpf.InputStream))
                {
                    fileData = binaryReader.ReadBytes(hpf.ContentLength);

                }
                try
                {
                    recieptfolderdetail rec = new recieptfolderdetail
                    {
                        FileBlobLink = doclink,
                        FileName = hpf.FileName,
                        Recieptnumber = recieptnumber,
                        CreatedOn = DateTime.Now,
                        Id = 0,
                        ByteArray = fileData,
                    };
                    _db.recieptfolderdetails.Add(rec);

                }
                catch (Exception e)
                {
                    throw e;
                }
                // One save per file, as in the payment upload.
                await _db.SaveChangesAsync();

            }
            return Ok();
        }
        [HttpGet]
        public List<Document> GetpaymentDocuments()
        {
            // Returns every payment document row, without ByteArray, in one unfiltered load.
            List<Document> l1 = new List<Document>();

            var data = _db.paymentfolderdetails.ToList();

            foreach (var dt in data)
            {
                Document d1 = new Document();
                {
                    d1.Id = dt.Id;
                    d1.Paymentnumber = dt.Paymentnumber;
                    d1.FileName = dt.FileName;
                    d1.FileBlobLink = dt.FileBlobLink;
                };
                l1.Add(d1);
            }
            return l1;
        }
        /// <summary>
        /// Returns a list with at most one element: the first payment document whose number matches
        /// the id's text, or an empty list when none does.
        /// </summary>
        [HttpGet]
        public List<Document> GetPerticularpaymentDocuments([FromUri(Name = "id")]int paymentnumber)
        {
            List<Document> l = new List<Document>();

        var data = _db.paymentfolderdetails.Where(c => c.Paymentnumber == paymentnumber.ToString()).Select(c => c).FirstOrDefault();
            if (data == null)
            {
                return l;
            }

            Document d1 = new Document();
        {
                d1.Id = data.Id;
                d1.Paymentnumber = data.Paymentnumber;
                d1.FileName = data.FileName;
                d1.FileBlobLink = data.FileBlobLink;
            };
            l.Add(d1);
        
        return l;
    }
        /// <summary>
        /// Same shape as the payment lookup: one matching receipt document at most, or an empty
        /// list.
        /// </summary>
        [HttpGet]
        public List<Documentr> GetPerticularrecieptDocuments([FromUri(Name = "id")]int recieptnumber)
        {
            List<Documentr> l = new List<Documentr>();

            var data = _db.recieptfolderdetails.Where(c => c.Recieptnumber == recieptnumber.ToString()).Select(c => c).FirstOrDefault();
            if (data == null)
            {
                return l;
            }

        Documentr d1 = new Documentr();
        {
                d1.Id = data.Id;
                d1.Recieptnumber = data.Recieptnumber;
                d1.FileName = data.FileName;
                d1.FileBlobLink = data.FileBlobLink;
            };
            l.Add(d1);

        return l;
    }
        /// <summary>
        /// Payment document shape sent to clients; it omits the stored file bytes.
        /// </summary>
        public class Document
        {
            public int Id { get; set; }
            public string Paymentnumber { get; set; }
            public string FileName { get; set; }
            public string FileBlobLink { get; set; }

        }
        /// <summary>
        /// Receipt counterpart of Document, keyed by Recieptnumber.
        /// </summary>
        public class Documentr
        {
            public int Id { get; set; }
            public string Recieptnumber { get; set; }
            public string FileName { get; set; }
            public string FileBlobLink { get; set; }

        }
        [HttpGet]
        public async Task<IHttpActionResult> Deletepaydoc(int id)
        {
            // Removes only the first document for this payment number; other documents with the
            // same number stay.
            paymentfolderdetail payDoc = _db.paymentfolderdetails.Where(c => c.Paymentnumber == id.ToString()).Select(c => c).FirstOrDefault();
            if (payDoc == null)
            {
                return NotFound();
            }
            _db.paymentfolderdetails.Remove(payDoc);
            await _db.SaveChangesAsync();
            return Ok(payDoc);
        }

        [HttpGet]
        public async Task<IHttpActionResult> Deleterecdoc(int id)
        {
            // Removes only the first receipt document for this number, matched by the id's text
            // form.
            recieptfolderdetail recDoc = _db.recieptfolderdetails.Where(c => c.Recieptnumber == id.ToString()).Select(c => c).FirstOrDefault();
            if (recDoc == null)
            {
                return NotFound();
            }
            _db.recieptfolderdetails.Remove(recDoc);
            await _db.SaveChangesAsync();
            return Ok(recDoc);
        }

        /// <summary>
        /// Deletes a contra entry's credit lines, debit lines and one folder document, all matched
        /// by the same entry number.
        /// </summary>
        [HttpGet]
        public async Task<IHttpActionResult> deletecontraRow(int id)
        {
            try
            {
                List<ContraEntryCreditDetail> contracred = _db.ContraEntryCreditDetails.Where(c => c.ContraEntryNumber == id).Select(c => c).ToList();

                List<ContraEntryDebitDetail> contradeb = _db.ContraEntryDebitDetails.Where(c => c.ContraEntryNumber == id).Select(c => c).ToList();

                contrafolderdetail contrafolder = _db.contrafolderdetails.Where(c => c.Contranumber == id.ToString()).Select(c => c).FirstOrDefault();

                // NotFound depends only on the credit and debit lines; a folder document with no
                // lines is left in place.
                if (contracred.Count == 0 && contradeb.Count == 0)
                {
                    return NotFound();
                }
                else
                {
                    if (contracred.Count > 0)
                    {
                        _db.ContraEntryCreditDetails.RemoveRange(contracred);
                        // Each group is saved separately, so a failure on the debit or folder step
                        // leaves the credit lines already deleted; the catch rethrows unchanged.
                        await _db.SaveChangesAsync();
                    }
                    if (contradeb.Count > 0)
                    {
                        _db.ContraEntryDebitDetails.RemoveRange(contradeb);
                        await _db.SaveChangesAsync();
                    }
                    if (contrafolder != null)
                    {
                        _db.contrafolderdetails.Remove(contrafolder);
                        await _db.SaveChangesAsync();
                    }
                }
            }
            catch (Exception)
            {

                throw;

            }
            return Ok();
        }
        [HttpGet]
        public async Task<IHttpActionResult> deleteRecRow(int id)
        {
            // Receipt folder rows store the number as text, so the id is converted once for that
            // comparison.
            string recid = id.ToString();
            List<ReceiptCreditDetail> reccred = _db.ReceiptCreditDetails.Where(c => c.ReceiptNumber == id).Select(c => c).ToList();

            List<ReceiptDebitDetail> recdeb = _db.ReceiptDebitDetails.Where(c => c.ReceiptNumber == id).Select(c => c).ToList();

            List<recieptfolderdetail> recdoc = _db.recieptfolderdetails.Where(c => c.Recieptnumber == recid).Select(c => c).ToList();

            // Summary rows are filtered by TransactionNumber and VoucherType "Receipt" only, so
            // receipts with the same number across financial years all match.
            List<tbl_AllReceiptsAndPayments> reclist = _db.tbl_AllReceiptsAndPayments.Where(c => c.TransactionNumber == id && c.VoucherType=="Receipt").Select(c => c).ToList();

            // Like the contra delete, NotFound depends only on credit and debit lines, and other
            // rows are left when both are empty.
            if (reccred.Count == 0 && recdeb.Count == 0)
            {
                return NotFound();
            }
            else
            {
                // Summary rows and then document rows are each saved one at a time before the
                // credit and debit lines, which go in a single final save; a failure partway
                // leaves earlier saves committed.
                for (int i = 0; i < reclist.Count; i++)
                {
                    _db.tbl_AllReceiptsAndPayments.Remove(reclist[i]);
                     await _db.SaveChangesAsync();
                }

                for (int i = 0; i < recdoc.Count; i++)
                {
                    _db.recieptfolderdetails.Remove(recdoc[i]);
                    await _db.SaveChangesAsync();
                }
                if (reccred.Count > 0)
                    _db.ReceiptCreditDetails.RemoveRange(reccred);
                if (recdeb.Count > 0)
                    _db.ReceiptDebitDetails.RemoveRange(recdeb);

                await _db.SaveChangesAsync();
            }
            return Ok();
        }
        /// <summary>
        /// Expects the id as "paymentNumber-financialYearId", for example "42-3": payment 42 in the
        /// FinancialYearMasters row with Id 3.
        /// </summary>
        [HttpGet]
        public async Task<IHttpActionResult> deletePayRow([FromUri(Name = "id")]string ids)
        {
            string[] data = ids.Split('-');
            string payid = data[0];
            // Convert.ToInt32 throws on non-numeric parts, and a value with no hyphen has no
            // data[1], so indexing it throws.
            int id = Convert.ToInt32(data[0]);
            int fyid = Convert.ToInt32(data[1]);

            // Looks up the financial-year text used to filter the credit and debit lines; it is
            // null when no row has this Id.
            string fy = _db.FinancialYearMasters.Where(c => c.Id== fyid).Select(c => c.FinancialYear).FirstOrDefault();


            List<PaymentCreditDetail> paycred = _db.PaymentCreditDetails.Where(c => c.PaymentNumber == id && c.Fy== fy).Select(c => c).ToList();

            List<PaymentDebitDetail> paydeb = _db.PaymentDebitDetails.Where(c => c.PaymentNumber == id && c.Fy == fy).Select(c => c).ToList();

            // Document rows are matched by payment number alone, with no financial-year filter, so
            // documents for the same number in other years are also removed.
            List<paymentfolderdetail> paydoc = _db.paymentfolderdetails.Where(c => c.Paymentnumber == payid).Select(c => c).ToList();

            // Builds a window from the first four characters of the year text: text starting
            // "2023" gives 1 April 2023 up to, but not including, 1 April 2024. A missing year
            // gives year 1. Four characters that are not digits make Convert.ToInt32 throw.
            DateTime fyfrom = new DateTime(fy == null ? 1 : Convert.ToInt32(fy.Substring(0, 4)), 4, 1), fyto = fyfrom.AddYears(1);
            // Summary rows are limited to that April-to-April window by TransDate, unlike the
            // receipt delete, which has no date limit.
            List<tbl_AllReceiptsAndPayments> paylist = _db.tbl_AllReceiptsAndPayments.Where(c => c.TransactionNumber == id && c.VoucherType == "Payment" && c.TransDate >= fyfrom && c.TransDate < fyto).Select(c => c).ToList();

            // As in the receipt delete, only credit and debit lines decide NotFound.
            if (paycred.Count == 0 && paydeb.Count == 0)
            {
                return NotFound();
            }
            else
            {
                // Summary rows and documents are saved one by one, then the credit and debit lines
                // are removed in one final save.
                for (int i = 0; i < paylist.Count; i++)
                {
                    _db.tbl_AllReceiptsAndPayments.Remove(paylist[i]);
                    await _db.SaveChangesAsync();
                }

                for (int i = 0; i < paydoc.Count; i++)
                {
                    _db.paymentfolderdetails.Remove(paydoc[i]);
                    await _db.SaveChangesAsync();
                }
                if (paycred.Count > 0)
                    _db.PaymentCreditDetails.RemoveRange(paycred);
                if (paydeb.Count > 0)
                    _db.PaymentDebitDetails.RemoveRange(paydeb);

                await _db.SaveChangesAsync();
            }
            return Ok();
        }
    }
}
