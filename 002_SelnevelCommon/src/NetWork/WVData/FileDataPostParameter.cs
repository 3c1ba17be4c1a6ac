using System;

namespace Selnevel.Common.NetWork.WVData
{
  /// <summary>
  /// FileData param. Class that carries to the HttpProtocol of FileDataPost's SetFromENCParam method.
  /// </summary>
  public class FileDataPostParameter
  {
    /// <summary>
    /// Save destination file full path name
    /// </summary>
    public String FilePath { get; set; }
    /// <summary>
    /// Offset of the byte data to be saved
    /// </summary>
    public int Offset { get; set; }
    /// <summary>
    /// Enable overwrite
    /// </summary>
    public bool OverWrite { get; set; }
    /// <summary>
    /// File data array
    /// </summary>
    public Byte[] FileData { get; set; }

    /// <summary>
    /// constructor
    /// </summary>
    public FileDataPostParameter()
    {
      FilePath = string.Empty;
      Offset = 0;
      OverWrite = true;
      FileData = null;
    }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="setFileDataParam">FileDataPostParameter</param>
    public FileDataPostParameter(FileDataPostParameter setFileDataParam)
    {
      if (null != setFileDataParam)
      {
        FilePath = setFileDataParam.FilePath;
        Offset = setFileDataParam.Offset;
        OverWrite = setFileDataParam.OverWrite;
        if (null != setFileDataParam.FileData)
        {
          FileData = new Byte[setFileDataParam.FileData.Length];
          Array.Copy(setFileDataParam.FileData, FileData, FileData.Length);
        }
        else
        {
          FileData = null;
        }
      }
      else
      {
        FilePath = string.Empty;
        Offset = 0;
        OverWrite = true;
        FileData = null;
      }
    }
  }
}
