/*
 * Checks the task runtime and the message and string helpers beside it. AsyncTask runs a body that
 * receives a task handle, ends Completed, Faulted or Aborted, and reports through State, Result,
 * Error, a wait handle and completed handlers. TaskJob runs several tasks in dependency order and
 * takes on the state and error of a task that fails. BinaryMessage writes typed values after a
 * source and target ID, sends them to a stream and reads them back in the same order, and
 * StringCipher is checked for a round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Devart.Parallel;
using Xunit;

namespace Tests.Foundation
{
  public class AsyncTaskTests
  {
    [Fact]
    public void TaskThatReturnsEndsCompletedWithItsResult()
    {
      // The body's return value becomes Result; the test waits on AsyncWaitHandle, up to five
      // seconds, before reading State.
      AsyncTask task = new AsyncTask(t => 42);
      task.Start();
      Assert.True(task.AsyncWaitHandle.WaitOne(5000));
      Assert.Equal(TaskState.Completed, task.State);
      Assert.Equal(42, task.Result);
      task.EnsureCompleted();
    }

    [Fact]
    public void TaskThatThrowsEndsFaultedWithTheError()
    {
      AsyncTask task = new AsyncTask(t => { throw new ArgumentException("bad"); });
      // The thrown exception is kept in Error instead of escaping RunSynchronously;
      // EnsureCompleted then reports the fault as InvalidOperationException, not as the original
      // ArgumentException.
      task.RunSynchronously();
      Assert.Equal(TaskState.Faulted, task.State);
      Assert.IsType<ArgumentException>(task.Error);
      Assert.Throws<InvalidOperationException>(() => task.EnsureCompleted());
    }

    [Fact]
    public void CancelStopsARunningTaskAndEndsItCancelled()
    {
      ManualResetEvent started = new ManualResetEvent(false);
      bool sawRequest = false;
      AsyncTask task = new AsyncTask(t =>
      {
        started.Set();
        // Cancel marks the running task Cancelled, which the body polls in order to exit. Once the
        // body returns, the task settles as Aborted, the completed handler runs, and
        // EnsureCompleted throws OperationCanceledException.
        while (t.State != TaskState.Cancelled)
          Thread.Sleep(5);
        sawRequest = true;
        return null;
      });
      ManualResetEvent handlerRan = new ManualResetEvent(false);
      task.AddCompletedHandler((s, e) => handlerRan.Set());
      task.Start();
      Assert.True(started.WaitOne(5000));
      task.Cancel();
      Assert.True(handlerRan.WaitOne(5000));
      Assert.True(sawRequest);
      Assert.Equal(TaskState.Aborted, task.State);
      Assert.Throws<OperationCanceledException>(() => task.EnsureCompleted());
    }

    [Fact]
    public void SynchronousRunIsCancelledFromAnotherThread()
    {
      bool cancelReturned = false;
      AsyncTask task = new AsyncTask(t =>
      {
        // Cancel is called from a second thread while RunSynchronously occupies the first; Join
        // returning true shows Cancel returns while the body is still running.
        Thread canceller = new Thread(() => t.Cancel());
        canceller.Start();
        cancelReturned = canceller.Join(5000);
        return null;
      });
      task.RunSynchronously();
      Assert.True(cancelReturned);
      Assert.Equal(TaskState.Aborted, task.State);
    }

    [Fact]
    public void JobRunsDependentTasksInOrderAndFailsWithTheTaskError()
    {
      List<string> order = new List<string>();
      TaskJob job = new TaskJob();
      AsyncTask first = new AsyncTask(t => { Thread.Sleep(50); lock (order) order.Add("first"); return null; });
      AsyncTask second = new AsyncTask(t => { lock (order) order.Add("second"); return null; });
      AsyncTask third = new AsyncTask(t => { lock (order) order.Add("third"); return null; });
      job.AddTask(first);
      job.AddTask(second);
      job.AddTask(third);
      // second waits for first, and third waits for second. The 50 ms sleep in first would give
      // second time to record itself early if the dependency were ignored.
      job.AddDependency(second, first);
      job.AddDependency(third, second);
      job.Start();
      Assert.True(job.AsyncWaitHandle.WaitOne(5000));
      Assert.Equal(TaskState.Completed, job.State);
      Assert.Equal(new[] { "first", "second", "third" }, order);

      TaskJob failing = new TaskJob();
      AsyncTask bad = new AsyncTask(t => { throw new IOException("disk"); });
      AsyncTask after = new AsyncTask(t => { lock (order) order.Add("after"); return null; });
      failing.AddTask(bad);
      failing.AddTask(after);
      // bad throws IOException, so the job ends Faulted with that exception type, and after, which
      // depends on bad, never adds its entry.
      failing.AddDependency(after, bad);
      failing.Start();
      Assert.True(failing.AsyncWaitHandle.WaitOne(5000));
      Assert.Equal(TaskState.Faulted, failing.State);
      Assert.IsType<IOException>(failing.Error);
      Assert.DoesNotContain("after", order);
    }
  }

  public class MessageAndCipherTests
  {
    [Fact]
    public void BinaryMessageRoundTripsEveryValueType()
    {
      Guid id = Guid.NewGuid();
      DateTime when = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
      BinaryMessage message = new BinaryMessage();
      // 3 and 7 come back as SourceId and TargetId; the values after them must be read in the
      // order they were written.
      message.BeginMessage(3, 7);
      message.WriteByte(250);
      message.WriteInt16(-1234);
      message.WriteInt32(int.MinValue);
      message.WriteInt64(long.MaxValue);
      message.WriteSingle(1.5f);
      message.WriteDouble(-2.25);
      message.WriteGuid(id);
      message.WriteDateTime(when);
      message.WriteTimeSpan(TimeSpan.FromMinutes(90));
      message.WriteString("Grüße, 'world'");
      // A string longer than the 16-bit length prefix allows is cut to fit it.
      message.WriteString(new string('x', 40000));
      message.WriteException(new InvalidOperationException("outer", new IOException("inner")));
      MemoryStream stream = new MemoryStream();
      message.Send(stream);
      stream.Position = 0;

      BinaryMessage received = new BinaryMessage();
      received.Receive(stream);
      Assert.Equal(3, received.SourceId);
      Assert.Equal(7, received.TargetId);
      Assert.Equal(250, received.ReadByte());
      Assert.Equal(-1234, received.ReadInt16());
      Assert.Equal(int.MinValue, received.ReadInt32());
      Assert.Equal(long.MaxValue, received.ReadInt64());
      Assert.Equal(1.5f, received.ReadSingle());
      Assert.Equal(-2.25, received.ReadDouble());
      Assert.Equal(id, received.ReadGuid());
      Assert.Equal(when, received.ReadDateTime());
      Assert.Equal(TimeSpan.FromMinutes(90), received.ReadTimeSpan());
      Assert.Equal("Grüße, 'world'", received.ReadString());
      // The 40000 characters arrive as short.MaxValue, 32767, the longest length the prefix can
      // hold.
      Assert.Equal(new string('x', short.MaxValue), received.ReadString());
      Exception error = received.ReadException();
      Assert.Equal("outer", error.Message);
      Assert.Equal("inner", error.InnerException.Message);
      // Every written value has been read, so a further read throws InvalidOperationException.
      Assert.Throws<InvalidOperationException>(() => received.ReadByte());
    }

    [Fact]
    public void StringCipherDecryptsWhatItEncrypts()
    {
      string secret = StringCipher.Encrypt("p@ss wörd");
      // The encrypted text differs from the input, and decryption restores it, non-ASCII
      // characters included.
      Assert.NotEqual("p@ss wörd", secret);
      Assert.Equal("p@ss wörd", StringCipher.Decrypt(secret));
    }
  }
}
