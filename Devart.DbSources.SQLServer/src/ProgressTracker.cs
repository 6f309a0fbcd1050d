/// <summary>
/// Keeps a progress fraction and a weight for an async task, stored in the task's Items under a
/// fixed key. Attach must run before SetProgress, which otherwise changes nothing.
/// ComputeWeightedProgress reads each subtask's tracker and returns a new tracker holding their
/// weighted average.
/// </summary>
internal sealed class ProgressTracker {
    private const int TrackerKey = -1114130;

    private Devart.Parallel.IAsyncTask task;

    private float progress;

    private float weight;

    private ProgressTracker() {
    }

    public Devart.Parallel.TaskState GetState() {
        return task.State;
    }

    public float GetProgress() {
        return progress;
    }

    internal static void Attach(Devart.Parallel.IAsyncTask asyncTask, float taskWeight) {
        ProgressTracker tracker = new ProgressTracker();
        tracker.task = asyncTask;
        tracker.weight = taskWeight;
        // Overwrites any tracker already attached to this task.
        asyncTask.Items[TrackerKey] = tracker;
    }

    internal static void SetProgress(Devart.Parallel.IAsyncTask asyncTask, float value) {
        ProgressTracker tracker = asyncTask.Items[TrackerKey] as ProgressTracker;
        if (tracker != null) {
            // Clamps to the range 0 to 1, so 1.7 is stored as 1.
            tracker.progress = value < 0f ? 0f : value > 1f ? 1f : value;
        }
    }

    internal static object GetTrackerOf(Devart.Parallel.IAsyncTask asyncTask) {
        return asyncTask.Items[TrackerKey];
    }

    internal static object ComputeWeightedProgress(TaskJob compositeTask) {
        ProgressTracker result = new ProgressTracker();
        float totalWeight = 0f;
        float weightedSum = 0f;
        for (int index = 0; index < compositeTask.Tasks.Count; index++) {
            Devart.Parallel.IAsyncTask subtask = compositeTask.Tasks[index];
            ProgressTracker tracker = subtask.Items[TrackerKey] as ProgressTracker;
            // Subtasks without a tracker or with zero or negative weight add nothing to either
            // sum.
            if (tracker != null && !(tracker.weight <= 0f)) {
                float value = tracker.progress;
                // A completed subtask counts as fully done whatever it last reported.
                if (subtask.State == Devart.Parallel.TaskState.Completed) {
                    value = 1f;
                }
                totalWeight += tracker.weight;
                weightedSum += tracker.weight * value;
            }
        }
        // With weights 1 and 3, where the first reports 0.5 and the second is completed, the
        // result is (0.5 + 3) / 4 = 0.875. If no subtask counts, progress stays 0.
        if (totalWeight > 0f) {
            result.progress = weightedSum / totalWeight;
        }
        return result;
    }
}
