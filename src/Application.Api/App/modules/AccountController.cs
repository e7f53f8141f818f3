/*
 * Exposes api/Account/Register without authentication: the posted RegisterUserModel goes to a
 * UserManager that each controller instance creates in its constructor, and the SecurityInfo it
 * returns is sent back unchanged.
 */
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
using System.Security.Claims;
using Application.Security.UserManagerClass;
using Application.Security;
using Newtonsoft.Json;
using Application.Dal.DataModel;

namespace Application.Api.App.modules
{
    [RoutePrefix("api/Account")]
    public class AccountController : ApiController
    {
        private readonly UserManager _manager;

        public AccountController()
        {
            _manager = new UserManager();
        }
        [AllowAnonymous]
        [Route("Register")]
        public SecurityInfo Register(RegisterUserModel userModel)
        {
            var result = _manager.Register(userModel);

            return result;
        }
    }
}
