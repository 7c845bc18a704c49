using System.IO;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using Record = Microsoft.Deployment.WindowsInstaller.Record;

namespace Helpers.Tests
{
    /// <summary>
    /// DTF (Microsoft.Deployment.WindowsInstaller, as 008 MsiData uses it) reads through the
    /// msi.dll stand-in mapped by its .dll.config.
    /// </summary>
    public class HelpersMsiDtfTests
    {
        [Fact]
        public void DtfReadsTablesAndStreamsThroughTheStandIn()
        {
            string msi = new MsiPackageBuilder()
                .Properties("ProductCode", "{12345678-ABCD-EF01-2345-6789ABCDEF00}")
                .PropertyValueTable("CT_BS_Info", "MsiInstallSequence", "1")
                .Binary("ReducedPackageDB", Encoding.UTF8.GetBytes("package db"))
                .Build();

            using (var db = new Database(msi, DatabaseOpenMode.ReadOnly))
            {
                Assert.True(db.Tables.Contains("CT_BS_Info"));
                Assert.False(db.Tables.Contains("CT_Custom_Properties"));
                using (View view = db.OpenView(db.Tables["CT_BS_Info"].SqlSelectString))
                {
                    view.Execute();
                    foreach (Record record in view)
                    {
                        using (record)
                        {
                            Assert.Equal("MsiInstallSequence", record.GetString("Property"));
                            Assert.Equal("1", record.GetString("Value"));
                        }
                    }
                }
                using (View view = db.OpenView(db.Tables["CT_BS_Binaries"].SqlSelectString))
                {
                    view.Execute();
                    using (Record record = view.Fetch())
                    using (var content = new MemoryStream())
                    {
                        Assert.Equal(10, record.GetInteger("Length"));
                        Assert.Equal(10, record.GetDataSize("Value"));
                        record.GetStream("Value").CopyTo(content);
                        Assert.Equal("package db", Encoding.UTF8.GetString(content.ToArray()));
                    }
                }
            }
        }
    }
}
