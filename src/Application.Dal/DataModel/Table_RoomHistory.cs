/*
 * Holds one room history record: an application number and applicant name, the room's sub-head
 * code and name, a nullable IsVacent flag, an optional creation time, and a long run of applicant
 * details.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class Table_RoomHistory
    {
        public int Id { get; set; }
        public string applicationNumber { get; set; }
        public string applicantName { get; set; }
        public string RoomSubHeadCode { get; set; }
        public string RoomName { get; set; }
        /// <summary>
        /// IsVacent is a nullable bool, so true, false and null are three separate states that
        /// callers must each handle.
        /// </summary>
        public bool? IsVacent { get; set; }
        public DateTime? CreatedOn { get; set; }
        /// <summary>
        /// From here on every field, dates, age and amounts included, is a plain string, so nothing
        /// parses or checks them, and string order is not numeric order: "9" sorts after "10".
        /// </summary>
        public string aadhaarNumber { get; set; }
        public string addmissionFeePaid { get; set; }
        public string addmissionReason { get; set; }
        public string advanceDepositPaid { get; set; }
        public string age { get; set; }
        public string bloodGroup { get; set; }
        public string bloodPressure { get; set; }
        public string caste { get; set; }
        public string childrenAge { get; set; }
        public string dateOfAdmissionToAshram { get; set; }
        public string dateofbirth { get; set; }
        public string dateOfDepartureFromAshram { get; set; }
        public string dateOfGivingApplication { get; set; }
        public string diabeticsLevel { get; set; }
        public string generalHealth { get; set; }
        public string handicapped { get; set; }
        public string heartDisease { get; set; }
        public string jointProblem { get; set; }
        public string mobileNumber { get; set; }
        public string otherProblems { get; set; }
        public string presentAddress { get; set; }
        public string refundDetails { get; set; }
        public string relativesAddress { get; set; }
        public string religion { get; set; }
        public string spouseAddress { get; set; }
        public string toHomeforElders { get; set; }
        public string wetherMarried { get; set; }
        public string saveRoomData { get; set; }
    }
}
