// Stand-in for Unity.Jobs: IJob, IJobParallelFor, JobHandle; jobs run at once on the caller's thread.
using Unity.Collections;

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }

    /// <summary>Always complete: every job has already run when its handle is returned.</summary>
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static void ScheduleBatchedJobs() { }
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b) => default;
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b, JobHandle c) => default;
        public static JobHandle CombineDependencies(NativeArray<JobHandle> jobs) => default;
        public static void CompleteAll(ref JobHandle a, ref JobHandle b) { }
        public static void CompleteAll(NativeArray<JobHandle> jobs) { }
    }

    public static class IJobExtensions
    {
        /// <summary>Runs Execute now on this copy of the job (its native containers alias the caller's).</summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
        public static void Run<T>(this T jobData) where T : struct, IJob => jobData.Execute();
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default)
            where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
        }
    }
}
