/*
 * Registers a user: it rejects a missing model or user name and a user name already present,
 * otherwise copies the model's fields into a new A_U_Management row, saves it and returns the
 * saved UserID.
 */
using Application.Dal.DataModel;
using System.Linq;

namespace Application.Security.UserManagerClass
{
    public class UserManager
    {
        public SecurityInfo Register(RegisterUserModel model)
        {
            // A null model, or a user name that is empty or only whitespace, fails here before any
            // database work.
            if (model == null || string.IsNullOrWhiteSpace(model.UserName))
            {
                // Failures return SecurityInfo with Succeeded false and UserID left at 0 instead
                // of throwing.
                return new SecurityInfo { Succeeded = false, Message = "User name is required." };
            }
            using (var db = new CpsEntities())
            {
                if (db.A_U_Management.Any(c => c.UserName == model.UserName))
                {
                    return new SecurityInfo { Succeeded = false, Message = "User name " + model.UserName + " is already taken." };
                }
                var user = new A_U_Management
                {
                    FirstName = model.FirstName,
                    LastName = model.LastName,
                    UserName = model.UserName,
                    Email = model.Email,
                    PhoneNumber = model.PhoneNumber,
                    DateofBirth = model.DateofBirth,
                    UserRole = model.UserRole
                };
                db.A_U_Management.Add(user);
                db.SaveChanges();
                // UserID is read only after SaveChanges, once the saved row's key has been written
                // back to the entity.
                return new SecurityInfo { Succeeded = true, Message = "User registered.", UserID = user.UserID };
            }
        }
    }
}
