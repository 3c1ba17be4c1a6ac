/*
 * Holds application-wide settings in static properties: an ordered list of fallback login users,
 * plus camera, thread-count and firmware-update connection values. Constructing an AppData resets
 * every one of them to its default. The Get methods let callers walk the users in priority order,
 * one step per call, until one returns nothing. An AppData must be constructed before
 * SetCommonUsers or any Get method is called, because those members dereference lists that only
 * the constructor creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Selnevel.CameraMgrProc.Data
{
    public class AppData
    {
        /* common users configurable priority definitions */
        public enum CommonUserID { None = -1, User1 = 0, User2 = 1, User3 = 2, };
        /// <summary>
        /// Order in which rows of CommonUserList are tried; each element's integer value is used
        /// directly as a row index into CommonUserList.
        /// </summary>
        public static List<CommonUserID> CommonUserPriority { get; private set; }
        public static List<List<string>> CommonUserList { get; private set; } // {User, Password}
        /* index into a CommonUserList row */
        public enum EnumCommonUserList { COMMON_USER_USER = 0, };
        /// <summary>
        /// The old lists are emptied in place before being dropped. The new outer lists are copies,
        /// but the row lists inside them are still shared with the caller's objects.
        /// </summary>
        public static void SetCommonUsers(List<CommonUserID> priority, List<List<string>> users)
        {
            // Clear
            CommonUserPriority.Clear();
            CommonUserList.Clear();
            CommonUserPriority = null;
            CommonUserList = null;

            // Store User info
            CommonUserPriority = new List<CommonUserID>(priority);
            CommonUserList = new List<List<string>>(users);
        }

        /// <summary>
        /// Finds the row whose user column equals userName and returns a copy of the row that comes
        /// next in priority order. An empty userName starts at the first priority. It returns null
        /// when the name is unknown, the row is last, or the next row's user name is empty.
        /// </summary>
        public static List<string> GetNextCommonUser(string userName)
        {
            List<string> nextUser = null;
            if (CommonUserList.Count > 0)
            {
                if (string.IsNullOrEmpty(userName))
                {
                    // Use first one if current path is not exists
                    nextUser = new List<string>(CommonUserList[(int)CommonUserPriority[0]]);
                }
                else if (CommonUserList.FirstOrDefault(x => x[0] == userName) != null)
                {
                    // Use next valid user if current path is exists in list
                    int currentUser = CommonUserList.IndexOf(CommonUserList.First(x => x[0] == userName));
                    // The row index is reinterpreted as a CommonUserID, so rows and enum values
                    // must stay aligned: for example, row 0 maps to User1, whose priority position
                    // is 0 by default.
                    int currentPriority = CommonUserPriority.IndexOf((CommonUserID)currentUser);
                    // This bound uses the row count rather than the priority count, so the two
                    // lists are expected to have the same length.
                    if (currentPriority < CommonUserList.Count - 1)
                    {
                        // Next user exists
                        if (!string.IsNullOrEmpty(CommonUserList[(int)CommonUserPriority[currentPriority + 1]][(int)EnumCommonUserList.COMMON_USER_USER]))
                        {
                            nextUser = new List<string>(CommonUserList[(int)CommonUserPriority[currentPriority + 1]]);
                        }
                    }
                }
            }
            return nextUser;
        }

        /// <summary>
        /// Get the next ID of CommonUser
        /// </summary>
        /// <param name="userID">Current user ID</param>
        public static CommonUserID GetNextCommonUserID(CommonUserID userID)
        {
            CommonUserID nextUserID = CommonUserID.None;
            if (CommonUserList.Count > 0)
            {
                if (userID == CommonUserID.None)
                {
                    // Use first one if current path is not exists
                    nextUserID = CommonUserPriority[0];
                }
                else
                {
                    // Use next valid user if current path is exists in list
                    int currentPriority = CommonUserPriority.IndexOf(userID);
                    if (currentPriority < CommonUserPriority.Count - 1)
                    {
                        // Next user exists
                        CommonUserID nextID = CommonUserPriority[currentPriority + 1];
                        if (!string.IsNullOrEmpty(CommonUserList[(int)nextID][(int)EnumCommonUserList.COMMON_USER_USER]))
                        {
                            nextUserID = nextID;
                        }
                    }
                }
            }
            return nextUserID;
        }
              

        /// <summary>
        /// Same walk as GetNextCommonUserID, but it returns a copy of the row, or null, instead of
        /// the ID.
        /// </summary>
        public static List<string> GetNextCommonUserByUserID(CommonUserID userID)
        {
            List<string> nextUser = null;
            if (CommonUserList.Count > 0)
            {
                if (userID == CommonUserID.None)
                {
                    int idx = (int)CommonUserPriority[0];
                    nextUser = new List<string>(CommonUserList[idx]);
                }
                else
                {
                    int currentPriority = CommonUserPriority.IndexOf(userID);
                    // The && short-circuits, so the row lookup runs only when a next priority
                    // position exists.
                    if ((currentPriority < CommonUserPriority.Count - 1) && (!string.IsNullOrEmpty(CommonUserList[(int)CommonUserPriority[currentPriority + 1]][(int)EnumCommonUserList.COMMON_USER_USER])))
                    {
                        nextUser = new List<string>(CommonUserList[(int)CommonUserPriority[currentPriority + 1]]);
                    }
                }
            }
            return nextUser;
        }


        private const int CAMERA_REBOOT_TIME_DEFAULT = 30;
        public static string PreservationDirPath { get; private set; }
        public static void SetPreservationDirPath(string path)
        {
            PreservationDirPath = path;
        }
        public static int CameraRebootTime { get; private set; }
        public static void SetCameraRebootTime(int time)
        {
            CameraRebootTime = time;
        }
        public static bool IsSettingAtSearch { get; private set; }
        public static void SetIsSettingAtSearch(bool isAutomatically)
        {
            IsSettingAtSearch = isAutomatically;
        }

        public const int CAMERA_THREAD_NUM_DEFAULT = 10;
        public static int CameraThreadNum { get; private set; }
        public static void SetCameraThreadNum(int num)
        {
            CameraThreadNum = num;
        }

        public const int FWUP_CONNECTION_TIMEOUT_DEFAULT = 180;
        public static int fwupConnectionTimeout { get; private set; }
        public static void SetfwupConnectionTimeout(int num)
        {
            fwupConnectionTimeout = num;
        }

        public static bool IsSpecifiedCameraByList { get; private set; }
        public static void SetIsSpecifiedCameraByList(bool isSpecified) 
        {
            IsSpecifiedCameraByList = isSpecified;
        }

        /// <summary>
        /// Unlike the other settings, this one has a public setter and has no Set method.
        /// </summary>
        public static bool IsChildWindowExists { get; set; }

        /// <summary>
        /// Each construction overwrites every static value, discarding anything set earlier through
        /// the Set methods.
        /// </summary>
        public AppData() 
        {
            CameraRebootTime = CAMERA_REBOOT_TIME_DEFAULT;
            CameraThreadNum = CAMERA_THREAD_NUM_DEFAULT;
            fwupConnectionTimeout = FWUP_CONNECTION_TIMEOUT_DEFAULT;
            IsSettingAtSearch = false;
            IsSpecifiedCameraByList = false;
            CommonUserPriority = new List<CommonUserID> { CommonUserID.User1, CommonUserID.User2, CommonUserID.User3 };
            CommonUserList = new List<List<string>>();
            // Rows follow CommonUserID order. Only the first row has a user name, so a walk stops
            // after User1 until SetCommonUsers supplies more.
            CommonUserList.Add(new List<string> { "root", string.Empty });
            CommonUserList.Add(new List<string> { string.Empty, string.Empty });
            CommonUserList.Add(new List<string> { string.Empty, string.Empty });
            IsChildWindowExists = false;
        }
    }
}
