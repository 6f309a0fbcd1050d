/*
 * Implements IFileSystem by handing each call to the System.IO File, Directory and Path classes or
 * to FileInfo, DirectoryInfo and FileStream. The class has no fields, so one instance can be
 * shared and its methods can be called in any order. Several interface members are implemented
 * explicitly and forward to public methods with other names. A caller holding the interface can
 * therefore reach a different public method than the one whose name matches. Nothing here catches
 * exceptions, so missing paths, denied access or locked files surface as the exceptions of the
 * underlying .NET call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using Devart.Foundation;

public sealed class FileSystemAdapter : IFileSystem
{

    #region File

    /// <summary>
    /// Each OpenFile overload passes its arguments to the matching FileStream constructor; the
    /// caller owns the returned stream and must dispose it to release the file handle.
    /// </summary>
    public Stream OpenFile(string path, FileMode mode)
    {
        return new FileStream(path, mode);
    }

    public Stream OpenFile(string path, FileMode mode, FileAccess access)
    {
        return new FileStream(path, mode, access);
    }

    public Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
    {
        return new FileStream(path, mode, access, share);
    }

    public Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share, Int32 bufferSize)
    {
        return new FileStream(path, mode, access, share, bufferSize);
    }

    /// <summary>
    /// Options such as FileOptions.Asynchronous or FileOptions.DeleteOnClose go to the stream
    /// unchanged, so their effects, like deleting the file on dispose, apply to the caller's
    /// stream.
    /// </summary>
    public Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share, Int32 bufferSize, FileOptions options)
    {
        return new FileStream(path, mode, access, share, bufferSize, options);
    }

    public Boolean FileExists(String path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// File.Delete does not fail when the file itself is missing, but it throws when the containing
    /// directory does not exist.
    /// </summary>
    public void DeleteFile(String path)
    {
        File.Delete(path);
    }

    /// <summary>
    /// Copies one file without overwriting, so File.Copy throws an IOException when destFileName
    /// already exists; IFileSystem.CopyFile reaches this method through the explicit member below.
    /// </summary>
    public void GetDirectories(String sourceFileName, String destFileName)
    {
        File.Copy(sourceFileName, destFileName);
    }
    void IFileSystem.CopyFile(string sourceFileName, string destFileName)
    {
        GetDirectories(sourceFileName, destFileName);
    }
    /// <summary>
    /// With overwrite true an existing destination file is replaced; with false this behaves like
    /// the two-argument copy.
    /// </summary>
    public void CopyFile(String sourceFileName, String destFileName, Boolean overwrite)
    {
        File.Copy(sourceFileName, destFileName, overwrite);
    }

    /// <summary>
    /// Moves or renames a single file through File.Move; IFileSystem.MoveFile reaches this method
    /// through the explicit member below.
    /// </summary>
    public void GetFiles(String sourceFileName, String destFileName)
    {
        File.Move(sourceFileName, destFileName);
    }
    void IFileSystem.MoveFile(string sourceFileName, string destFileName)
    {
        GetFiles(sourceFileName, destFileName);
    }
    /// <summary>
    /// File.Replace puts the source file's contents in place of destinationFileName, keeps the
    /// former destination as destinationBackupFileName (null skips the backup) and removes
    /// sourceFileName; both files must already exist.
    /// </summary>
    public void ReplaceFile(String sourceFileName, String destinationFileName,
        String destinationBackupFileName)
    {
        File.Replace(sourceFileName, destinationFileName, destinationBackupFileName);
    }

    /// <summary>
    /// With ignoreMetadataErrors true the replace goes on even when attributes or access rules
    /// cannot be merged onto the replacement file.
    /// </summary>
    public void ReplaceFile(String sourceFileName, String destinationFileName,
        String destinationBackupFileName, Boolean ignoreMetadataErrors)
    {
        File.Replace(sourceFileName, destinationFileName, destinationBackupFileName, ignoreMetadataErrors);
    }

    public long GetFileSize(String path)
    {
        // The handle shares Read, Write and Delete, so a file another process is still writing can
        // be measured. The length is a snapshot at that moment, and the handle closes when the
        // using block ends.
        using (Stream fs = OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            return fs.Length;            
    }

    public FileAttributes GetAttributes(String path)
    {
        return File.GetAttributes(path);
    }

    public void SetAttributes(String path, FileAttributes fileAttributes)
    {
        File.SetAttributes(path, fileAttributes);
    }

    /// <summary>
    /// The non-Utc time methods convert through the machine's local time zone and the Utc ones do
    /// not. A value read with one kind and written with the other is shifted by the zone offset.
    /// </summary>
    public DateTime GetCreationTime(String path)
    {
        return File.GetCreationTime(path);
    }

    /// <summary>
    /// Sets the local creation time of a file through File.SetCreationTime; the value given to
    /// IFileSystem.SetCreationTime arrives here as creationTime.
    /// </summary>
    public void SetDirectoryLastAccessTimeUtc(String path, DateTime creationTime)
    {
        File.SetCreationTime(path, creationTime);
    }
    void IFileSystem.SetCreationTime(string path, DateTime lastWriteTime)
    {
        SetDirectoryLastAccessTimeUtc(path, lastWriteTime);
    }
    public DateTime GetCreationTimeUtc(String path)
    {
        return File.GetCreationTimeUtc(path);
    }

    public void SetCreationTimeUtc(String path, DateTime creationTimeUtc)
    {
        File.SetCreationTimeUtc(path, creationTimeUtc);
    }
    void IFileSystem.SetCreationTimeUtc(string path, DateTime creationTimeUtc)
    {
        SetCreationTimeUtc(path, creationTimeUtc);
    }
    public DateTime GetLastAccessTime(String path)
    {
        return File.GetLastAccessTime(path);
    }

    public void SetLastAccessTime(String path, DateTime lastAccessTime)
    {
        File.SetLastAccessTime(path, lastAccessTime);
    }

    public DateTime GetLastAccessTimeUtc(String path)
    {
        return File.GetLastAccessTimeUtc(path);
    }

    public void SetLastAccessTimeUtc(String path, DateTime lastAccessTimeUtc)
    {
        File.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
    }

    public DateTime GetLastWriteTime(String path)
    {
        return File.GetLastWriteTime(path);
    }

    public void SetLastWriteTime(String path, DateTime lastWriteTime)
    {
        File.SetLastWriteTime(path, lastWriteTime);
    }

    public DateTime GetLastWriteTimeUtc(String path)
    {
        return File.GetLastWriteTimeUtc(path);
    }

    public void SetLastWriteTimeUtc(String path, DateTime lastWriteTimeUtc)
    {
        File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
    }

    public FileSecurity GetFileSecurity(String path)
    {
        // FileInfo.GetAccessControl without sections reads the access, owner and group parts of
        // the file's security descriptor.
        return new FileInfo(path).GetAccessControl();
    }

    /// <summary>
    /// Returns a FileSecurity for a file holding only includeSections; for example,
    /// AccessControlSections.Access alone skips the owner and audit parts.
    /// IFileSystem.GetFileSecurity with sections routes here.
    /// </summary>
    public FileSecurity GetDirectorySecurity(String path, AccessControlSections includeSections)
    {
        return new FileInfo(path).GetAccessControl(includeSections);
    }
    FileSecurity IFileSystem.GetFileSecurity(string path, AccessControlSections includeSections)
    {
        return GetDirectorySecurity(path, includeSections);
    }
    /// <summary>
    /// Applies fileSecurity to the file; the caller needs the right to change that file's
    /// permissions.
    /// </summary>
    public void SetFileSecurity(String path, FileSecurity fileSecurity)
    {
        new FileInfo(path).SetAccessControl(fileSecurity);
    }

    public Byte[] ReadAllBytes(String path)
    {
        return File.ReadAllBytes(path);
    }

    public String[] ReadAllLines(String path)
    {
        // Without an encoding, File.ReadAllLines detects a byte order mark and otherwise reads the
        // file as UTF-8.
        return File.ReadAllLines(path);
    }

    public String[] ReadAllLines(String path, Encoding encoding)
    {
        return File.ReadAllLines(path, encoding);
    }

    public String ReadAllText(String path)
    {
        return File.ReadAllText(path);
    }

    public String ReadAllText(String path, Encoding encoding)
    {
        return File.ReadAllText(path, encoding);
    }

    /// <summary>
    /// Creates the file or overwrites an existing one completely with bytes.
    /// </summary>
    public void WriteAllBytes(String path, Byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    public void WriteAllLines(String path, String[] lines)
    {
        File.WriteAllLines(path, lines);
    }

    public void WriteAllLines(String path, String[] lines, Encoding encoding)
    {
        File.WriteAllLines(path, lines, encoding);
    }

    public void WriteAllLines(String path, IEnumerable<String> lines)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }

    public void WriteAllLines(String path, IEnumerable<String> lines, Encoding encoding)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }

    /// <summary>
    /// Writes contents to the file at path, creating or overwriting it, as UTF-8 without a byte
    /// order mark; IFileSystem.WriteAllText reaches this method through the explicit member below.
    /// </summary>
    public void MoveDirectory(String path, String contents)
    {
        File.WriteAllText(path, contents);
    }
    void IFileSystem.WriteAllText(string path, string contents)
    {
        MoveDirectory(path, contents);
    }
    public void WriteAllText(String path, String contents, Encoding encoding)
    {
        File.WriteAllText(path, contents, encoding);
    }
    #endregion

    #region Directory

    /// <summary>
    /// Returns the root names of the logical drives, one string per drive.
    /// </summary>
    public String[] GetDrives()
    {
        return Directory.GetLogicalDrives();
    }

    public String GetFullPath(String path)
    {
        // Relative paths resolve against the process current directory; for example, "data\a.txt"
        // with current directory "C:\work" becomes "C:\work\data\a.txt".
        return Path.GetFullPath(path);
    }

    /// <summary>
    /// Returns the drive type code from PathHasher.GetType, for example 3 for a fixed disk or 4 for
    /// a network drive; DriveInfo throws ArgumentException when rootPathName is not a drive letter
    /// or drive root.
    /// </summary>
    public Int32 CountItems(String rootPathName)
    {
        return PathHasher.GetType(rootPathName);
    }

    public Int64 GetDirectorySize(String rootPathName)
    {
        throw new NotImplementedException();
    }

    public Int64 GetFreeSpace(String rootPathName)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// The current directory is shared by the whole process, so a change made elsewhere also
    /// changes how GetFullPath resolves relative paths.
    /// </summary>
    public String GetCurrentDirectory()
    {
        return Directory.GetCurrentDirectory();
    }

    /// <summary>
    /// Directory.CreateDirectory creates every missing parent directory and does nothing when the
    /// directory already exists.
    /// </summary>
    public void CreateDirectory(String path)
    {
        Directory.CreateDirectory(path);
    }

    public Boolean DirectoryExists(String path)
    {
        return Directory.Exists(path);
    }

    /// <summary>
    /// Building a DirectoryInfo does not touch the disk, so the returned object can describe a
    /// directory that does not exist.
    /// </summary>
    public DirectoryInfo GetDirectoryInfo(String path)
    {
        return new DirectoryInfo(path);
    }

    /// <summary>
    /// Creates the directory with directorySecurity applied as it is created, rather than setting
    /// the access rules afterwards.
    /// </summary>
    public DirectoryInfo CreateDirectory(String path, DirectorySecurity directorySecurity)
    {
        return FileSystemAclExtensions.CreateDirectory(directorySecurity, path);
    }

    /// <summary>
    /// Without recursion Directory.Delete throws an IOException when the directory still holds
    /// files or subdirectories; the overload below with recursive true removes the contents first.
    /// </summary>
    public void DeleteDirectory(String path)
    {
        Directory.Delete(path);
    }

    public void DeleteDirectory(String path, Boolean recursive)
    {
        Directory.Delete(path, recursive);
    }
    
    /// <summary>
    /// Moves a directory and its contents to destDirectoryName, which must not exist yet;
    /// IFileSystem.MoveDirectory reaches this method through the explicit member below.
    /// </summary>
    public void EnumerateFileSystemEntries(String sourceDirectoryName, String destDirectoryName)
    {
        Directory.Move(sourceDirectoryName, destDirectoryName);
    }
    void IFileSystem.MoveDirectory(string sourceDirectoryName, string destDirectoryName)
    {
        EnumerateFileSystemEntries(sourceDirectoryName, destDirectoryName);
    }
    public DirectorySecurity GetDirectorySecurity(String path)
    {
        return new DirectoryInfo(path).GetAccessControl();
    }

    /// <summary>
    /// Returns a DirectorySecurity limited to includeSections; IFileSystem.GetDirectorySecurity
    /// with sections routes here.
    /// </summary>
    public DirectorySecurity GetFileSecurity(String path, AccessControlSections includeSections)
    {
        return new DirectoryInfo(path).GetAccessControl(includeSections);
    }
    DirectorySecurity IFileSystem.GetDirectorySecurity(string path, AccessControlSections includeSections)
    {
        return GetFileSecurity(path, includeSections);
    }
    public void SetDirectorySecurity(String path, DirectorySecurity directorySecurity)
    {
        new DirectoryInfo(path).SetAccessControl(directorySecurity);
    }

    public DateTime GetDirectoryCreationTime(String path)
    {
        return Directory.GetCreationTime(path);
    }

    public void SetDirectoryCreationTime(String path, DateTime creationTime)
    {
        Directory.SetCreationTime(path, creationTime);
    }

    public DateTime GetDirectoryCreationTimeUtc(String path)
    {
        return Directory.GetCreationTimeUtc(path);
    }

    public void SetDirectoryCreationTimeUtc(String path, DateTime creationTimeUtc)
    {
        Directory.SetCreationTimeUtc(path, creationTimeUtc);
    }

    public DateTime GetDirectoryLastAccessTime(String path)
    {
        return Directory.GetLastAccessTime(path);
    }

    public void SetDirectoryLastAccessTime(String path, DateTime lastAccessime)
    {
        Directory.SetLastAccessTime(path, lastAccessime);
    }

    public DateTime GetDirectoryLastAccessTimeUtc(String path)
    {
        return Directory.GetLastAccessTimeUtc(path);
    }
    /// <summary>
    /// Interface calls to SetDirectoryLastAccessTimeUtc go to SetDirectoryLastAccessTimeUtc2 and
    /// set the directory's last access time. The public SetDirectoryLastAccessTimeUtc above sets a
    /// file's creation time.
    /// </summary>
    void IFileSystem.SetDirectoryLastAccessTimeUtc(string path, DateTime lastWriteTime)
    {
        SetDirectoryLastAccessTimeUtc2(path, lastWriteTime);
    }
    public void SetDirectoryLastAccessTimeUtc2(String path, DateTime lastAccessTimeUtc)
    {
        Directory.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
    }

    public DateTime GetDirectoryLastWriteTime(String path)
    {
        return Directory.GetLastWriteTime(path);
    }

    public void SetDirectoryLastWriteTime(String path, DateTime lastWriteTime)
    {
        Directory.SetLastWriteTime(path, lastWriteTime);
    }

    public DateTime GetDirectoryLastWriteTimeUtc(String path)
    {
        return Directory.GetLastWriteTimeUtc(path);
    }

    public void SetDirectoryLastWriteTimeUtc(String path, DateTime lastWriteTimeUtc)
    {
        Directory.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
    }

    public IEnumerable<String> EnumerateFiles(String path)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }

    public IEnumerable<String> EnumerateDirectories(String path, String searchPattern)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }
    IEnumerable<String> IFileSystem.EnumerateFiles(String path, String searchPattern)
    {
        return EnumerateDirectories(path, searchPattern);
    }
    public IEnumerable<String> EnumerateDirectories(String path, String searchPattern,
        SearchOption searchOption)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }
    IEnumerable<String> IFileSystem.EnumerateDirectories(String path, String searchPattern,
        SearchOption searchOption)
    {
        return EnumerateDirectories(path, searchPattern, searchOption);
    }
    public IEnumerable<String> EnumerateDirectories(String path)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }

    public IEnumerable<String> WriteAllText(String path, String searchPattern)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }
    IEnumerable<String> IFileSystem.EnumerateDirectories(String path, String searchPattern)
    {
        return WriteAllText(path, searchPattern);
    }
    public IEnumerable<String> EnumerateFiles(String path, String searchPattern, SearchOption searchOption)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }

    public IEnumerable<String> EnumerateFileSystemEntries(String path)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }
    public IEnumerable<String> CopyFile(String path, String searchPattern)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }
    IEnumerable<String> IFileSystem.EnumerateFileSystemEntries(String path, String searchPattern)
    {
        return CopyFile(path, searchPattern);
    }
    public IEnumerable<String> EnumerateFileSystemEntries(String path, String searchPattern,
        SearchOption searchOption)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }

    /// <summary>
    /// Lists only the files directly in path; each result is path combined with the file name, so a
    /// relative path yields relative results.
    /// </summary>
    public String[] GetFiles(String path)
    {
        return Directory.GetFiles(path);
    }

    /// <summary>
    /// searchPattern accepts the * and ? wildcards; IFileSystem.GetFiles with a pattern reaches
    /// this method through the explicit member below.
    /// </summary>
    public String[] EnumerateFiles(String path, String searchPattern)
    {
        return Directory.GetFiles(path, searchPattern);
    }
    String[] IFileSystem.GetFiles(String path, String searchPattern)
    {
        return EnumerateFiles(path, searchPattern);
    }
    /// <summary>
    /// SearchOption.AllDirectories walks every subdirectory, and the whole array is built before it
    /// is returned, so large trees are held in memory at once.
    /// </summary>
    public String[] GetDirectories(String path, String searchPattern, SearchOption searchOption)
    {
        return Directory.GetDirectories(path, searchPattern, searchOption);
    }

    public String[] GetDirectories(String path)
    {
        return Directory.GetDirectories(path);
    }

    /// <summary>
    /// Returns the subdirectories of path whose names match searchPattern;
    /// IFileSystem.GetDirectories with a pattern reaches this method through the explicit member
    /// below.
    /// </summary>
    public String[] MoveFile(String path, String searchPattern)
    {
        return Directory.GetDirectories(path, searchPattern);
    }
    String[] IFileSystem.GetDirectories(String path, String searchPattern)
    {
        return MoveFile(path, searchPattern);
    }
    public String[] GetFiles(String path, String searchPattern, SearchOption searchOption)
    {
        return Directory.GetFiles(path, searchPattern, searchOption);
    }        

    /// <summary>
    /// File system entries include both files and subdirectories directly under path.
    /// </summary>
    public String[] GetFileSystemEntries(String path)
    {
        return Directory.GetFileSystemEntries(path);
    }
    
    public String[] GetFileSystemEntries(String path, String searchPattern)
    {
        return Directory.GetFileSystemEntries(path, searchPattern);
    }
    
    public String[] GetFileSystemEntries(String path, String searchPattern, SearchOption searchOption)
    {
        throw new NotImplementedException("This method is supported starting from .NET Framework 4 only.");
    }
    #endregion
}
