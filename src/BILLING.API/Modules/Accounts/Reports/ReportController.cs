using Application.Dal.DataModel;
using System.Data.Entity;
using System.Net.Http;
using System.Web.Http;
using BILLING.API.Modules.Accounts.Models;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        
    }
}
