/*
 * Tests three parts of the backup engine: splitting a service address into host and port, the
 * percent arithmetic of the progress tracker across stages and tasks, and the stage weight a
 * backup job gets from its settings when its first stage fails at once. ProgressTracker is reached
 * through the Engine extern alias.
 */
extern alias Engine;
using System;
using System.IO;
using Xunit;

namespace Tests.BackupEngine
{
  public class BackupEngineTests
  {
    /// <summary>
    /// A missing scheme or path is accepted. Any address without a port, including null, expects
    /// port 13113, and a null address expects a null host.
    /// </summary>
    [Theory]
    [InlineData("http://backupservice.example/", "backupservice.example", 13113)]
    [InlineData("http://127.0.0.1:7000/", "127.0.0.1", 7000)]
    [InlineData("svc.example:5000", "svc.example", 5000)]
    [InlineData("svc.example", "svc.example", 13113)]
    [InlineData(null, null, 13113)]
    public void ServiceAddressIsSplitIntoHostAndPort(string address, string host, int port)
    {
      ErrorDetails service = new ErrorDetails();
      service.SetAddress(address);
      Assert.Equal(host, service.GetMessage());
      Assert.Equal(port, service.GetCode());
    }

    [Fact]
    public void PercentsFollowStagesAndTasks()
    {
      // A stage weight of 0.4 and a task weight of 0.5 with half the task done give a stage at 0.5
      // × 0.5 = 25% and a total of 0.4 × 25 = 10%. Completing the task then raises the stage to
      // 50%.
      Engine::ProgressTracker progress = new Engine::ProgressTracker();
      progress.AdvanceStage(ProgressStage.SchemaRead, 0.4f);
      progress.BeginTask(null, 0.5f);
      progress.taskProgress = 0.5f;
      Assert.Equal(25f, progress.GetStagePercent(), 3);
      Assert.Equal(10f, progress.GetTotalPercent(), 3);

      progress.CompleteTask();
      Assert.Equal(50f, progress.GetStagePercent(), 3);

      // The next stage counts the previous one as done, whatever its work reached.
      progress.AdvanceStage(ProgressStage.DataRead, 0.6f);
      Assert.Equal(ProgressStage.DataRead, progress.GetStage());
      Assert.Equal(0f, progress.GetStagePercent(), 3);
      // The finished stage adds its full weight, 0.4 × 100 = 40%, and the new stage starts at 0.
      Assert.Equal(40f, progress.GetTotalPercent(), 3);
    }

    // The temporary copy is the first stage; its weight is its share of the sum of all the stages
    // the settings select. The copy fails at once on a closed port, leaving that weight in place.
    [Theory]
    [InlineData(true, true, true, false, 100f / 322)]
    [InlineData(true, true, true, true, 100f / 851)]
    [InlineData(true, false, true, false, 100f / 111)]
    [InlineData(false, true, false, true, 100f / 701)]
    public void BackupWeighsStagesBySettings(bool schema, bool data, bool file, bool server, float tempCopyWeight)
    {
      string folder = Path.Combine(Path.GetTempPath(), "azb-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      try
      {
        BackupJob job = new BackupJob();
        // Port 1 on the loopback address is the closed port the copy fails on, and the connect
        // timeout bounds the wait.
        job.SourceSettings.Label = "127.0.0.1,1";
        job.SourceSettings.Title = "sa";
        job.SourceSettings.Category = "Sales";
        job.SourceSettings.Reference = "Connect Timeout=5;";
        job.UseTempCopy = true;
        job.IncludeSchema = schema;
        job.IncludeData = data;
        job.Target = file ? BackupTarget.Script : BackupTarget.Server;
        if (file)
        {
          job.StorageSettings.SetHost(folder);
          job.StorageSettings.SetDatabase("Sales");
        }
        if (server)
        {
          job.TargetSettings.Label = "127.0.0.1,1";
          job.TargetSettings.Title = "sa";
          job.TargetSettings.Category = "Sales";
        }

        JobRecord result = job.Run();

        Assert.NotNull(result.GetError());
        Assert.False(result.GetIsCompleted());
        Assert.Equal(tempCopyWeight, job.ProgressSnapshot.stageWeight, 5);
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }
  }
}
