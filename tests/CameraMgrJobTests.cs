// Camera-manager jobs (003) through the parts of 003 that need no camera object; the jobs of the camera objects
// (CameraFactory → CameraBase + HWID_* series) are in CameraJobTests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.CameraMgrProc.Camera.Network;
using Selnevel.CameraMgrProc.CameraConfiguration;
using Selnevel.CameraMgrProc.CameraConfiguration.Tools;
using Selnevel.CameraMgrProc.Utilities;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// Each test stands alone: only the HWID probe needs a running camera from
    /// CameraStandInFixture, while the others work on an in-memory XML document, on BasicSetting's
    /// static state and on the built program beside the tests.
    /// </summary>
    public class CameraMgrJobTests
    {
        // the HWID probe that HttpConnect starts before CameraFactory picks the series class
        [Fact]
        public void HwidProbeReadsTheCameraIdsAndTellsAWrongPassword()
        {
            // The seven id=value settings are what the probe should return, and the values are
            // asserted in the same order they are listed here, next to the names from
            // ADMIN_HWID_PARAM.
            using (var cam = CameraStandInFixture.Start("hwid=79", "ra02=00:00:5E:00:53:01", "ra00=VB-S30D Mk II", "aa05=1", "ra01=Ver. 1.2.0", "ra13=120", "ra12=SN0001"))
            {
                // The probe answers through callbacks rather than a return value, so the test
                // blocks on this event until one of them fires.
                var done = new ManualResetEvent(false);
                string[] names = null, values = null;
                // Starting at Error means a callback that never sets the code still fails the
                // RetNrml assertion.
                AdminSetManager.Code code = AdminSetManager.Code.Error;
                var probe = new AdminSetManagerForHWID(cam.Connection);
                probe.GetCompleted = (c, i, v) => { code = c; names = i; values = v; done.Set(); };
                // A failure to open and any other failure share one handler that sets only the
                // code, so names and values stay null on those paths.
                probe.OpenExcept = probe.Except = c => { code = c; done.Set(); };
                // The handlers are assigned before GetHWID so that no result can arrive unhandled.
                probe.GetHWID();
                // WaitOne returns false after 10 seconds, which fails the test instead of hanging
                // it.
                Assert.True(done.WaitOne(10000));
                Assert.Equal(AdminSetManager.Code.RetNrml, code);
                Assert.Equal(AdminSetManagerForHWID.ADMIN_HWID_PARAM.Split(','), names);
                Assert.Equal(new[] { "79", "00:00:5E:00:53:01", "VB-S30D Mk II", "1", "Ver. 1.2.0", "120", "SN0001" }, values);

                // The Connection getter builds a new ConnectionData on every read, so changing
                // this copy's password leaves the fixture's own connection untouched.
                var connection = cam.Connection;
                connection.Password = "wrong";
                // The first probe already set the event, so it is reset here; otherwise the second
                // wait would return at once.
                done.Reset();
                probe = new AdminSetManagerForHWID(connection);
                probe.GetCompleted = (c, i, v) => { code = c; done.Set(); };
                probe.OpenExcept = probe.Except = c => { code = c; done.Set(); };
                probe.GetHWID();
                Assert.True(done.WaitOne(10000));
                // A wrong password must come back as ErrAuth, whichever callback reports it.
                Assert.Equal(AdminSetManager.Code.ErrAuth, code);
            }
        }

        // a detailed-setting file read as DetailSettingSelectSrcWindow reads it (load, header check, admin data,
        // passwords decoded) and the values written back into the document
        [Fact]
        public void DetailSettingFileGivesTheValuesToSend()
        {
            var doc = new XmlDocument();
            // The three Admin items cover the ascii, int and pass types: the int item carries int
            // children as its allowed values, and the pass value is stored as Utils.EncryptString
            // output.
            doc.LoadXml("<DeviceSettingFile version=\"3.0.0\"><Setting name=\"Network\">"
                + "<Admin value=\"192.168.0.5\" id=\"ca02\"><Data type=\"ascii\" attribute=\"rw\"/></Admin>"
                + "<Admin value=\"1\" id=\"ca10\"><Data type=\"int\" attribute=\"rw\"/><int value=\"0\">off</int><int value=\"1\">on</int></Admin>"
                + "<Admin value=\"" + Utils.EncryptString("secret") + "\" id=\"aa06\"><Data type=\"pass\" attribute=\"rw\"/></Admin>"
                + "</Setting></DeviceSettingFile>");
            // The root name and its version 3.0.0 pass the header check; the same document fails
            // once the version becomes 9.0.0.
            Assert.True(XmlFileCtrl.CheckXmlDoc(doc));
            var data = new Dictionary<string, AdminDataSet>();
            // The dictionary is keyed by each Admin id, and the keys are asserted in document
            // order.
            XmlFileCtrl.GetXmlAdminData(doc, ref data);
            // Only the pass item changes here, from its encrypted form back to "secret".
            Assert.True(DetailSetting.DecodingPasswordFromEditCameraDataSet(ref data));

            Assert.Equal(new[] { "ca02", "ca10", "aa06" }, data.Keys);
            Assert.Equal("192.168.0.5", data["ca02"].Value);
            Assert.Equal("ascii", data["ca02"].DataType);
            Assert.Equal("rw", data["ca02"].Attribute);
            // The restriction values are the int children's value attributes, "0" and "1".
            Assert.Equal(new[] { "0", "1" }, data["ca10"].RestrictionDictionary.Values);
            Assert.Equal("secret", data["aa06"].Value);

            data["ca02"].Value = "10.0.0.2";
            // The edit is made in the dictionary, and SetXmlAdminData writes it back into the
            // value attribute of the Admin element with the same id.
            XmlFileCtrl.SetXmlAdminData(ref doc, data);
            Assert.Equal("10.0.0.2", doc.SelectSingleNode("//Admin[@id='ca02']").Attributes["value"].Value);

            doc.DocumentElement.SetAttribute("version", "9.0.0");
            Assert.False(XmlFileCtrl.CheckXmlDoc(doc));
        }

        // values that the admin-set save (pt=4) sends only after BasicSetting has transformed them
        [Fact]
        public void BasicSettingTransformsClockAndUserPasswordsBeforeSending()
        {
            // setStartTime is static, so it is shared by every caller. For bc20 the clock sent is
            // the entered time plus the time elapsed since setStartTime: 12:00:00 plus about five
            // minutes is expected between 12:05:00 and 12:05:10, and the 10 seconds cover the
            // test's own run time.
            BasicSetting.setStartTime = DateTime.Now.AddMinutes(-5);
            string clock = BasicSetting.TransformAdminData("bc20", new AdminDataSet { Value = "20240101:120000" });
            Assert.InRange(DateTime.ParseExact(clock, "yyyyMMdd:HHmmss", Utils.CultureInfoUS), new DateTime(2024, 1, 1, 12, 5, 0), new DateTime(2024, 1, 1, 12, 5, 10));

            // With DataFomat "gb10=(1,24)" the password after "alice=" is replaced. The entry
            // "bob", which has no '=', comes through unchanged at the end.
            string users = BasicSetting.TransformAdminData("gb10", new AdminDataSet { Value = "alice=pw1,bob", DataFomat = "gb10=(1,24)" });
            Assert.StartsWith("alice=", users);
            Assert.EndsWith(",bob", users);
            // For this format the replaced password is 2 + 24 × 2 = 50 characters long.
            Assert.Equal(2 + 24 * 2, users.Split(',')[0].Length - "alice=".Length);

            // For gb00 the name stays as it is and the password after '=' is passed through
            // Utils.CharEncode, including its '&' and its space.
            Assert.Equal("alice=" + Utils.CharEncode("p&w 1"), BasicSetting.TransformAdminData("gb00", new AdminDataSet { Value = "alice=p&w 1" }));
        }

        // the About window shows ELTEVEX.exe's product version and copyright as FileVersionInfo reads them
        [Fact]
        public void AboutShowsTheProgramsVersionAndCopyright()
        {
            // FileVersionInfo.GetVersionInfo throws FileNotFoundException if ELTEVEX.exe has not
            // been copied to the tests' base directory.
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ELTEVEX.exe"));
            // Only a prefix is checked, so any further version parts are allowed.
            Assert.StartsWith("1.0.0", info.ProductVersion);
            Assert.StartsWith("Copyright", info.LegalCopyright);
        }
    }
}
