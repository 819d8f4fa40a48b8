/*
 * Builds CertificateManager and DataManager with null dependencies and feeds them invalid inputs.
 * Each expected error code must therefore come from a check the manager makes before using its
 * dependency.
 */
using System.Threading.Tasks;
using NortaVio.DSS.MyDss.ApiGateway.Certificates;
using NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Data;
using NortaVio.DSS.MyDss.ApiGateway.Data.Dtos;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// The checks the managers make before calling any service.
    /// </summary>
    public class ManagerChecksTests
    {
        [Fact]
        public async Task InvalidInputIsRefusedBeforeAnyServiceCall()
        {
            var certificates = new CertificateManager(null);
            var data = new DataManager(null);

            // Five cases are checked: an empty delete input, a delete with Rid "x", a revocation
            // with Reason 7, and a preview with only DocId or with Type "pdf". Each one maps to
            // the exact error string asserted.
            Assert.Equal("ivalid_input", (await certificates.DeleteAsync(new DeleteCertificateInput())).ErrorCode);
            Assert.Equal("invalid_request_id", (await certificates.DeleteAsync(new DeleteCertificateInput { Rid = "x" })).ErrorCode);
            Assert.Equal("invalid_revocation_reason", (await certificates.RevokeAsync(new RevokeRequestInput { Cid = "1", Reason = 7 })).ErrorCode);
            Assert.Equal("ivalid_input", (await data.DownloadPdf(new DownloadDataPreviewInput { DocId = "d" })).ErrorCode);
            Assert.Equal("ivalid_input", (await data.DownloadPdf(new DownloadDataPreviewInput { DocId = "d", Type = "pdf" })).ErrorCode);
        }
    }
}
