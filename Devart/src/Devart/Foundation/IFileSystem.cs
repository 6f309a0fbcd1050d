using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Text;

namespace Devart.Foundation
{
  /// <summary>
  /// Provides access to files and directories.
  /// </summary>
  public interface IFileSystem
  {
    /// <summary>Opens a file.</summary>
    Stream OpenFile(string path, FileMode mode);
    /// <summary>Opens a file.</summary>
    Stream OpenFile(string path, FileMode mode, FileAccess access);
    /// <summary>Opens a file.</summary>
    Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share);
    /// <summary>Opens a file.</summary>
    Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize);
    /// <summary>Opens a file.</summary>
    Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options);
    /// <summary>Determines whether the file exists.</summary>
    bool FileExists(string path);
    /// <summary>Deletes a file.</summary>
    void DeleteFile(string path);
    /// <summary>Copies a file.</summary>
    void CopyFile(string sourceFileName, string destFileName);
    /// <summary>Copies a file.</summary>
    void CopyFile(string sourceFileName, string destFileName, bool overwrite);
    /// <summary>Moves a file.</summary>
    void MoveFile(string sourceFileName, string destFileName);
    /// <summary>Replaces a file.</summary>
    void ReplaceFile(string sourceFileName, string destinationFileName, string destinationBackupFileName);
    /// <summary>Replaces a file.</summary>
    void ReplaceFile(string sourceFileName, string destinationFileName, string destinationBackupFileName, bool ignoreMetadataErrors);
    /// <summary>Gets the size of a file.</summary>
    long GetFileSize(string path);
    /// <summary>Gets the attributes of a file.</summary>
    FileAttributes GetAttributes(string path);
    /// <summary>Sets the attributes of a file.</summary>
    void SetAttributes(string path, FileAttributes fileAttributes);
    /// <summary>Gets the creation time of a file.</summary>
    DateTime GetCreationTime(string path);
    /// <summary>Sets the creation time of a file.</summary>
    void SetCreationTime(string path, DateTime creationTime);
    /// <summary>Gets the UTC creation time of a file.</summary>
    DateTime GetCreationTimeUtc(string path);
    /// <summary>Sets the UTC creation time of a file.</summary>
    void SetCreationTimeUtc(string path, DateTime creationTimeUtc);
    /// <summary>Gets the last access time of a file.</summary>
    DateTime GetLastAccessTime(string path);
    /// <summary>Sets the last access time of a file.</summary>
    void SetLastAccessTime(string path, DateTime lastAccessTime);
    /// <summary>Gets the UTC last access time of a file.</summary>
    DateTime GetLastAccessTimeUtc(string path);
    /// <summary>Sets the UTC last access time of a file.</summary>
    void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc);
    /// <summary>Gets the last write time of a file.</summary>
    DateTime GetLastWriteTime(string path);
    /// <summary>Gets the UTC last write time of a file.</summary>
    DateTime GetLastWriteTimeUtc(string path);
    /// <summary>Sets the UTC last write time of a file.</summary>
    void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc);
    /// <summary>Gets the access control of a file.</summary>
    FileSecurity GetFileSecurity(string path);
    /// <summary>Gets the access control of a file.</summary>
    FileSecurity GetFileSecurity(string path, AccessControlSections includeSections);
    /// <summary>Sets the access control of a file.</summary>
    void SetFileSecurity(string path, FileSecurity fileSecurity);
    /// <summary>Reads all bytes of a file.</summary>
    byte[] ReadAllBytes(string path);
    /// <summary>Reads all lines of a file.</summary>
    string[] ReadAllLines(string path);
    /// <summary>Reads all lines of a file.</summary>
    string[] ReadAllLines(string path, Encoding encoding);
    /// <summary>Reads all text of a file.</summary>
    string ReadAllText(string path);
    /// <summary>Reads all text of a file.</summary>
    string ReadAllText(string path, Encoding encoding);
    /// <summary>Writes all bytes to a file.</summary>
    void WriteAllBytes(string path, byte[] bytes);
    /// <summary>Writes lines to a file.</summary>
    void WriteAllLines(string path, IEnumerable<string> contents);
    /// <summary>Writes lines to a file.</summary>
    void WriteAllLines(string path, string[] contents);
    /// <summary>Writes lines to a file.</summary>
    void WriteAllLines(string path, IEnumerable<string> contents, Encoding encoding);
    /// <summary>Writes lines to a file.</summary>
    void WriteAllLines(string path, string[] contents, Encoding encoding);
    /// <summary>Writes text to a file.</summary>
    void WriteAllText(string path, string contents);
    /// <summary>Writes text to a file.</summary>
    void WriteAllText(string path, string contents, Encoding encoding);
    /// <summary>Gets the logical drives.</summary>
    string[] GetDrives();
    /// <summary>Gets the absolute path.</summary>
    string GetFullPath(string path);
    /// <summary>Counts the items in a directory.</summary>
    int CountItems(string path);
    /// <summary>Gets the size of a directory.</summary>
    long GetDirectorySize(string path);
    /// <summary>Gets the free space of the drive holding the path.</summary>
    long GetFreeSpace(string path);
    /// <summary>Gets the current directory.</summary>
    string GetCurrentDirectory();
    /// <summary>Creates a directory.</summary>
    void CreateDirectory(string path);
    /// <summary>Determines whether the directory exists.</summary>
    bool DirectoryExists(string path);
    /// <summary>Gets the information about a directory.</summary>
    DirectoryInfo GetDirectoryInfo(string path);
    /// <summary>Creates a directory.</summary>
    DirectoryInfo CreateDirectory(string path, DirectorySecurity directorySecurity);
    /// <summary>Deletes a directory.</summary>
    void DeleteDirectory(string path);
    /// <summary>Deletes a directory.</summary>
    void DeleteDirectory(string path, bool recursive);
    /// <summary>Moves a directory.</summary>
    void MoveDirectory(string sourceDirName, string destDirName);
    /// <summary>Gets the access control of a directory.</summary>
    DirectorySecurity GetDirectorySecurity(string path);
    /// <summary>Gets the access control of a directory.</summary>
    DirectorySecurity GetDirectorySecurity(string path, AccessControlSections includeSections);
    /// <summary>Sets the access control of a directory.</summary>
    void SetDirectorySecurity(string path, DirectorySecurity directorySecurity);
    /// <summary>Gets the creation time of a directory.</summary>
    DateTime GetDirectoryCreationTime(string path);
    /// <summary>Sets the creation time of a directory.</summary>
    void SetDirectoryCreationTime(string path, DateTime creationTime);
    /// <summary>Gets the UTC creation time of a directory.</summary>
    DateTime GetDirectoryCreationTimeUtc(string path);
    /// <summary>Gets the last access time of a directory.</summary>
    DateTime GetDirectoryLastAccessTime(string path);
    /// <summary>Sets the last access time of a directory.</summary>
    void SetDirectoryLastAccessTime(string path, DateTime lastAccessTime);
    /// <summary>Gets the UTC last access time of a directory.</summary>
    DateTime GetDirectoryLastAccessTimeUtc(string path);
    /// <summary>Sets the UTC last access time of a directory.</summary>
    void SetDirectoryLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc);
    /// <summary>Gets the last write time of a directory.</summary>
    DateTime GetDirectoryLastWriteTime(string path);
    /// <summary>Sets the last write time of a directory.</summary>
    void SetDirectoryLastWriteTime(string path, DateTime lastWriteTime);
    /// <summary>Gets the UTC last write time of a directory.</summary>
    DateTime GetDirectoryLastWriteTimeUtc(string path);
    /// <summary>Sets the UTC last write time of a directory.</summary>
    void SetDirectoryLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc);
    /// <summary>Enumerates the files of a directory.</summary>
    IEnumerable<string> EnumerateFiles(string path);
    /// <summary>Enumerates the files of a directory.</summary>
    IEnumerable<string> EnumerateFiles(string path, string searchPattern);
    /// <summary>Enumerates the subdirectories of a directory.</summary>
    IEnumerable<string> EnumerateDirectories(string path);
    /// <summary>Enumerates the subdirectories of a directory.</summary>
    IEnumerable<string> EnumerateDirectories(string path, string searchPattern);
    /// <summary>Enumerates the subdirectories of a directory.</summary>
    IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption);
    /// <summary>Enumerates the files of a directory.</summary>
    IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
    /// <summary>Enumerates the entries of a directory.</summary>
    IEnumerable<string> EnumerateFileSystemEntries(string path);
    /// <summary>Enumerates the entries of a directory.</summary>
    IEnumerable<string> EnumerateFileSystemEntries(string path, string searchPattern);
    /// <summary>Enumerates the entries of a directory.</summary>
    IEnumerable<string> EnumerateFileSystemEntries(string path, string searchPattern, SearchOption searchOption);
    /// <summary>Gets the files of a directory.</summary>
    string[] GetFiles(string path);
    /// <summary>Gets the files of a directory.</summary>
    string[] GetFiles(string path, string searchPattern);
    /// <summary>Gets the subdirectories of a directory.</summary>
    string[] GetDirectories(string path);
    /// <summary>Gets the subdirectories of a directory.</summary>
    string[] GetDirectories(string path, string searchPattern);
    /// <summary>Gets the files of a directory.</summary>
    string[] GetFiles(string path, string searchPattern, SearchOption searchOption);
    /// <summary>Gets the entries of a directory.</summary>
    string[] GetFileSystemEntries(string path);
    /// <summary>Gets the entries of a directory.</summary>
    string[] GetFileSystemEntries(string path, string searchPattern);
    /// <summary>Gets the entries of a directory.</summary>
    string[] GetFileSystemEntries(string path, string searchPattern, SearchOption searchOption);
  }
}
