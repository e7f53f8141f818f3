/*
 * Stores biometric templates and turns each punch into attendance records through the CpsEntities
 * context. PostBiometricsAuthentication maps posted template data onto a Biometric entity and
 * hands it to BiometricsRepository. PostPunchData loads the user's Biometric rows and fills the
 * next empty slot of today's InOutData row. Then, for "First Shift" or "Second Shift", it either
 * opens a new AttendanceMst and InOutData pair or fills the break and last-out fields of the
 * existing one. The private helpers read the clock and return HH:mm offsets from fixed marks, or
 * differences between stored HH:mm strings, and one SaveChanges at the end writes everything.
 */
using Application.Bal.Biometrics;
using Application.Dal.DataModel;
using Application.Helpers.BiometricsHelpers;
using Application.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace Application.Api.App.shared.Biometrics
{
    public class BiometricsController : ApiController
    {
        /// <summary>
        /// Returns 400 for an invalid model; otherwise copies the posted fields into a new
        /// Biometric and stamps LastUpdate with today's date at midnight, not the current time. The
        /// 201 response builds its Location from the route named DefaultApi and the posted ID, and
        /// echoes the input object rather than the saved entity.
        /// </summary>
        public IHttpActionResult PostBiometricsAuthentication(BiometricDetails biometrics)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            else
            {
                Dal.DataModel.Biometric bm = new Dal.DataModel.Biometric()
                {
                    ID = biometrics.ID,
                    UserID = biometrics.UserID,
                    UserName = biometrics.UserName,
                    TemplateOne = biometrics.Templateone,
                    TemplateTwo = biometrics.Templatetwo,
                    Shift = biometrics.Shift,
                    LastUpdate = DateTime.Today

                };

                // Saving goes through BiometricsRepository, not through this controller's db
                // field, so this action does not rely on the SaveChanges in PostPunchData.
                BiometricsRepository.saveBiometrics(bm);

                return CreatedAtRoute("DefaultApi", new { id = biometrics.ID }, biometrics);
            }           
        }
        /// <summary>
        /// One context per controller instance: every punch edit is tracked here and written
        /// together, and Dispose releases it.
        /// </summary>
        private CpsEntities db = new CpsEntities();
        /// <summary>
        /// Nothing is written when the user has no Biometric row, because all the work sits inside
        /// the loop over those rows, and the body runs once per such row. Shift must equal "First
        /// Shift" or "Second Shift" exactly; any other value only updates the in/out slots.
        /// </summary>
        public IHttpActionResult PostPunchData(PunchDetails punch)
        {
            // verdate is compared with DateTime.Today by exact equality, so only a value at
            // today's midnight takes the existing-record path; any other day or time of day opens
            // a new attendance record.
            DateTime verdate = Convert.ToDateTime(punch.VerificationDate);
            List<Biometric> biometrics = db.Biometrics.Where(c => c.UserID == punch.UserID).ToList();
            DateTime today = DateTime.Today;
            TimeSpan now = DateTime.Now.TimeOfDay;
            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;

            foreach (var biometric in biometrics)
            {
                // Latest InOutData row for the employee by highest Id; its slots change only when
                // its LastUpdate is at or after today's midnight.
                var lastPunch = db.InOutDatas.Where(c => c.EmpId == punch.UserID).OrderByDescending(C => C.Id).FirstOrDefault();
                if (lastPunch != null && lastPunch.LastUpdate >= today)
                {
                    // Slots fill strictly in the order OutOne, InTwo, OutTwo, InThree, OutThree,
                    // and each punch writes the current HH:mm into the first empty one. Example:
                    // with InOne 09:40 and OutOne 13:00 set, a punch at 13:45 fills InTwo. Once
                    // all five are set, further punches leave the row as it is.
                    if (lastPunch.OutOne == null)
                    {
                        // The context returns the same tracked instance as lastPunch, so this edit
                        // lands on that row.
                        var lastoutone = db.InOutDatas.Where(c => c.EmpId == punch.UserID).OrderByDescending(C => C.Id).FirstOrDefault();
                        lastoutone.OutOne = DateTime.Now.ToString("HH:mm");
                        db.Entry(lastoutone).State = System.Data.Entity.EntityState.Modified;
                    }
                    else if (lastPunch.InTwo == null)
                    {
                        var lastintwo = db.InOutDatas.Where(c => c.EmpId == punch.UserID).OrderByDescending(C => C.Id).FirstOrDefault();
                        lastintwo.InTwo = DateTime.Now.ToString("HH:mm");
                        db.Entry(lastintwo).State = System.Data.Entity.EntityState.Modified;
                    }
                    else if (lastPunch.OutTwo == null)
                    {
                        var lastouttwo = db.InOutDatas.Where(c => c.EmpId == punch.UserID).OrderByDescending(C => C.Id).FirstOrDefault();
                        lastouttwo.OutTwo = DateTime.Now.ToString("HH:mm");
                        db.Entry(lastouttwo).State = System.Data.Entity.EntityState.Modified;
                    }
                    else if (lastPunch.InThree == null)
                    {
                        var lastinthree = db.InOutDatas.Where(c => c.EmpId == punch.UserID).OrderByDescending(C => C.Id).FirstOrDefault();
                        lastinthree.InThree = DateTime.Now.ToString("HH:mm");
                        db.Entry(lastinthree).State = System.Data.Entity.EntityState.Modified;
                    }
                    else if (lastPunch.OutThree == null)
                    {
                        var lastoutthree = db.InOutDatas.Where(c => c.EmpId == punch.UserID).OrderByDescending(C => C.Id).FirstOrDefault();
                        lastoutthree.OutThree = DateTime.Now.ToString("HH:mm");
                        db.Entry(lastoutthree).State = System.Data.Entity.EntityState.Modified;
                    }
                }
                if (punch.Shift == "First Shift")
                {
                        // Opens a new day when the punch is not dated today or when no
                        // AttendanceMst exists for this employee today. Any queries the database,
                        // so rows added earlier in this request are not counted.
                        if (verdate != today || !db.AttendanceMsts.Any(c => c.EmpId == punch.UserID && c.PunchDate == today))
                        {
                            // PunchDate is always today even when VerificationDate names another
                            // day; FirstIn is the current HH:mm, and EarlyIn and LateIn are
                            // measured against 09:45.
                            AttendanceMst attMst = new AttendanceMst();
                            attMst.EmpId = biometric.UserID;
                            attMst.EmpName = biometric.UserName;
                            attMst.PunchDate = DateTime.Today;
                            attMst.FirstIn = DateTime.Now.ToString("HH:mm");
                            attMst.EarlyIn = GetEarlyIn();
                            attMst.LateIn = GetLateIn();
                            db.AttendanceMsts.Add(attMst);


                            // LastUpdate holds the full timestamp, which the slot check above
                            // compares with today's midnight.
                            InOutData inout = new InOutData();
                            inout.EmpId = biometric.UserID;
                            inout.EmpName = biometric.UserName;
                            inout.InOne = DateTime.Now.ToString("HH:mm");
                            inout.LastUpdate = DateTime.Now;
                            db.InOutDatas.Add(inout);
                            // The loop runs only when the user has at least one Biometric row, so
                            // this lookup finds one.
                            var data = db.Biometrics.Where(c => c.UserID == punch.UserID).FirstOrDefault();
                            data.LastUpdate = DateTime.Today;
                            db.Entry(data).State = System.Data.Entity.EntityState.Modified;
                        }
                        else if (verdate == today)
                        {
                            // Reached only when verdate is today and a row for today exists, so
                            // this lookup returns that row.
                            var attdetails = db.AttendanceMsts.Where(c => c.EmpId == punch.UserID && c.PunchDate == verdate).FirstOrDefault();


                            // The next punch sets BreakOut, and the one after sets BreakIn and
                            // derives TotalBreak and ExtraBreak. Once both are set, only punches
                            // from 19:00 to 21:59 change the row, and each of them rewrites
                            // LastOut and its measures.
                            if (attdetails.BreakOut == null || attdetails.BreakIn == null)
                            {
                                var att = db.AttendanceMsts.Where(c => c.EmpId == punch.UserID && c.PunchDate == verdate).FirstOrDefault();
                                if (att.BreakOut == null)
                                {
                                    att.BreakOut = DateTime.Now.ToString("HH:mm");
                                    db.Entry(att).State = System.Data.Entity.EntityState.Modified;
                                }
                                else
                                {
                                    att.BreakIn = DateTime.Now.ToString("HH:mm");
                                    // TotalBreak is TimeSpan text hh:mm:ss, which GetExtraTime
                                    // splits into three parts.
                                    att.TotalBreak = GetTotalBreakHrs(att.BreakOut, att.BreakIn);
                                    att.ExtraBreak = GetExtraTime(att.TotalBreak);
                                    db.Entry(att).State = System.Data.Entity.EntityState.Modified;
                                }
                            }
                            else if (DateTime.Now.TimeOfDay.Hours >= 19 && DateTime.Now.TimeOfDay.Hours < 22)
                            {
                                attdetails.LastOut = DateTime.Now.ToString("HH:mm");
                                attdetails.EarlyOut = GetEarlyouttime();
                                attdetails.LateOut = GetLateOuttime();
                                // GrossHours uses the stored FirstIn and the LastOut just written.
                                attdetails.GrossHours = GetGrossHrs(attdetails.FirstIn, attdetails.LastOut);
                            }

                            // Marks the row modified on every path through this branch, even when
                            // no field changed.
                            db.Entry(attdetails).State = System.Data.Entity.EntityState.Modified;
                        }



                }
                else if(punch.Shift=="Second Shift")
                {
                    // Same flow as the first shift, except that entry is measured against 11:00
                    // and exit against 21:00; the last-out window is still 19:00 to 21:59.
                    if (verdate != today || !db.AttendanceMsts.Any(c => c.EmpId == punch.UserID && c.PunchDate == today))
                    {
                        AttendanceMst attMst = new AttendanceMst();
                        attMst.EmpId = biometric.UserID;
                        attMst.EmpName = biometric.UserName;
                        attMst.PunchDate = DateTime.Today;
                        attMst.FirstIn = DateTime.Now.ToString("HH:mm");
                        attMst.EarlyIn = GetSeconfEarlyIn();
                        attMst.LateIn = GetSecondLateIn();
                        db.AttendanceMsts.Add(attMst);


                        InOutData inout = new InOutData();
                        inout.EmpId = biometric.UserID;
                        inout.EmpName = biometric.UserName;
                        inout.InOne = DateTime.Now.ToString("HH:mm");
                        inout.LastUpdate = DateTime.Now;
                        db.InOutDatas.Add(inout);
                        var data = db.Biometrics.Where(c => c.UserID == punch.UserID).FirstOrDefault();
                        data.LastUpdate = DateTime.Today;
                        db.Entry(data).State = System.Data.Entity.EntityState.Modified;
                    }
                    else if (verdate == today)
                    {
                        var attdetails = db.AttendanceMsts.Where(c => c.EmpId == punch.UserID && c.PunchDate == verdate).FirstOrDefault();


                        if (attdetails.BreakOut == null || attdetails.BreakIn == null)
                        {
                            var att = db.AttendanceMsts.Where(c => c.EmpId == punch.UserID && c.PunchDate == verdate).FirstOrDefault();
                            if (att.BreakOut == null)
                            {
                                att.BreakOut = DateTime.Now.ToString("HH:mm");
                                db.Entry(att).State = System.Data.Entity.EntityState.Modified;
                            }
                            else
                            {
                                att.BreakIn = DateTime.Now.ToString("HH:mm");
                                att.TotalBreak = GetTotalBreakHrs(att.BreakOut, att.BreakIn);
                                att.ExtraBreak = GetExtraTime(att.TotalBreak);
                                db.Entry(att).State = System.Data.Entity.EntityState.Modified;
                            }
                        }
                        else if (DateTime.Now.TimeOfDay.Hours >= 19 && DateTime.Now.TimeOfDay.Hours < 22)
                        {
                            attdetails.LastOut = DateTime.Now.ToString("HH:mm");
                            attdetails.EarlyOut = GetSecondEarlyouttime();
                            attdetails.LateOut = GetSecondLateOuttime();
                            attdetails.GrossHours = GetGrossHrs(attdetails.FirstIn, attdetails.LastOut);
                        }

                        db.Entry(attdetails).State = System.Data.Entity.EntityState.Modified;
                    }
                }
                
                
            }

                try
                {
                    // One call writes every add and edit made above; an exception from it is
                    // rethrown, so the client gets no Ok().
                    db.SaveChanges();
                }
                catch (Exception ex)
                {

                    throw ex;
                }

                return Ok();


        }
        /// <summary>
        /// Applies from hour 21 on when minutes are above zero: hours are 21 minus the current hour
        /// and minutes are the current minutes. Example: 21:20 gives calhr 0, calmin 20, result
        /// 00:20. Times before 21:00, or exactly on the hour, give 00:00.
        /// </summary>
        private string GetSecondLateOuttime()
        {
            string lateouttime = string.Empty;
            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;
            if (hours >= 21 && minutes > 0)
            {


                hour = hours;
                mintutes = minutes;



                int calhr = 21 - hour;
                int calmin = mintutes;
                lateouttime = GetActualValue(calhr) + ":" + GetActualValue(calmin);
            }
            else
            {
                lateouttime = "0" + 0.ToString() + ":0" + 0.ToString();
            }

            return lateouttime;
        }
        /// <summary>
        /// Parses both HH:mm strings and returns LastOut minus FirstIn as TimeSpan text hh:mm:ss;
        /// for example, 09:40 and 19:45 give 10:05:00.
        /// </summary>
        private string GetGrossHrs(string firstIn, string lastOut)
        {
            string gross = string.Empty;


            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;


            hour = hours;
            mintutes = minutes;




            // Input must be HH:mm: without a colon, index 1 throws, and Convert.ToInt32 throws on
            // a non-numeric part.
            string[] timeparts = firstIn.Split(new char[] { ':' }); // HH:mm
            int hourin = Convert.ToInt32(timeparts[0]);
            int minutein = Convert.ToInt32(timeparts[1]);
            string[] outparts = lastOut.Split(new char[] { ':' }); // HH:mm
            int houout = Convert.ToInt32(outparts[0]);
            int minout = Convert.ToInt32(outparts[1]);
            TimeSpan FirstIn = new TimeSpan(hourin, minutein, 0);
            TimeSpan LastOut = new TimeSpan(houout, minout, 0);
            var Gross = LastOut - FirstIn;
            gross = Convert.ToString(Gross);
            return gross;
        }
        /// <summary>
        /// Time left until 21:00, for punches before hour 21. When minutes are above zero the hour
        /// count drops by one: 19:15 gives cal 1, calmin 45, result 01:45, and 20:00 gives 01:00.
        /// </summary>
        private string GetSecondEarlyouttime()
        {
            string earlyouttime = string.Empty;
            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;
            int cal = 0;
            if (hours < 21)
            {


                hour = hours;
                mintutes = minutes;
                if (mintutes > 0)
                {
                    cal = 20 - hour;
                }
                else
                {
                    cal = 21 - hour;
                }
                // For minutes 0 to 59, Gettoutmin(m, 60) is 60 - m, and % 60 turns 60 into 0 when
                // the minutes are 00.
                int calmin = Gettoutmin(mintutes, 60) % 60;
                earlyouttime = GetActualValue(cal) + ":" + GetActualValue(calmin);

            }
            else
            {
                earlyouttime = "0" + 0.ToString() + ":0" + 0.ToString();
            }

            return earlyouttime;
        }

        /// <summary>
        /// Time before 09:45. With hour up to 9 and minutes up to 45: 9 - hour and 45 - minutes, so
        /// 08:30 gives 01:15. An earlier hour with minutes above 45 borrows an hour: 8 - hour and
        /// 60 - (minutes - 45), so 08:50 gives 00:55. Otherwise 00:00.
        /// </summary>
        private string GetEarlyIn()
        {
            string earlyintime = string.Empty;


            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;

            if (hours <= 9 && minutes <= 45)
            {


                hour = hours;
                mintutes = minutes;


                int calhr = 9 - hour;
                int calmin = Gettoutmin(mintutes, 45);
                earlyintime = GetActualValue(calhr) + ":" + GetActualValue(calmin);

            }
            else if (hours < 9)
            {
                int calhr = 8 - hours;
                int calmin = 60 - Gettoutmin(minutes, 45);
                earlyintime = GetActualValue(calhr) + ":" + GetActualValue(calmin);
            }
            else
            {
               
                earlyintime = "0" + 0.ToString() + ":0" + 0.ToString(); ;
            }
            
                
            return earlyintime;

        }
        /// <summary>
        /// Time past 09:45. With hour 9 or more and minutes 45 or more: hour - 9 and minutes - 45,
        /// so 10:50 gives 01:05. A later hour with minutes under 45 borrows an hour: hour - 10 and
        /// 60 - (45 - minutes), so 10:20 gives 00:35. Otherwise 00:00.
        /// </summary>
        private string GetLateIn()
        {
            string lateintime = string.Empty;


            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;
            if (hours >= 9 && minutes >= 45)
            {


                hour = hours;
                mintutes = minutes;


                int calhr = hour - 9;
                int calmin = Gettoutmin(mintutes, 45);
                lateintime = GetActualValue(calhr) + ":" + GetActualValue(calmin);
            }
            else if (hours > 9)
            {
                int calhr = hours - 10;
                int calmin = 60 - Gettoutmin(minutes, 45);
                lateintime = GetActualValue(calhr) + ":" + GetActualValue(calmin);
            }
            else
            {
                lateintime = "0" + 0.ToString() + ":0" + 0.ToString(); ;
            }
            return lateintime;
        }

        /// <summary>
        /// Pads to two digits by prefixing 0 below 10: 5 becomes 05, and 12 stays 12.
        /// </summary>
        private string GetActualValue(int tinhr)
        {
            string Actualvalue = "00";
            if (tinhr < 10)
            {
                Actualvalue = "0" + tinhr.ToString();
            }
            else
            {
                Actualvalue = Convert.ToString(tinhr);
            }

            return Actualvalue;
        }

        /// <summary>
        /// Parses both HH:mm strings and returns breakIn minus breakOut as TimeSpan text hh:mm:ss;
        /// for example, 13:00 and 13:50 give 00:50:00.
        /// </summary>
        private string GetTotalBreakHrs(string breakOut, string breakIn)
        {
            string totalbreak = string.Empty;


            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;


            hour = hours;
            mintutes = minutes;




            string[] boutParts = breakOut.Split(new char[] { ':' }); // HH:mm
            int bouthr = Convert.ToInt32(boutParts[0]);
            int boutmin = Convert.ToInt32(boutParts[1]);
            string[] binParts = breakIn.Split(new char[] { ':' }); // HH:mm
            int binthr = Convert.ToInt32(binParts[0]);
            int binmin = Convert.ToInt32(binParts[1]);
            TimeSpan brkout = new TimeSpan(bouthr, boutmin, 0);
            TimeSpan brkin = new TimeSpan(binthr, binmin, 0);
            var totalHrs = brkin - brkout;
            totalbreak = Convert.ToString(totalHrs);
            return totalbreak;
        }

        /// <summary>
        /// Expects three colon-separated parts, as GetTotalBreakHrs produces, and totals only hours
        /// and minutes. Up to 45 minutes gives 00:00. Above that, the excess is written as
        /// hours:minutes without padding: 01:10:00 is 70 minutes, 25 over, result 0:25.
        /// </summary>
        private string GetExtraTime(string totalBreak)
        {
            string extratime = string.Empty;
            string[] parts = totalBreak.Split(new char[] { ':' });
            int hrs = Convert.ToInt32(parts[0]);
            int min = Convert.ToInt32(parts[1]);
            int second = Convert.ToInt32(parts[2]);

            int mints = hrs * 60 + min;
            if (mints <= 45)
            {
                extratime = "0" + 0.ToString() + ":0" + 0.ToString();
            }
            else if (mints > 45)
            {
                int calmints = mints - 45;
                extratime = Convert.ToString(calmints / 60) + ":" + Convert.ToString(calmints % 60);


            }

            return extratime;
        }
        /// <summary>
        /// Absolute difference between minute and mark: 50 and 45 give 5, 30 and 45 give 15, and
        /// equal values give 0.
        /// </summary>
        private int Gettoutmin(int minute, int mark)
        {
            int calmin = 0;
            if (minute > mark)
            {
                calmin = minute - mark;
            }
            else if (minute < mark)
            {
                calmin = mark - minute;
            }
            else if (minute == mark)
            {
                calmin = 0;
            }
            return calmin;
        }

        /// <summary>
        /// Time left until 11:00 for punches before hour 11, worked out like GetSecondEarlyouttime:
        /// 10:40 gives 00:20, 09:00 gives 02:00, and from 11:00 on the result is 00:00.
        /// </summary>
        private string GetSeconfEarlyIn()
        {
            string earlyintime = string.Empty;


            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;
            int cal = 0;
            if (hours < 11)
            {


                hour = hours;
                mintutes = minutes;
                if (mintutes > 0)
                {
                    cal = 10 - hour;
                }
                else
                {
                    cal = 11 - hour;
                }
                int calmin = Gettoutmin(mintutes, 60) % 60;
                earlyintime = GetActualValue(cal) + ":" + GetActualValue(calmin);

            }
            else if (hours < 11 && minutes > 0)
            {
                hour = hours;
                mintutes = minutes;
                if (mintutes < 59 && mintutes > 0)
                {
                    cal = 0;
                }
                else { 

                    cal = 11 - hour;
                }
                int calmin = Gettoutmin(mintutes, 60);
                earlyintime = GetActualValue(cal) + ":" + calmin.ToString();

            }
            else
            {
                
                earlyintime = "0" + 0.ToString() + ":0" + 0.ToString(); ;
            }

            return earlyintime;

        }
        /// <summary>
        /// Time past 11:00: hour - 11 plus the current minutes, so 12:05 gives 01:05; 11:00 and
        /// earlier give 00:00.
        /// </summary>
        private string GetSecondLateIn()
        {
            string lateintime = string.Empty;


            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;
            // && binds before ||, so this reads as hours > 11, or hours == 11 with minutes > 0.
            if (hours > 11 || hours == 11 && minutes > 0)
            {


                hour = hours;
                mintutes = minutes;


                int calhr = hour - 11;
                int calmin = mintutes;
                lateintime = GetActualValue(calhr) + ":" + GetActualValue(calmin);
            }
            else
            {
                lateintime = "0" + 0.ToString() + ":0" + 0.ToString(); ;
            }
            return lateintime;
        }

        /// <summary>
        /// Time before 19:30 for hours up to 19 with minutes up to 30: 19 - hour and 30 - minutes,
        /// with unpadded minutes. So 18:10 gives 01:20 and 18:25 gives 01:5; any other time, 18:45
        /// included, gives 00:00.
        /// </summary>
        private string GetEarlyouttime()
        {
            string earlyouttime = string.Empty;
            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;
            if (hours <= 19 && minutes <= 30)
            {


                hour = hours;
                mintutes = minutes;


                int calhr = 19 - hour;
                int calmin = Gettoutmin(mintutes,30);
                earlyouttime = GetActualValue(calhr) + ":" + Convert.ToString(calmin);

            }
            else
            {
                earlyouttime = "0" + 0.ToString() + ":0" + 0.ToString(); ;
            }

            return earlyouttime;
        }

        /// <summary>
        /// Time past 19:30. With hour 19 or more and minutes 30 or more: hour - 19 and minutes -
        /// 30, so 20:45 gives 01:15. A later hour with minutes under 30 borrows an hour, with
        /// neither part padded, so 20:10 gives 0:40. Otherwise 00:00.
        /// </summary>
        private string GetLateOuttime()
        {
            string lateouttime = string.Empty;
            int hour = 0;
            int mintutes = 0;


            int hours = DateTime.Now.TimeOfDay.Hours;
            int minutes = DateTime.Now.TimeOfDay.Minutes;
            if (hours >= 19 && minutes >= 30)
            {


                hour = hours;
                mintutes = minutes;



                int calhr = hour - 19;
                int calmin = Gettoutmin(mintutes,30);
                lateouttime =  GetActualValue(calhr) + ":" + Convert.ToString(calmin);
            }
            else if (hours > 19 && minutes < 30)
            {


                hour = hours;
                mintutes = minutes;



                int calhr = hour - 20;
                int calmin = 60 - Gettoutmin(mintutes, 30);
                lateouttime = Convert.ToString(calhr) + ":" + Convert.ToString(calmin);
            }
            else
            {
                lateouttime = "0" + 0.ToString() + ":0" + 0.ToString();
            }
           

            return lateouttime;
        }

      
    

        /// <summary>
        /// Releases the shared context on managed disposal, then lets ApiController clean up its
        /// own state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Punch request body: Shift must equal "First Shift" or "Second Shift" exactly, and
        /// VerificationDate is checked against today's midnight.
        /// </summary>
        public class PunchDetails
        {
            public string UserID { get; set; }
            public DateTime VerificationDate { get; set; }
            public string Shift { get; set; }
        }
    }
}
