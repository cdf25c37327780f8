using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace WeatherBoard {
    // 非同期で開いたプロセスの終了を待つ
    public static class ProcessExtensions {
        public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default)   {
            if (process.HasExited) {
                return Task.CompletedTask;
            }

            // The Exited handler is attached before HasExited is checked again, so an exit that
            // happens between the first check and the subscription still completes the task.
            var tcs = new TaskCompletionSource<object>();
            process.EnableRaisingEvents = true;
            process.Exited += (sender, args) => tcs.TrySetResult(null);
            if (cancellationToken != default(CancellationToken)) {
                // The registration is disposed once the task ends; after cancellation the task
                // becomes canceled while the process keeps running.
                var registration = cancellationToken.Register(() => tcs.TrySetCanceled());
                tcs.Task.ContinueWith(_ => registration.Dispose());
            }

            return process.HasExited ? Task.CompletedTask : tcs.Task;
        }
    }
}
