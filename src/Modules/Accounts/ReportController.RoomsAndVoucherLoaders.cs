/*
 * Serves room-occupancy and voucher-editing endpoints of the report controller, all through the
 * shared db context. Occupancy is kept as Table_RoomHistory rows: saveRoomData adds a row with
 * IsVacent false, roomAvailabilty and occupiedRooms read rows still marked occupied, and
 * makeVacant closes one by setting IsVacent true. searchRoomHistory and GetadmissionRecData read
 * the same history by creation time or application number. GetPayData, GetRecData and GetConData
 * load the stored credit and debit lines of a payment, receipt or contra voucher for an edit page.
 */
namespace BILLING.API.Modules.Accounts
{
    using Application.Dal.DataModel;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    public partial class ReportController : ApiController
    {

        [HttpPost]
        public async Task<IHttpActionResult> saveRoomData(Table_RoomHistory roomData)
        {
            try
            {
                // The incoming RoomSubHeadCode carries the SubHeadMasters ID, not the code itself;
                // a non-numeric value makes Convert.ToInt32 throw a FormatException.
                int roomid = Convert.ToInt32(roomData.RoomSubHeadCode);
                var room = db.SubHeadMasters.Where(c => c.ID == roomid).FirstOrDefault();
                
               
                var checkAvailablity = db.Table_RoomHistory.Where(c => c.RoomSubHeadCode == room.SubHeadCode && c.IsVacent==true).FirstOrDefault();

                // The stored row takes RoomName and RoomSubHeadCode from the master row rather
                // than from the request, so history is keyed by the real sub-head code that
                // roomAvailabilty later matches on.
                Table_RoomHistory data = new Table_RoomHistory()
                {
                    aadhaarNumber = roomData.aadhaarNumber,
                
                    addmissionFeePaid = roomData.addmissionFeePaid,
                    addmissionReason = roomData.addmissionReason,
                    advanceDepositPaid = roomData.advanceDepositPaid,
                    age = roomData.age,
                    applicantName = roomData.applicantName,
                    applicationNumber = roomData.applicationNumber,
                    bloodGroup = roomData.bloodGroup,
                    bloodPressure = roomData.bloodPressure,
                    caste = roomData.caste,
                    childrenAge = roomData.childrenAge,
                    CreatedOn = DateTime.Now,
                    dateOfAdmissionToAshram = roomData.dateOfAdmissionToAshram,
                    dateofbirth = roomData.dateofbirth,
                    dateOfDepartureFromAshram = roomData.dateOfDepartureFromAshram,
                    dateOfGivingApplication = roomData.dateOfGivingApplication,
                    diabeticsLevel = roomData.diabeticsLevel,
                    generalHealth = roomData.generalHealth,
                    handicapped = roomData.handicapped,
                    heartDisease = roomData.heartDisease,
                    IsVacent = false,
                    jointProblem = roomData.jointProblem,
                    mobileNumber = roomData.mobileNumber,
                    otherProblems = roomData.otherProblems,
                    presentAddress = roomData.presentAddress,
                    refundDetails = roomData.refundDetails,
                    relativesAddress = roomData.relativesAddress,
                    religion = roomData.religion,
                    RoomName = room.SubHead,
                    RoomSubHeadCode = room.SubHeadCode,
                    spouseAddress = roomData.spouseAddress,
                    toHomeforElders = roomData.toHomeforElders,
                    wetherMarried = roomData.wetherMarried,
                    saveRoomData = roomData.saveRoomData
                    
                };
                db.Table_RoomHistory.Add(data);
                db.SaveChanges();
                return Ok("succ");
            }
            catch (Exception e)
            {
                throw e;
            }
        }
  
        [HttpGet]
        public IHttpActionResult roomAvailabilty([FromUri(Name = "id")] int id)
        {
            try
            {
                // Availability is judged by sub-head code, so the ID is first mapped to that code,
                // the same way saveRoomData does.
                var room = db.SubHeadMasters.Where(c => c.ID == id).FirstOrDefault();
                var checkAvailablity = db.Table_RoomHistory.Where(c => c.RoomSubHeadCode == room.SubHeadCode && c.IsVacent==false).FirstOrDefault();
                // No row with IsVacent false means no open stay for this room, so it is reported
                // free; any still-open stay gives "no".
                if (checkAvailablity == null)
                {

                    return Ok("yes");
                }
                else
                {
                    return Ok("no");
                }
             
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public IHttpActionResult GetadmissionRecData([FromUri(Name = "id")] string rnum)
        {
            // Only the first match is returned, and the body is null when no row has this
            // application number.
            var a = db.Table_RoomHistory.Where(c => c.applicationNumber == rnum).FirstOrDefault();

            return Ok(a);

        }
        //searchRoomHistory
        [HttpGet, Route("api/Report/searchRoomHistory/{datee}")]
        public async Task<IHttpActionResult> searchRoomHistory(string datee)
        {
            try
            {

                // The route segment holds two comma-separated dates, from and to; with fewer than
                // two parts dates[1] throws IndexOutOfRangeException.
                var dates = datee.Split(',');
                DateTime fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));
                // The en-IN culture reads day before month. One day is added and the bound below
                // is exclusive, so for "01/04/2023,30/04/2023" rows created anywhere in 30 April
                // are still included.
                DateTime tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN")).AddDays(1);
                List<Table_RoomHistory> roomHistory = db.Table_RoomHistory.Where(c => c.CreatedOn >= fdate && c.CreatedOn < tdate).ToList();
                return Ok(roomHistory);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        [HttpGet]
        public IHttpActionResult occupiedRooms()
        {
           // Every history row still marked occupied is returned, across all rooms.
           var l = db.Table_RoomHistory.Where(c => c.IsVacent == false).ToList();
            return Ok(l);

        }
        [HttpGet]
        public IHttpActionResult makeVacant([FromUri(Name = "id")] int id)
        {
            try
            {
                // The id here is the history row's Id, not the room ID used by roomAvailabilty.
                var a= db.Table_RoomHistory.Where(c => c.Id == id).FirstOrDefault();
                if (a != null)
                {
                    a.IsVacent = true;                
                    db.Entry(a).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    // "yes" means the stay was closed and saved; "no" means no history row has
                    // that Id.
                    return Ok("yes");
                }
                else
                {
                    return Ok("no");
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        //paymentGetDataMethod to bring past data in edit Page
        [HttpGet]
        public IHttpActionResult GetPayData([FromUri(Name = "id")] string pnum)
        {
            string  debitby = "";
            // The id has the form "paymentNumber-financialYearId", for example "15-3" gives
            // payment 15 in the year whose FinancialYearMasters Id is 3.
            string[] pnumber = pnum.Split('-');
            var pn = Convert.ToInt32(pnumber[0]);
            var financialYearId = Convert.ToInt32(pnumber[1]);
            var financialYear = db.FinancialYearMasters.Where(c => c.Id == financialYearId).Select(c=>c.FinancialYear).FirstOrDefault();
            // The FinancialYear text is expected as two years joined by a dash; the first gives 1
            // April, the second 31 March.
            var arr = financialYear.Split('-');
            DateTime sdate = new DateTime(Convert.ToInt32(arr[0]), 4, 1);
            DateTime edate = new DateTime(Convert.ToInt32(arr[1]), 3, 31);
            var v = pnumber[1];
           

            // Credit and debit lines are matched on payment number plus the financial-year text,
            // since the same number can recur in another year; only the first row of each side is
            // taken.
            PaymentCreditDetail b = db.PaymentCreditDetails.Where(c => c.PaymentNumber == pn && c.Fy == financialYear).FirstOrDefault();
            PaymentDebitDetail bb = db.PaymentDebitDetails.Where(c => c.PaymentNumber == pn && c.Fy==financialYear).FirstOrDefault();
            if (bb != null)
            {
                // The debit account's sub-head code leads to its minor head code, which names the
                // minor group; debitby stays empty when no debit row exists.
                var  drByAccountId = bb.DebitByAccountId;
                string code = db.SubHeadMasters.Where(c => c.SubHeadCode == drByAccountId).Select(c => c.MinorHeadCode).FirstOrDefault();
                debitby = db.MinorGroupMasters.Where(c => c.MinorGroupCode==code).Select(c=>c.MinorGroup).FirstOrDefault();
            }
           

            // The edit page receives v as the credit row, w as the debit row and a as the debit
            // account's minor group name.
            var z = new { v = b, w = bb, a = debitby };
          
            return Ok(z);

        }
        //receiptGetDataMethod to bring past data in edit Page
        [HttpGet]
        public IHttpActionResult GetRecData([FromUri(Name = "id")] string rnum)
        {
            // Same "number-financialYearId" form as GetPayData, but here every credit and debit
            // line of the receipt is returned as a list.
            string[] rnumber = rnum.Split('-');
            var rn = Convert.ToInt32(rnumber[0]);
            var financialYearId = Convert.ToInt32(rnumber[1]);
            var financialYear = db.FinancialYearMasters.Where(c => c.Id == financialYearId).Select(c => c.FinancialYear).FirstOrDefault();
            List<ReceiptCreditDetail> credit = db.ReceiptCreditDetails.Where(c => c.ReceiptNumber == rn && c.Fy == financialYear).ToList();
            List<ReceiptDebitDetail> debit = db.ReceiptDebitDetails.Where(c => c.ReceiptNumber == rn && c.Fy == financialYear).ToList();

            var q = new { v = credit, w = debit };


            return Ok(q);

        }

        //contraGetDataMethod to bring past data in edit Page
        [HttpGet]
        public IHttpActionResult GetConData([FromUri(Name = "id")] int cnum)
        {
            // Unlike payments and receipts, contra entries are matched by number alone, with no
            // financial-year filter; the credit side is further limited to rows whose
            // CreditToAccountId is "2".
            ContraEntryCreditDetail credit = db.ContraEntryCreditDetails.Where(c => c.ContraEntryNumber == cnum && c.CreditToAccountId=="2").FirstOrDefault();
            ContraEntryDebitDetail debit = db.ContraEntryDebitDetails.Where(c => c.ContraEntryNumber == cnum).FirstOrDefault();

            
            var q = new { v = credit, w = debit };


            return Ok(q);
        }
    }


}
