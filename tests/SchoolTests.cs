using Newtonsoft.Json.Linq;
using Xunit;

namespace BILLING.API.Tests
{
    public class SchoolTests : ApiTest
    {
        public SchoolTests(ApiFixture fixture) : base(fixture) { }

        [Fact]
        public void FeeCategoriesAreStoredListedAndFound()
        {
            Post("api/FeeCategoryMasters/PostFeeCategoryMaster/", new { CategoryName = "Tuition" });
            Post("api/FeeCategoryMasters/PostFeeCategoryMaster/", new { CategoryName = "Transport" });
            var list = (JArray)Get("api/FeeCategoryMasters/GetFeeCategoryMasters");
            Assert.Contains(list, c => (string)c["CategoryName"] == "Tuition");
            Assert.Contains(list, c => (string)c["CategoryName"] == "Transport");
        }
    }
}
