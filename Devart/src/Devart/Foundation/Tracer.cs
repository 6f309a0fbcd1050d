using System;
using System.IO;

namespace Devart.Foundation
{
  #region interface

  /// <summary>
  /// Specifies the tracing level.
  /// </summary>
  public enum TraceLevel
  {
    /// <summary>
    /// Do not do tracing at all.
    /// </summary>
    Off				= 0,
    /// <summary>
    /// Error.
    /// </summary>
    Error			= 1,
    /// <summary>
    /// Warning.
    /// </summary>
    Warning			= 2,
    /// <summary>
    /// Information.
    /// </summary>
    Information		= 3,
    /// <summary>
    /// Verbose.
    /// </summary>
    Verbose			= 4,
  }

  /// <summary>
  /// Provides the tracing interface.
  /// </summary>
  public interface ITracer
  {
    /// <summary>
    /// Gets the path of the trace file.
    /// </summary>
    string FilePath { get;}
    /// <summary>
    /// Gets the last events in the trace file.
    /// </summary>
    string LastEvents { get;}

    /// <summary>
    /// Gets the tracing level; messages above it are not written.
    /// </summary>
    TraceLevel Level { get; }

    /// <summary>
    /// Maintains an error with the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void LogError(string message);
    /// <summary>
    /// Maintains an error with the specified message.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    void LogErrorFormat(string format, params object[] args);

    /// <summary>
    /// Maintains a warning with the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void LogWarning(string message);
    /// <summary>
    /// Maintains a warning with the specified message.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    void LogWarningFormat(string format, params object[] args);

    /// <summary>
    /// Maintains an information with the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void LogInfo(string message);
    /// <summary>
    /// Maintains an information with the specified message.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    void LogInfoFormat(string format, params object[] args);

    /// <summary>
    /// Maintains verbose with the specified message.
    /// </summary>
    /// <param name="message">The message.</param>
    void LogVerbose(string message);
    /// <summary>
    /// Maintains verbose with the specified message.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    void LogVerboseFormat(string format, params object[] args);
  }

  #endregion
}

namespace Devart.Streams
{
  #region Interfaces - interface ICharStream

  /// <summary>
  /// Provides character stream.
  /// </summary>
  public interface ICharStream
  {
    /// <summary>
    /// Reads a specified count of characters for a specified character array and returns it number. 
    /// </summary>
    /// <param name="buffer">Character array for reading.</param>
    /// <param name="index">Index of first character in the buffer. </param>
    /// <param name="count">Count of characters to read.</param>
    /// <returns>Number of characters that have been read.</returns>
    int ReadChars(char[] buffer, int index, int count);

    /// <summary>
    /// Reads a specified count of characters and returns it string. 
    /// </summary>
    /// <param name="length">Count of characters to read.</param>
    /// <returns>Characters that have been read.</returns>
    string ReadText(int length);

  }

  #endregion
}

namespace ICSharpCode.SharpZipLib.Checksums
{
  #region Access to Checksum
  /// <summary>
  /// Interface to compute a data checksum used by checked input/output streams.
  /// A data checksum can be updated one byte at a time or with a byte array
  /// </summary>
  public interface IChecksum
  {
    /// <summary>
    ///	Gets the value of the data checksum computed so far
    /// </summary>
    long Value {get;}

    /// <summary>
    ///	Resets any internal state for the data checksum back to the initial one
    /// </summary>
    void Reset();

    /// <summary>
    ///	Update the data checksum with the passed byte
    /// </summary>
    /// <param name="bval">A value between 0 and 255 representing the byte to add.</param>
    void UpdateByte(int bval);

    /// <summary>
    ///	Updates the data checksum with the bytes taken from the array
    /// </summary>
    /// <param name="buffer">buffer an array of bytes</param>
    void Update(byte[] buffer);

    /// <summary>
    ///	Adds the byte array to the data checksum
    /// </summary>
    /// <param name="buffer">The buffer which contains the data</param>
    /// <param name="offset">The offset in the buffer where the data starts</param>
    /// <param name="count">The number of data bytes to update the CRC with.</param>
    void Update(byte[] buffer, int offset, int count);
  }
  #endregion
}

namespace ICSharpCode.SharpZipLib.Core
{
  /// <summary>
  /// Scanning filters behavior
  /// </summary>
  public interface IScanFilter
  {
    /// <summary>
    /// Match a name to the filter
    /// </summary>
    /// <param name="name">The name to check</param>
    /// <returns>True if the name matches, false otherwise.</returns>
    bool IsMatch(string name);
  }

  /// <summary>
  /// Name transform behavior.
  /// </summary>
  public interface INameTransform
  {
    /// <summary>
    /// Given a file name return a transformed value.
    /// </summary>
    /// <param name="name">The name to transform.</param>
    /// <returns>The transformed name.</returns>
    string TransformFile(string name);

    /// <summary>
    /// Given a directory name return a transformed value.
    /// </summary>
    /// <param name="name">The name to transform.</param>
    /// <returns>The transformed name.</returns>
    string TransformDirectory(string name);
  }
}

namespace ICSharpCode.SharpZipLib.Zip
{
  #region Interfaces ITaggedData
  /// <summary>
  ///	The interface required by clients to support tagging of data. 
  /// </summary>
  public interface ITaggedData
  {
    /// <summary>
    /// Gets the ID.
    /// </summary>
    short TagID {get;}

    /// <summary>
    ///	Set the data from the raw values provided.
    /// </summary>
    /// <param name="data">The raw data to extract values from.</param>
    /// <param name="index">The index to start extracting values from.</param>
    /// <param name="count">The number of bytes available.</param>
    void SetData(byte[] data, int index, int count);

    /// <summary>
    /// Gets the tagged data.
    /// </summary>
    /// <returns>The raw tagged data.</returns>
    byte[] GetData();
  }
  #endregion

  #region Interface IStaticDataSource
  /// <summary>
  ///	This interface is implemented by classes that return a stream.
  /// </summary>
  public interface IStaticDataSource
  {
    /// <summary>
    ///	Gets a <see cref="Stream"/> providing the data.
    /// </summary>
    System.IO.Stream GetStream();
  }
  #endregion

  #region Interface IDynamicDataSource
  /// <summary>
  /// This interface is implemented by classes that return a stream providing data dynamically
  /// for a particular entry.
  /// </summary>
  public interface IDynamicDataSource
  {
    /// <summary>
    ///	Gets a stream that can be used to get entry data.
    /// </summary>
    Stream GetSource(ZipEntry entry, string name);
  }
  #endregion

  #region Interface IEntryFactory
  /// <summary>
  /// Describes how zip entries may be generated.
  /// </summary>
  public interface IEntryFactory
  {
    /// <summary>
    /// Creates an entry for a file.
    /// </summary>
    /// <param name="fileName">The name of the file to create the entry for.</param>
    /// <returns>The created entry.</returns>
    ZipEntry MakeEntry(string fileName);

    /// <summary>
    /// Creates an entry for a file.
    /// </summary>
    /// <param name="fileName">The name of the file to create an entry for.</param>
    /// <param name="useFileSystem">A flag passed to the factory.</param>
    /// <returns>The created entry.</returns>
    ZipEntry MakeEntry(string fileName, bool useFileSystem);

    /// <summary>
    /// Creates an entry for a directory.
    /// </summary>
    /// <param name="directoryName">Directory name to use.</param>
    /// <returns>The created entry.</returns>
    ZipEntry MakeDirectoryEntry(string directoryName);

    /// <summary>
    /// Creates an entry for a directory.
    /// </summary>
    /// <param name="directoryName">Directory name to use.</param>
    /// <param name="useFileSystem">A flag passed to the factory.</param>
    /// <returns>The created entry.</returns>
    ZipEntry MakeDirectoryEntry(string directoryName, bool useFileSystem);
  }
  #endregion
  
  #region Interface ITaggedDataFactory
  /// <summary>
  ///	This is an internal interface.
  /// It can be used to implement factory style creation of tagged data
  /// </summary>
  internal interface ITaggedDataFactory
  {
    /// <summary>
    /// Create a <see cref="ITaggedData"/> from values passed.
    /// </summary>
    ITaggedData CreateTaggedData(short tag, byte[] data, int offset, int count);
  }
  #endregion

  #region Archive Storage - Disk or Memory

  #region interface IArchiveStorage
  /// <summary>
  /// Classes supporting zip file updating must provide
  /// a suitable implementation of this interface.
  /// </summary>
  public interface IArchiveStorage
  {
    /// <summary>
    /// Get the current file update mode.
    /// </summary>
    UpdateMode UpdateMode { get; }
    /// <summary>
    /// Opens the stream the archive is read from.
    /// </summary>
    System.IO.Stream OpenInputStream();
    /// <summary>
    /// Opens the stream the updated archive is written to.
    /// </summary>
    System.IO.Stream OpenOutputStream();
    /// <summary>
    /// Wraps the specified output stream.
    /// </summary>
    /// <param name="stream">The stream to wrap.</param>
    System.IO.Stream WrapOutputStream(System.IO.Stream stream);
    /// <summary>
    /// Wraps the specified input stream.
    /// </summary>
    /// <param name="stream">The stream to wrap.</param>
    System.IO.Stream WrapInputStream(System.IO.Stream stream);
    /// <summary>
    /// Completes the update.
    /// </summary>
    void FinishUpdate();
  }
  #endregion

  #endregion
}
