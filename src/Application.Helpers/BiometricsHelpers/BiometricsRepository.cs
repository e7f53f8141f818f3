/*
 * Saves a biometric record by UserID, adding it when no row has that UserID and otherwise copying
 * its fields onto the first match found, then writing either change with one SaveChanges call.
 */
using Application.Dal.DataModel;
using System.Linq;

namespace Application.Helpers.BiometricsHelpers
{
    public static class BiometricsRepository
    {
        public static void saveBiometrics(Biometric biometric)
        {
            using (var db = new CpsEntities())
            {
                Biometric saved = db.Biometrics.FirstOrDefault(c => c.UserID == biometric.UserID);
                if (saved == null)
                {
                    db.Biometrics.Add(biometric);
                }
                else
                {
                    // ID is not copied, so the existing row keeps its own key and the passed
                    // object itself is not added.
                    saved.UserName = biometric.UserName;
                    saved.TemplateOne = biometric.TemplateOne;
                    saved.TemplateTwo = biometric.TemplateTwo;
                    saved.Shift = biometric.Shift;
                    saved.LastUpdate = biometric.LastUpdate;
                }
                db.SaveChanges();
            }
        }
    }
}
