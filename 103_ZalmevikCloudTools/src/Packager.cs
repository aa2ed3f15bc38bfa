namespace Zalmevik.Cloud.Tools
{
  using System;
  using System.IO;
  using ICSharpCode.SharpZipLib.Zip;
  using ICSharpCode.SharpZipLib.Core;

  /// <summary>
  /// Create compressed package.
  /// </summary>
  class Packager : IDisposable
  {
    readonly string      m_folder;
    readonly string      m_currentFolder;

    const  int  CREATE_DIR_RETRY = 5;
    const  string DEFAULT_FILE_NAME = "ZalmevikCloudSupport.zip";
    const  int  BUFFER_SIZE = 4096;

    public Packager ()
    {
      // Each attempt picks a new random name, and the fifth failure is rethrown.
      for (int idx = 0; idx < CREATE_DIR_RETRY; ++idx)
        try
        {
          var basePath = Path.GetTempPath();
          var randomName = Path.GetRandomFileName();
          m_folder = Path.Combine(basePath,randomName);
          Logger.Verbose("Temporary folder:\n\t{0}", m_folder);
          if (!Directory.Exists(m_folder))
          {
            Directory.CreateDirectory(m_folder);
          }
          break;
        }
        catch
        {
          if (idx == CREATE_DIR_RETRY-1)
            throw;
        }

      // This is captured before the switch below so the archive goes in the starting folder.
      m_currentFolder = Environment.CurrentDirectory;

      OutputFileName =  Path.Combine(m_currentFolder, DEFAULT_FILE_NAME);

      // Later steps that write with relative paths now land in the temporary folder, and Dispose
      // restores the starting folder.
      Environment.CurrentDirectory = m_folder;
    }

    public string OutputFileName { get; set; }

    protected void Dispose (bool disposing)
    {
      // This is restored before the delete because Windows cannot remove a folder that is the
      // process's current directory.
      Environment.CurrentDirectory = m_currentFolder;

      // Only an explicit Dispose builds the archive; the finalizer path just cleans up.
      if (disposing)
        Save();

      if (m_folder != null && Directory.Exists(m_folder))
        Directory.Delete(m_folder, true);
    }

    void Save()
    {
      ZipOutputStream outputStream = null;

      var buffer = new byte[BUFFER_SIZE];
      try
      {
        Logger.Verbose("Saving file: {0}", OutputFileName);

        outputStream = new ZipOutputStream(File.Create(OutputFileName));
        // Closing the zip stream also closes the file it wraps.
        outputStream.IsStreamOwner  = true;
        // Dynamic uses Zip64 only when an entry's declared size needs it.
        outputStream.UseZip64 = UseZip64.Dynamic;


        // It strips the beginning of the path so you can write the archive out to
        // an output directory of your choice.  If I had written all of the files to
        // "c:/my/path/zip/Package/" and wanted to output to "c:/output/directory/" then
        // folderOffset would be the character length of "c:/my/path/zip/" because
        // we don't want any of those folders to show up in the Zip archive.  We only
        // want the directories and files in the Package folder itself.  
        int folderOffset = m_folder.Length;

        string[] fileNames = Directory.GetFiles(m_folder, "*", SearchOption.AllDirectories);
        foreach (string filePath in fileNames) {

          // We make the file name being stored in the zip archive relative to the package folder 
          // so that all of the files to upload are in the root of the zip archive.
          string entryName = ZipEntry.CleanName(filePath.Substring(folderOffset));  

          // For a package folder C:\T\ab, C:\T\ab\logs\a.txt is stored as "logs/a.txt".
          Logger.Verbose("\t- {0}", entryName);

          var fi = new FileInfo(filePath);

          // Make the name in zip based on the folder
          var newEntry = new ZipEntry(entryName);

          // Set the size (optional, but good idea)
          newEntry.Size = fi.Length;

          outputStream.PutNextEntry(newEntry);

          // Zip the file in buffered chunks
          // the "using" will close the stream even if an exception occurs
          using (FileStream streamReader = File.OpenRead(filePath)) 
          {
            StreamUtils.Copy(streamReader, outputStream, buffer);
          }
          outputStream.CloseEntry();
        }
      }
      finally
      {
        if (outputStream != null)
        {
          outputStream.Close();
          outputStream.Dispose();
        }
      }
    }

    ~Packager ()
    {
      Dispose(disposing:false);
    }
    public void Dispose ()
    {
      Dispose(disposing:true);
      GC.SuppressFinalize(this);
    }
  }
}
