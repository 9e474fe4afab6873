// Stand-in for Microsoft.Bcl.Async's TaskEx (not served here): forwards to Task.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal static class TaskEx
{
    public static Task Run(Action action) => Task.Run(action);
    public static Task<T> Run<T>(Func<T> function) => Task.Run(function);
    public static Task Run(Func<Task> function) => Task.Run(function);
    public static Task<T> Run<T>(Func<Task<T>> function) => Task.Run(function);
    public static Task Delay(TimeSpan delay) => Task.Delay(delay);
    public static Task<T> FromResult<T>(T result) => Task.FromResult(result);
    public static Task WhenAll(IEnumerable<Task> tasks) => Task.WhenAll(tasks);
    public static Task WhenAll(params Task[] tasks) => Task.WhenAll(tasks);
    public static Task<T[]> WhenAll<T>(params Task<T>[] tasks) => Task.WhenAll(tasks);
    public static Task<T[]> WhenAll<T>(IEnumerable<Task<T>> tasks) => Task.WhenAll(tasks);
}
