using System.IO;

namespace Selnevel.Common.NetWork
{
    //! @addtogroup CCMT_CCMTCOMMON
    //! @{ 

    //! @class Selnevel::Common::NetWork::FileDownloader
    //! @brief This class download File.
    //!
    public class FileDownloader : HttpProtocol
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileDownloader" /> class.
        /// </summary>
        /// <param name="connectionData">The information of connection.</param>
        public FileDownloader(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// Downloads the file.
        /// </summary>
        /// <param name="filePath">The path.</param>
        /// <returns>Downloaded File.</returns>
        public byte[] DownloadFile(string filePath)
        {
            byte[] retValue = null;
            try
            {
                if (true == Connect(filePath, new RequestSettings()))
                {
                    retValue = ReadAll();
                }
            }
            catch
            {
            }
            finally
            {
                Disconnect();
            }
            return retValue;
        }
    }
}
