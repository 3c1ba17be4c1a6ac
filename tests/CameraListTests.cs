/*
 * Tests that a camera list written by CameraListFile.Write reads back through CameraListFile.Read,
 * how Read handles the version line, unreadable files and short rows, and the order in which
 * AppData hands out common users. All tests in an instance share one temporary file, which Dispose
 * deletes. The Collection attribute puts the class in a named xUnit collection, so it does not run
 * in parallel with other classes in that collection while it changes static AppData state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selnevel.CameraMgr.FileCtrl;
using Selnevel.CameraMgrProc.Data;
using Selnevel.CameraMgrProc.Utilities;
using Xunit;
using MessageCode = Selnevel.CameraMgrProc.Utilities.Msg.CameraMgrMessageBox.MessageCode;

namespace Selnevel.Tests
{
    // 001 MainWindow のカメラリストの書き出し・読み込み（CameraListFile）と、検索設定の共通ユーザーの優先順
    [Collection("Camera manager state")]
    public class CameraListTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty temporary
        /// file from Path.GetTempFileName.
        /// </summary>
        readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            // Dispose runs after each test, and File.Delete does not throw if the file is already
            // gone.
            File.Delete(path);
        }

        // 書き出した一覧を読み込むと、カメラの行（CameraBase.GetCameraInfoForList と同じく引用符付き・暗号化した項目）と
        // 共通ユーザーが戻る（パスワードなし・平文・暗号化）。CameraBase は WPF の型を持つので Mono では作れず、行はここで組む
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void ExportedCameraListImportsBack(int containsPassword)
        {
            // Case 0 has no password, case 1 has a plaintext one with a comma and a quote to test
            // CSV quoting, and case 2 has the same text already encrypted.
            string password = containsPassword == 0 ? "" : containsPassword == 1 ? "pa,ss\"1" : Utils.EncryptString("pa,ss\"1");
            string[] row = new string[CameraListFile.CAMERA_INFO_COUNT];
            // Each column gets its own placeholder, such as v27, so a shifted or dropped column
            // shows up when the row is read back.
            for (int i = 0; i < row.Length; i++) row[i] = "v" + i;
            // The comma and the embedded quotes must survive the quoted field, and Read returns
            // the text without the quotes.
            row[1] = Utils.AddDoubleQuotation("Floor 1, \"east\"");
            row[12] = Utils.AddDoubleQuotation(password);
            row[18] = "2D";
            var users = new List<List<string>> { new List<string> { "root", "rootpw" }, new List<string> { "oper", "op,pw" } };

            CameraListFile.Write(path, new List<string[]> { row }, containsPassword, users);
            // The user password rootpw appears as plain text in the file only in case 1.
            Assert.Equal(containsPassword == 1, File.ReadAllText(path).Contains("rootpw"));

            List<string[]> rows;
            int readPassword;
            List<List<string>> readUsers;
            string version;
            Assert.Equal(MessageCode.None, CameraListFile.Read(path, out rows, out readPassword, out readUsers, out version));
            Assert.Equal(containsPassword, readPassword);
            Assert.Equal(CameraListFile.FILE_VERSION, version);
            Assert.Single(rows);
            Assert.Equal("Floor 1, \"east\"", rows[0][1]);
            // The row password comes back exactly as written, so in case 2 the row still holds the
            // encrypted string.
            Assert.Equal(password, rows[0][12]);
            Assert.Equal("2D", rows[0][18]);
            Assert.Equal("v27", rows[0][27]);
            Assert.Equal(CameraListFile.CAMERA_INFO_COUNT, rows[0].Length);
            Assert.Equal(new[] { "root", "oper" }, readUsers.ConvertAll(x => x[0]));
            // User passwords come back empty in case 0 and as plain text in both other cases, so
            // in case 2 Read returns the plain value.
            Assert.Equal(containsPassword == 0 ? new[] { "", "" } : new[] { "rootpw", "op,pw" }, readUsers.ConvertAll(x => x[1]));
        }

        // 版の無い・不正な一覧は読まない、読めないファイルは開けない、項目の足りない行（IPアドレスだけ）は揃えて渡す
        [Fact]
        public void CameraListFileVersionAndRows()
        {
            List<string[]> rows;
            int containsPassword;
            List<List<string>> users;
            string version;

            // The version abc is rejected with the old-version warning, the same result as a file
            // with no version line at all.
            File.WriteAllLines(path, new[] { "Version,abc", ",,,,,192.168.0.20" });
            Assert.Equal(MessageCode.Warning_CameraListFileForOldVersion, CameraListFile.Read(path, out rows, out containsPassword, out users, out version));
            File.WriteAllLines(path, new[] { ",,,,,192.168.0.20" });
            Assert.Equal(MessageCode.Warning_CameraListFileForOldVersion, CameraListFile.Read(path, out rows, out containsPassword, out users, out version));
            // A path that does not exist gives the open-failed error, not the old-version warning.
            Assert.Equal(MessageCode.Error_OpenCameraListFileFailed, CameraListFile.Read(path + ".none", out rows, out containsPassword, out users, out version));

            // A row with only six fields, holding just the IP address, is padded with empty
            // strings to CAMERA_INFO_COUNT columns.
            File.WriteAllLines(path, new[] { "Version,2.5", ",,,,,192.168.0.20" });
            Assert.Equal(MessageCode.None, CameraListFile.Read(path, out rows, out containsPassword, out users, out version));
            // A file with no user section reads as mode 0 with an empty user list.
            Assert.Equal(0, containsPassword);
            Assert.Empty(users);
            Assert.Equal("192.168.0.20", rows[0][5]);
            Assert.Equal("", rows[0][18]);
            Assert.Equal(CameraListFile.CAMERA_INFO_COUNT, rows[0].Length);
        }

        // 検索設定で決めた共通ユーザーの優先順に、次に試すユーザーが従う（空のユーザーは試さない）
        [Fact]
        public void CommonUsersAreTriedInTheChosenPriority()
        {
            // An AppData instance is created before its static members are used, and the instance
            // itself is not kept.
            new AppData();
            AppData.SetCommonUsers(new List<AppData.CommonUserID> { AppData.CommonUserID.User2, AppData.CommonUserID.User1, AppData.CommonUserID.User3 },
                new List<List<string>> { new List<string> { "root", "a" }, new List<string> { "oper", "b" }, new List<string> { "", "" } });
            Assert.Equal(AppData.CommonUserID.User2, AppData.GetNextCommonUserID(AppData.CommonUserID.None));
            Assert.Equal(AppData.CommonUserID.User1, AppData.GetNextCommonUserID(AppData.CommonUserID.User2));
            // User3 has an empty name, so after User1 the next user is None.
            Assert.Equal(AppData.CommonUserID.None, AppData.GetNextCommonUserID(AppData.CommonUserID.User1));
            // A null name starts at the first user in the priority order, oper for User2, and the
            // name oper gives the next one, root.
            Assert.Equal(new List<string> { "oper", "b" }, AppData.GetNextCommonUser(null));
            Assert.Equal(new List<string> { "root", "a" }, AppData.GetNextCommonUser("oper"));
        }
    }
}
