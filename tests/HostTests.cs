using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BILLING.API.Tests
{
    // The program under its real host: start.sh (stand-in on a fresh database in a temp folder, Azurite,
    // fastcgi-mono-server4, nginx), for the multipart uploads that need HttpContext.Current.
    public class HostFixture : IDisposable
    {
        public HttpClient Client { get; }
        /// <summary>
        /// Read from the Web.config the host itself uses, so Db.Query touches the database the host
        /// serves. Single throws unless exactly one "constr" entry exists.
        /// </summary>
        public string Constr { get; } = XDocument.Load(Path.Combine(ApiFixture.Root, "src/Web.config")).Descendants("add")
            .Single(a => (string)a.Attribute("name") == "constr").Attribute("connectionString").Value;
        /// <summary>
        /// A fresh folder per fixture, passed to both start and stop, so stop tears down this
        /// instance only.
        /// </summary>
        readonly string run = Path.Combine(Path.GetTempPath(), "billing-host-" + Guid.NewGuid().ToString("N"));

        public HostFixture()
        {
            string url;
            using (var start = StartScript(""))
            {
                // Skips start.sh's output up to the first line starting with "http", which is
                // taken as the base URL. If output ends first, url stays null.
                while ((url = start.StandardOutput.ReadLine()) != null && !url.StartsWith("http")) { }
                // start.sh must exit for this to return. The services it launched have to outlive
                // it, since they are polled below.
                start.WaitForExit();
            }
            // A constructor that throws leaves no object to dispose, so stop is run here before
            // rethrowing.
            if (url == null) { Dispose(); throw new Exception("start.sh did not print the base URL"); }
            Client = new HttpClient { BaseAddress = new Uri(url) };
            // Up to 120 tries, 500 ms apart, about 60 seconds in all. Refused connections surface
            // from .Result as AggregateException and count as not ready, as does any non-success
            // status.
            for (int i = 0; i < 120; i++)
            {
                try { if (Client.GetAsync("api/FeeCategoryMasters/GetFeeCategoryMasters").Result.IsSuccessStatusCode) return; }
                catch (AggregateException) { }
                Thread.Sleep(500);
            }
            Dispose();
            throw new Exception("the host did not answer at " + url);
        }

        Process StartScript(string args)
        {
            // args goes unquoted: "" starts the host, "stop" stops it.
            var info = new ProcessStartInfo("bash", $"\"{ApiFixture.Root}/start.sh\" {args}") { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["BILLING_RUN"] = run;
            return Process.Start(info);
        }

        public void Dispose()
        {
            // Client is still null when the host never printed a URL.
            Client?.Dispose();
            using (var stop = StartScript("stop")) stop.WaitForExit();
        }
    }

    public class HostTests : IClassFixture<HostFixture>
    {
        readonly HostFixture host;
        public HostTests(HostFixture host) { this.host = host; }

        JToken Get(string url)
        {
            var response = host.Client.GetAsync(url).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, "GET " + url + " -> " + (int)response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        /// <summary>
        /// Posts an optional text field, then every file as a part named "file". Returns the raw
        /// response text.
        /// </summary>
        string Upload(string url, string field, string value, params (string name, byte[] bytes)[] files)
        {
            var form = new MultipartFormDataContent();
            if (field != null) form.Add(new StringContent(value), field);
            foreach (var (name, bytes) in files)
            {
                var part = new ByteArrayContent(bytes);
                // The quotes are written by hand; the header value emits Name and FileName exactly
                // as given.
                part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"file\"", FileName = "\"" + name + "\"" };
                part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                form.Add(part);
            }
            var response = host.Client.PostAsync(url, form).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, "POST " + url + " -> " + (int)response.StatusCode + " " + text);
            return text;
        }

        /// <summary>
        /// The link is fetched with the host's client. An absolute link ignores BaseAddress; a
        /// relative one is resolved against it.
        /// </summary>
        void AssertBlob(byte[] expected, JToken link) => Assert.Equal(expected, host.Client.GetByteArrayAsync((string)link).Result);

        [Fact]
        public void VoucherAttachmentsAreStoredInBlobsAndRows()
        {
            // Payment numbers 9101 and 9102 and the file names tie the rows to this test within
            // the shared host database.
            byte[] bill = Encoding.UTF8.GetBytes("%PDF bill of payment 9101"), quote = Encoding.UTF8.GetBytes("quotation for 9101"), slip = Encoding.UTF8.GetBytes("receipt slip 9102");
            Upload("api/Custom/Uploadpaymentdoc", "PaymentNumber", "9101", ("bill-9101.pdf", bill), ("quote-9101.txt", quote));
            var docs = ((JArray)Get("api/Custom/GetpaymentDocuments")).Where(d => (string)d["Paymentnumber"] == "9101").ToList();
            Assert.Equal(new[] { "bill-9101.pdf", "quote-9101.txt" }, docs.Select(d => (string)d["FileName"]).OrderBy(n => n));
            var billDoc = docs.Single(d => (string)d["FileName"] == "bill-9101.pdf");
            Assert.EndsWith("bill-9101.pdf", (string)billDoc["FileBlobLink"]);
            AssertBlob(bill, billDoc["FileBlobLink"]);
            AssertBlob(quote, docs.Single(d => (string)d["FileName"] == "quote-9101.txt")["FileBlobLink"]);
            // The bytes are also kept in the row itself, apart from the blob.
            Assert.Equal(bill, Db.Query(host.Constr, "SELECT ByteArray FROM paymentfolderdetail WHERE Id = @p0", (int)billDoc["Id"]).Single()[0]);

            Upload("api/Custom/Uploadrecieptdoc", "ReceiptNumber", "9102", ("slip-9102.jpg", slip), ("copy-9102.jpg", bill));
            // The list gives one document, the first file, although the table keeps a row for each
            // file.
            var receipt = ((JArray)Get("api/Custom/GetPerticularrecieptDocuments/9102")).Single();
            Assert.Equal("9102", (string)receipt["Recieptnumber"]);
            Assert.Equal("slip-9102.jpg", (string)receipt["FileName"]);
            AssertBlob(slip, receipt["FileBlobLink"]);
            // Rows are compared in upload order, by Id.
            Assert.Equal(new[] { slip, bill }, Db.Query(host.Constr, "SELECT ByteArray FROM recieptfolderdetail WHERE Recieptnumber = @p0 ORDER BY Id", "9102").Select(r => (byte[])r[0]));
        }

        [Fact]
        public void GalleryImagesAreUploadedListedAndDeleted()
        {
            // The last byte differs, so each blob can be matched to its file. The t31- prefix
            // separates these rows from any other gallery rows.
            byte[] hall = { 0x89, 0x50, 0x4E, 0x47, 31, 1 }, field = { 0x89, 0x50, 0x4E, 0x47, 31, 2 };
            Upload("api/Custom/UploadGallery", null, null, ("t31-hall.png", hall), ("t31-field.png", field));
            var gallery = ((JArray)Get("api/Custom/GetgalleryImages")).Where(g => ((string)g["imagename"]).StartsWith("t31-")).ToList();
            Assert.Equal(new[] { "t31-field.png", "t31-hall.png" }, gallery.Select(g => (string)g["imagename"]).OrderBy(n => n));
            var hallRow = gallery.Single(g => (string)g["imagename"] == "t31-hall.png");
            AssertBlob(hall, hallRow["bloblink"]);
            AssertBlob(field, gallery.Single(g => (string)g["imagename"] == "t31-field.png")["bloblink"]);
            // The FeeMasters listing returns the same gallery rows.
            Assert.Contains((JArray)Get("api/FeeMasters/Getgallary"), g => (string)g["bloblink"] == (string)hallRow["bloblink"]);

            // The delete answers with the row it removed.
            Assert.Equal("t31-hall.png", (string)Get("api/FeeMasters/DeleteGallary/" + (int)hallRow["id"])["imagename"]);
            var names = ((JArray)Get("api/Custom/GetgalleryImages")).Select(g => (string)g["imagename"]).ToList();
            Assert.DoesNotContain("t31-hall.png", names);
            Assert.Contains("t31-field.png", names);
        }

        [Fact]
        public void EmployeePhotoShowsInTheEmployeeList()
        {
            // T31-U2 gets no upload, so its bloblink shows what an employee without a photo
            // returns.
            Db.Query(host.Constr, "INSERT INTO Emp_BasicInformation_Details (EmpUniqueId, EmpName, EmployeeNumber) VALUES (@p0, @p1, @p2)", "T31-U1", "Kala", "E-311");
            Db.Query(host.Constr, "INSERT INTO Emp_BasicInformation_Details (EmpUniqueId, EmpName, EmployeeNumber) VALUES (@p0, @p1, @p2)", "T31-U2", "Mani", "E-312");
            var photo = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 3, 1 };
            Upload("api/Custom/Uploadempimage", "id", "T31-U1", ("kala.jpg", photo));

            var staff = (JArray)Get("api/FacultyMasters/GetFacultyMasters");
            var kala = staff.Single(e => (string)e["EmpUniqueId"] == "T31-U1");
            Assert.Equal("E-311", (string)kala["EmployeeNumber"]);
            AssertBlob(photo, kala["bloblink"]);
            // An employee without a photo has a JSON null bloblink, not an empty string.
            Assert.Equal(JTokenType.Null, staff.Single(e => (string)e["EmpUniqueId"] == "T31-U2")["bloblink"].Type);
        }

        [Fact]
        public void EnquiryImagesAreStoredInTheDatabaseListedAndDeleted()
        {
            byte[] first = Encoding.UTF8.GetBytes("enquiry photo T26"), second = Encoding.UTF8.GetBytes("ignored second file");
            // The response body is a JSON string, hence the escaped quotes.
            Assert.Equal("\"Files Uploaded Successfully\"", Upload("api/EnquiryForms/UploadImages/T26-EF9,front", null, null, ("front.jpg", first), ("back.jpg", second)));
            // only the first file of the upload is kept, named by the first part of the id
            var images = ((JArray)Get("api/Custom/GetImages")).Where(i => (string)i["FileName"] == "T26-EF9").ToList();
            // Stored bytes come back base64-encoded in the image field.
            Assert.Equal(first, Convert.FromBase64String((string)images.Single()["image"]));

            var id = (int)images.Single()["DocumentID"];
            // The delete is a POST with no body. Its status is not checked, but the body must
            // parse and name the file.
            var deleted = host.Client.PostAsync("api/Custom/DeleteImage/" + id, null).Result;
            Assert.Equal("T26-EF9", (string)JToken.Parse(deleted.Content.ReadAsStringAsync().Result)["FileName"]);
            Assert.DoesNotContain((JArray)Get("api/Custom/GetImages"), i => (int)i["DocumentID"] == id);
        }
    }
}
